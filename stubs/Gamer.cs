// Stand-in for XNA's GamerServices: Gamer, SignedInGamer, the signed-in gamer
// collection, GamerProfile and the SignedIn/SignedOut event arguments. There is
// no Xbox Live here: gamers are local profiles signed in through
// Guide.ShowSignIn, each with a random avatar and a blank gamer picture.
#region Using Statements
using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
#endregion

namespace Microsoft.Xna.Framework.GamerServices
{
    #region Gamer

    /// <summary>
    /// A gamer, known by gamertag.
    /// </summary>
    public abstract class Gamer
    {
        #region Fields

        static readonly SignedInGamerCollection signedInGamers = new SignedInGamerCollection();

        #endregion

        #region Properties

        /// <summary>
        /// The gamers signed in on this machine, in PlayerIndex order.
        /// </summary>
        public static SignedInGamerCollection SignedInGamers
        {
            get { return signedInGamers; }
        }

        public string Gamertag { get; private set; }

        /// <summary>
        /// Free slot for the game's own data about this gamer.
        /// </summary>
        public object Tag { get; set; }

        #endregion

        #region Initialization

        protected Gamer(string gamertag)
        {
            Gamertag = gamertag;
        }

        #endregion

        #region Test Support

        /// <summary>
        /// TEST ONLY: signs everybody out without raising SignedOut, so that
        /// each test starts with nobody signed in, and drops the SignedIn and
        /// SignedOut handlers that screens of an earlier game left. The game
        /// never calls this.
        /// </summary>
        public static void ClearSignedInGamers()
        {
            signedInGamers.Clear();
            SignedInGamer.ClearHandlers();
        }

        #endregion
    }

    #endregion

    #region SignedInGamer

    /// <summary>
    /// A gamer signed in on a local controller.
    /// </summary>
    public class SignedInGamer : Gamer
    {
        #region Fields

        static readonly Color[] pictureColors =
        {
            Color.SteelBlue, Color.IndianRed, Color.SeaGreen, Color.Goldenrod
        };

        const int PICTURESIZE = 64;

        GamerProfile profile;

        #endregion

        #region Properties

        public PlayerIndex PlayerIndex { get; private set; }

        public AvatarDescription Avatar { get; private set; }

        #endregion

        #region Events

        public static event EventHandler<SignedInEventArgs> SignedIn;

        public static event EventHandler<SignedOutEventArgs> SignedOut;

        #endregion

        #region Initialization

        SignedInGamer(PlayerIndex playerIndex)
            : base("Player" + ((int)playerIndex + 1))
        {
            PlayerIndex = playerIndex;
            Avatar = AvatarDescription.CreateRandom();
        }

        #endregion

        #region Profile

        /// <summary>
        /// The gamer's profile. Its picture is a flat colour square, made on
        /// first call with the GraphicsDevice of the GamerServicesComponent's game.
        /// </summary>
        public GamerProfile GetProfile()
        {
            if (profile == null || profile.GamerPicture.IsDisposed)
            {
                Texture2D picture = new Texture2D(GamerServicesComponent.GraphicsDevice,
                                                  PICTURESIZE, PICTURESIZE);

                Color[] pixels = new Color[PICTURESIZE * PICTURESIZE];
                for (int i = 0; i < pixels.Length; i++)
                    pixels[i] = pictureColors[(int)PlayerIndex];

                picture.SetData(pixels);
                profile = new GamerProfile(picture);
            }

            return profile;
        }

        #endregion

        #region Sign In / Sign Out

        /// <summary>
        /// Signs a local profile in at the first free PlayerIndex and raises
        /// SignedIn. Returns null when all four are taken. Used by Guide.ShowSignIn.
        /// </summary>
        internal static SignedInGamer SignInFirstFree()
        {
            for (PlayerIndex index = PlayerIndex.One; index <= PlayerIndex.Four; index++)
            {
                if (SignedInGamers[index] == null)
                {
                    SignedInGamer gamer = new SignedInGamer(index);
                    SignedInGamers.Add(gamer);

                    if (SignedIn != null)
                        SignedIn(gamer, new SignedInEventArgs(gamer));

                    return gamer;
                }
            }

            return null;
        }

        internal static void ClearHandlers()
        {
            SignedIn = null;
            SignedOut = null;
        }

        #endregion
    }

    #endregion

    #region SignedInGamerCollection

    /// <summary>
    /// The signed-in gamers, at most one per PlayerIndex.
    /// </summary>
    public class SignedInGamerCollection : IEnumerable<SignedInGamer>
    {
        #region Fields

        readonly SignedInGamer[] gamers = new SignedInGamer[4];

        #endregion

        #region Properties

        /// <summary>
        /// The gamer signed in at playerIndex, or null when nobody is.
        /// </summary>
        public SignedInGamer this[PlayerIndex playerIndex]
        {
            get { return gamers[(int)playerIndex]; }
        }

        public int Count
        {
            get
            {
                int count = 0;
                foreach (SignedInGamer gamer in gamers)
                    if (gamer != null)
                        count++;
                return count;
            }
        }

        #endregion

        #region Initialization

        internal SignedInGamerCollection()
        {
        }

        #endregion

        #region Changes

        internal void Add(SignedInGamer gamer)
        {
            gamers[(int)gamer.PlayerIndex] = gamer;
        }

        internal void Clear()
        {
            Array.Clear(gamers, 0, gamers.Length);
        }

        #endregion

        #region Enumeration

        public IEnumerator<SignedInGamer> GetEnumerator()
        {
            // Enumerate a snapshot, so sign-ins during a foreach do not break it.
            SignedInGamer[] snapshot = (SignedInGamer[])gamers.Clone();

            foreach (SignedInGamer gamer in snapshot)
                if (gamer != null)
                    yield return gamer;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion
    }

    #endregion

    #region GamerProfile

    /// <summary>
    /// A gamer's profile: here only the gamer picture.
    /// </summary>
    public class GamerProfile
    {
        public Texture2D GamerPicture { get; private set; }

        internal GamerProfile(Texture2D gamerPicture)
        {
            GamerPicture = gamerPicture;
        }
    }

    #endregion

    #region Event Arguments

    public class SignedInEventArgs : EventArgs
    {
        public SignedInGamer Gamer { get; private set; }

        public SignedInEventArgs(SignedInGamer gamer)
        {
            Gamer = gamer;
        }
    }

    public class SignedOutEventArgs : EventArgs
    {
        public SignedInGamer Gamer { get; private set; }

        public SignedOutEventArgs(SignedInGamer gamer)
        {
            Gamer = gamer;
        }
    }

    #endregion
}
