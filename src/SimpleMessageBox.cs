/*
 * Wraps the Guide's asynchronous message box in a call polled every frame. The first call opens
 * the box and later calls return null until the callback stores a choice; the next call returns
 * that index once and resets. The state is static, so only one box is tracked at a time.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework;
namespace AvatarBanker
{
    public static class SimpleMessageBox
    {
        private static int? dialogResult = null;

        public static Boolean Showing { get; set; }

        /// <summary>Uses IAsyncResult to open MessageBox and captures result

        /// </summary>

        public static int? ShowMessageBox(string title, string text, IEnumerable<string> buttons, int focusButton, MessageBoxIcon icon)
        {
            if (Guide.IsVisible)

                return null;
 

            if (dialogResult != null)
            {
                int? selection = dialogResult;

                dialogResult = null;

                Showing = false;

                return selection;
            }

 

            if (!Showing)
            {
                Showing = true;
                
                Guide.BeginShowMessageBox(title, text, buttons, focusButton, icon, MessageBoxEnd, null);
            }

            return null;
        }

        /// <summary>Captures the results of the MessageBox and stores it in local property

        /// </summary>

        private static void MessageBoxEnd(IAsyncResult result)
        {
            dialogResult = Guide.EndShowMessageBox(result);

            // A dismissed box gives null, so Showing is cleared and the next poll opens the box
            // again.
            if (dialogResult == null)
            {
                Showing = false;
            }
        }
    }
}
