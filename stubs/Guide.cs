// Stand-in for XNA's GamerServices: Guide, the Xbox system UI (sign-in pane,
// message boxes, message composing, marketplace trial state), and the
// MessageBoxIcon enum. Nothing is shown on screen here: sign-in picks a local
// profile, message boxes answer at once with their focus button, and composed
// messages are written to standard output.
#region Using Statements
using System;
using System.Collections.Generic;
using System.Threading;
using Microsoft.Xna.Framework;
#endregion

namespace Microsoft.Xna.Framework.GamerServices
{
    #region MessageBoxIcon

    public enum MessageBoxIcon
    {
        None,
        Error,
        Warning,
        Alert,
    }

    #endregion

    #region Guide

    public static class Guide
    {
        #region Properties

        /// <summary>
        /// True while the game runs as an unpaid marketplace trial; true by default.
        /// TEST ONLY setter: only a test's own code may change it. No environment
        /// variable, command-line option or setting changes it, and the game never
        /// sets it.
        /// </summary>
        public static bool IsTrialMode { get; set; } = true;

        /// <summary>
        /// True while a Guide UI is showing. Shows here are synchronous, so this is
        /// only true during a ShowSignIn or BeginShowMessageBox call.
        /// </summary>
        public static bool IsVisible { get; private set; }

        #endregion

        #region Sign In

        /// <summary>
        /// Signs one local profile in at the first free PlayerIndex (One to Four),
        /// with gamertag "PlayerN" and a random avatar, and raises
        /// SignedInGamer.SignedIn. Does nothing when all four are signed in.
        /// There is no Xbox Live here, so paneCount and onlineOnly are not used.
        /// </summary>
        public static void ShowSignIn(int paneCount, bool onlineOnly)
        {
            IsVisible = true;
            try
            {
                SignedInGamer.SignInFirstFree();
            }
            finally
            {
                IsVisible = false;
            }
        }

        #endregion

        #region Message Box

        /// <summary>
        /// Shows a message box; here it completes at once with focusButton as the
        /// chosen button. The callback is invoked before this method returns.
        /// </summary>
        public static IAsyncResult BeginShowMessageBox(string title, string text,
            IEnumerable<string> buttons, int focusButton, MessageBoxIcon icon,
            AsyncCallback callback, object state)
        {
            MessageBoxResult result = new MessageBoxResult(state, focusButton);

            IsVisible = true;
            try
            {
                if (callback != null)
                    callback(result);
            }
            finally
            {
                IsVisible = false;
            }

            return result;
        }

        /// <summary>
        /// The button chosen in the message box begun with BeginShowMessageBox.
        /// </summary>
        public static int? EndShowMessageBox(IAsyncResult result)
        {
            MessageBoxResult messageBoxResult = result as MessageBoxResult;

            return messageBoxResult.ChosenButton;
        }

        #endregion

        #region Messages

        /// <summary>
        /// Hands a message from a player to the Guide to send; here the message
        /// is written to standard output. recipients may be null.
        /// </summary>
        public static void ShowComposeMessage(PlayerIndex player, string text,
            IEnumerable<Gamer> recipients)
        {
            List<string> to = new List<string>();
            if (recipients != null)
                foreach (Gamer gamer in recipients)
                    to.Add(gamer.Gamertag);

            if (to.Count > 0)
                Console.WriteLine("Guide message from {0} to {1}: {2}",
                                  player, string.Join(", ", to), text);
            else
                Console.WriteLine("Guide message from {0}: {1}", player, text);
        }

        #endregion
    }

    #endregion

    #region MessageBoxResult

    /// <summary>
    /// An already completed IAsyncResult carrying the chosen message box button.
    /// </summary>
    sealed class MessageBoxResult : IAsyncResult
    {
        ManualResetEvent waitHandle;

        public MessageBoxResult(object asyncState, int? chosenButton)
        {
            AsyncState = asyncState;
            ChosenButton = chosenButton;
        }

        public int? ChosenButton { get; private set; }

        public object AsyncState { get; private set; }

        public WaitHandle AsyncWaitHandle
        {
            get
            {
                if (waitHandle == null)
                    waitHandle = new ManualResetEvent(true);
                return waitHandle;
            }
        }

        public bool CompletedSynchronously
        {
            get { return true; }
        }

        public bool IsCompleted
        {
            get { return true; }
        }
    }

    #endregion
}
