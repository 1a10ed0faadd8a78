/*
 * Gives each screen a transition value that runs from 1 (fully off) to 0 (fully on), and sets a
 * ScreenState from it on every Update. Update takes the caller's focus and cover flags and moves
 * the transition toward on or off. A screen that is exiting asks its ScreenManager to remove it
 * once it is fully off. TransitionAlpha turns the transition value into the alpha that Draw
 * methods fade with. ScreenManager must be set before Update or ExitScreen runs, because both call
 * it.
 */
using System;
using Microsoft.Xna.Framework;

namespace AvatarBanker
{
    /// <summary>
    /// Where a screen is in its life: coming on, shown, covered, or going off.
    /// </summary>
    public enum ScreenState
    {
        TransitionOn,
        Active,
        TransitionOff,
        Hidden,
    }

    /// <summary>
    /// A layer of the game that the ScreenManager updates, hands input to and draws:
    /// a menu, a game, a popup. It fades on and off over its transition times.
    /// </summary>
    public abstract class GameScreen
    {
        #region Fields

        bool isPopup;
        TimeSpan transitionOnTime;
        TimeSpan transitionOffTime;
        /// <summary>
        /// Starts at 1, fully off, so a new screen fades in from nothing over TransitionOnTime.
        /// </summary>
        float transitionPosition = 1;
        ScreenState screenState = ScreenState.TransitionOn;
        bool isExiting;
        bool otherScreenHasFocus;
        ScreenManager screenManager;
        PlayerIndex? controllingPlayer;

        #endregion

        #region Properties

        public bool IsPopup { get { return isPopup; } protected set { isPopup = value; } }

        public TimeSpan TransitionOnTime { get { return transitionOnTime; } protected set { transitionOnTime = value; } }

        public TimeSpan TransitionOffTime { get { return transitionOffTime; } protected set { transitionOffTime = value; } }

        /// <summary>1 while off, 0 while fully on.</summary>
        public float TransitionPosition { get { return transitionPosition; } protected set { transitionPosition = value; } }

        /// <summary>
        /// Gives 255 at position 0 and 0 at position 1; at 0.5 the cast truncates 127.5 to 127.
        /// </summary>
        public byte TransitionAlpha
        {
            get { return (byte)(255 - TransitionPosition * 255); }
        }

        public ScreenState ScreenState { get { return screenState; } protected set { screenState = value; } }

        public bool IsExiting { get { return isExiting; } protected internal set { isExiting = value; } }

        public bool IsActive
        {
            get
            {
                // A screen under a focused screen, or one that is going off or hidden, gets false,
                // so subclasses can check this before acting on input.
                return !otherScreenHasFocus &&
                       (ScreenState == ScreenState.TransitionOn ||
                        ScreenState == ScreenState.Active);
            }
        }

        public ScreenManager ScreenManager { get { return screenManager; } internal set { screenManager = value; } }

        public PlayerIndex? ControllingPlayer { get { return controllingPlayer; } internal set { controllingPlayer = value; } }

        #endregion

        #region Initialization

        public virtual void LoadContent() { }

        public virtual void UnloadContent() { }

        #endregion

        #region Update and Draw

        public virtual void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            // Stored only for IsActive; the rest of Update uses just the cover flag and IsExiting.
            this.otherScreenHasFocus = otherScreenHasFocus;

            if (IsExiting)
            {
                ScreenState = ScreenState.TransitionOff;

                // Removal waits until UpdateTransition returns false, which means the position has
                // reached 1.
                if (!UpdateTransition(gameTime, TransitionOffTime, 1))
                {
                    ScreenManager.RemoveScreen(this);
                }
            }
            else if (coveredByOtherScreen)
            {
                // Covered screens fade off but stay in the manager, ending Hidden rather than
                // removed.
                if (UpdateTransition(gameTime, TransitionOffTime, 1))
                    ScreenState = ScreenState.TransitionOff;
                else
                    ScreenState = ScreenState.Hidden;
            }
            else
            {
                if (UpdateTransition(gameTime, TransitionOnTime, -1))
                    ScreenState = ScreenState.TransitionOn;
                else
                    ScreenState = ScreenState.Active;
            }
        }

        /// <summary>Moves the transition on; false once it has reached its end.</summary>
        bool UpdateTransition(GameTime gameTime, TimeSpan time, int direction)
        {
            float transitionDelta;

            // A zero time would divide by zero, so the transition moves a whole step instead and
            // ends within one Update.
            if (time == TimeSpan.Zero)
                transitionDelta = 1;
            else
                transitionDelta = (float)(gameTime.ElapsedGameTime.TotalMilliseconds / time.TotalMilliseconds);

            // Example: a 0.5 s transition at 1/60 s frames moves about 0.033 per Update, so it
            // takes about 30 frames to go from 1 to 0.
            TransitionPosition += transitionDelta * direction;

            if ((direction < 0 && TransitionPosition <= 0) ||
                (direction > 0 && TransitionPosition >= 1))
            {
                // Clamping removes the overshoot of the last step, so TransitionAlpha never sees a
                // position below 0 or above 1.
                TransitionPosition = MathHelper.Clamp(TransitionPosition, 0, 1);
                return false;
            }

            return true;
        }

        public virtual void HandleInput(InputState input, GameTime gameTime) { }

        public virtual void Draw(GameTime gameTime) { }

        #endregion

        #region Public Methods

        /// <summary>Transitions the screen off, after which it removes itself.</summary>
        public void ExitScreen()
        {
            // With no off time the screen is removed at once, instead of being flagged for Update
            // to finish.
            if (TransitionOffTime == TimeSpan.Zero)
                ScreenManager.RemoveScreen(this);
            else
                IsExiting = true;
        }

        #endregion
    }
}
