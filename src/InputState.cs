/*
 * Keeps this frame's and last frame's gamepad states for four players, so screens can tell a fresh
 * press from a held button. Update must run once per frame before the screens query it: it shifts
 * the current states into last, then reads new ones. Every query goes through Check. Check either
 * tests the controlling player's pad, or scans pads One to Four and reports the first one that
 * matches.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace AvatarBanker
{
    /// <summary>
    /// Reads the four gamepads and keyboards once a frame and answers the screens'
    /// questions about them. A null controlling player means any player; the out
    /// argument then says which one pressed.
    /// </summary>
    public class InputState
    {
        #region Fields

        /// <summary>
        /// Indexes 0 to 3 are cast straight to PlayerIndex One to Four.
        /// </summary>
        public const int MAXINPUTS = 4;

        public readonly KeyboardState[] CurrentKeyboardStates = new KeyboardState[MAXINPUTS];
        public readonly GamePadState[] CurrentGamePadStates = new GamePadState[MAXINPUTS];

        public readonly GamePadState[] LastGamePadStates = new GamePadState[MAXINPUTS];

        /// <summary>
        /// Set once a pad is seen connected and never cleared here, so it stays true after the pad
        /// is unplugged.
        /// </summary>
        public readonly bool[] GamePadWasConnected = new bool[MAXINPUTS];

        #endregion

        #region Update

        public void Update()
        {
            for (int i = 0; i < MAXINPUTS; i++)
            {
                // Copying before reading is what makes the last state the previous frame's; with
                // the steps reversed, last would equal current and no press would ever count as
                // new.
                LastGamePadStates[i] = CurrentGamePadStates[i];

                CurrentKeyboardStates[i] = Keyboard.GetState((PlayerIndex)i);
                CurrentGamePadStates[i] = GamePad.GetState((PlayerIndex)i);

                if (CurrentGamePadStates[i].IsConnected)
                    GamePadWasConnected[i] = true;
            }
        }

        #endregion

        #region Buttons

        /// <summary>The button is down now and was up last frame.</summary>
        public bool IsNewButtonPress(Buttons button, PlayerIndex? controllingPlayer, out PlayerIndex playerIndex)
        {
            // True for one frame per press; if the button is held, this gives false from the next
            // Update on.
            return Check(controllingPlayer, out playerIndex, i =>
                CurrentGamePadStates[i].IsButtonDown(button) && LastGamePadStates[i].IsButtonUp(button));
        }

        /// <summary>The button is held down.</summary>
        public bool IsButtonPress(Buttons button, PlayerIndex? controllingPlayer, out PlayerIndex playerIndex)
        {
            return Check(controllingPlayer, out playerIndex, i => CurrentGamePadStates[i].IsButtonDown(button));
        }

        public bool IsMenuSelect(PlayerIndex? controllingPlayer, out PlayerIndex playerIndex)
        {
            return IsNewButtonPress(Buttons.A, controllingPlayer, out playerIndex);
        }

        public bool IsMenuCancel(PlayerIndex? controllingPlayer, out PlayerIndex playerIndex)
        {
            // If B fails, the Back call overwrites playerIndex; if B succeeds, the short circuit
            // keeps B's player.
            return IsNewButtonPress(Buttons.B, controllingPlayer, out playerIndex) ||
                   IsNewButtonPress(Buttons.Back, controllingPlayer, out playerIndex);
        }

        public bool IsPauseGame(PlayerIndex? controllingPlayer)
        {
            PlayerIndex playerIndex;

            // The pressing player is discarded; callers learn only whether Start was newly
            // pressed.
            return IsNewButtonPress(Buttons.Start, controllingPlayer, out playerIndex);
        }

        public bool IsStart(PlayerIndex? controllingPlayer, out PlayerIndex playerIndex)
        {
            return IsNewButtonPress(Buttons.Start, controllingPlayer, out playerIndex);
        }

        public bool IsBack(PlayerIndex? controllingPlayer, out PlayerIndex playerIndex)
        {
            return IsNewButtonPress(Buttons.Back, controllingPlayer, out playerIndex);
        }

        /// <summary>Down is held on the d-pad or the left stick.</summary>
        public bool IsDown(PlayerIndex? controllingPlayer)
        {
            PlayerIndex playerIndex;

            // Uses the held state, so this is true on every frame the direction is held, not just
            // the first.
            return IsButtonPress(Buttons.DPadDown, controllingPlayer, out playerIndex) ||
                   IsButtonPress(Buttons.LeftThumbstickDown, controllingPlayer, out playerIndex);
        }

        bool Check(PlayerIndex? controllingPlayer, out PlayerIndex playerIndex, System.Func<int, bool> pressed)
        {
            if (controllingPlayer.HasValue)
            {
                playerIndex = controllingPlayer.Value;
                // Only the controlling player's pad is tested; other players' presses are ignored.
                return pressed((int)playerIndex);
            }

            for (int i = 0; i < MAXINPUTS; i++)
            {
                if (pressed(i))
                {
                    playerIndex = (PlayerIndex)i;
                    return true;
                }
            }

            // When nothing matches, the out value is One; it means nothing here because false is
            // returned.
            playerIndex = PlayerIndex.One;
            return false;
        }

        #endregion
    }
}
