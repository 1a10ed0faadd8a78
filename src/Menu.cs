using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;
using System.Linq;

namespace AvatarBanker
{
    class Menu
    {
        public string MenuTitle;
        public bool IsActive = true;
        public List<MenuItem> MenuItems;

        int currentMenuItem = 0;
        Transition transitionMode = Transition.None;
        SpriteFont font;
        Texture2D currentTexture;

        enum Transition
        {
            In,Out,None
        }
        
        //Constructor - assigns title and font.
        public Menu(string title, SpriteFont font)
        {
            MenuTitle = title;
            MenuItems = new List<MenuItem>();
            this.font = font;
        }

        /*takes in a game time variable so you can call the update 
         *method of all the objects that need it*/
        public void Update(GameTime gameTime)
        {
            if (IsActive)
            {
                foreach (MenuItem item in MenuItems)
                {
                    item.Update(gameTime);
                }
            }
        }

        //draws all the menu items
        public void Draw(GameTime gameTime, ref SpriteBatch spriteBatch, ref Texture2D selectedTex, ref Texture2D notSelectedTex, ref Texture2D blankTex)
        {
            if (IsActive)
            {
                for (int i = 0; i < MenuItems.Count; i++)
                {
                    bool selected = false;
                    if (i == currentMenuItem)
                    {
                        selected = true;
                        currentTexture = selectedTex;
                    }
                    else
                        currentTexture = notSelectedTex;
                    MenuItems[i].Draw(gameTime, ref spriteBatch, ref font, ref currentTexture, ref blankTex, selected);
                }
            }
        }

        //lets you turn on the update and draw
        public void Start()
        {
            IsActive = true;
        }

        //lets you turn off the update and draw
        public void Stop()
        {
            IsActive = false;
        }

        public void TransitionIn()
        {
            transitionMode = Transition.In;
        }

        public void TransitionOut()
        {
            IsActive = false;
            transitionMode = Transition.Out;
        }

        //lets you add a new menu item to the menu.
        public void AddMenuItem(MenuItem item)
        {
            MenuItems.Add(item);
        }

        /*lets you move down the menu items, it wraps around if you go over
         * the number of menu items.
         */
        public void NextMenuItem()
        {
            if (IsActive)
            {
                currentMenuItem++;
                if (currentMenuItem > MenuItems.Count - 1)
                {
                    currentMenuItem = 0;
                }
            }
        }

        /*lets you move up the menu items, it wraps around if you go below 0.
         */
        public void PreviousMenuItem()
        {
            if (IsActive)
            {
                currentMenuItem--;
                if (currentMenuItem < 0)
                {
                    currentMenuItem = MenuItems.Count - 1;
                }
            }
        }

        /*lets you calls the currently selected menu item select method, use
         * for when a player presses A or enter*/
        public void SelectMenuItem(PlayerIndex playerIndex)
        {
            if (IsActive)
            {
                MenuItems[currentMenuItem].Select(playerIndex);
            }
        }
        //same as above but call the cancel method, for when a player presses B or back space.
        public void CancelMenuItem(PlayerIndex playerIndex)
        {
            if (IsActive)
            {
                MenuItems[currentMenuItem].Cancel(playerIndex);
            }
        }
    }
}
