using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace AvatarBanker
{
    /// <summary>
    /// A player's score panel for the side of the screen: picture, gamertag, cash,
    /// debt and junk bonds, drawn into a texture (CurrentFrame) by Update. Update
    /// draws with the SpriteBatch it is given, so call it outside Begin/End.
    /// </summary>
    public class ScoreCard
    {
        #region Fields

        public const int SCOREIMAGEWIDTH = 300;
        public const int SCOREIMAGEHEIGHT = 90;

        const int MARGIN = 5;
        const int TEXTLINES = 3;

        static readonly Color BackgroundColor = new Color((byte)0, (byte)0, (byte)0, (byte)160);

        RenderTarget2D renderTarget;
        SpriteFont font;
        Texture2D blankTexture;

        #endregion

        #region Properties

        /// <summary>The card as last drawn by Update.</summary>
        public Texture2D CurrentFrame
        {
            get { return renderTarget; }
        }

        #endregion

        #region Initialization

        public void Initialize(GraphicsDevice graphicsDevice, ContentManager content)
        {
            renderTarget = new RenderTarget2D(graphicsDevice, SCOREIMAGEWIDTH, SCOREIMAGEHEIGHT);
            font = content.Load<SpriteFont>(@"Assets\fonts\calibri20");
            blankTexture = content.Load<Texture2D>(@"Assets\textures\blank");
        }

        #endregion

        #region Update

        /// <summary>
        /// Draws the player's card into CurrentFrame, then sets the back buffer as the
        /// render target again and puts back the device states SpriteBatch changed.
        /// </summary>
        public void Update(GameTime gameTime, GraphicsDevice graphicsDevice, SpriteBatch spriteBatch, AvatarDude player)
        {
            // Saved before Begin because SpriteBatch changes these states, and they are put back
            // once the card is drawn.
            BlendState blendState = graphicsDevice.BlendState;
            DepthStencilState depthStencilState = graphicsDevice.DepthStencilState;
            RasterizerState rasterizerState = graphicsDevice.RasterizerState;
            SamplerState samplerState = graphicsDevice.SamplerStates[0];

            // The card must be drawn before CurrentFrame is used, as it holds only the last
            // Update's drawing.
            graphicsDevice.SetRenderTarget(renderTarget);
            // Transparent clear means only the 160-alpha background makes the card see-through.
            graphicsDevice.Clear(Color.Transparent);

            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);

            spriteBatch.Draw(blankTexture, new Rectangle(0, 0, SCOREIMAGEWIDTH, SCOREIMAGEHEIGHT), BackgroundColor);

            // 90 - 2*5 gives an 80-pixel square picture inside the margins.
            int pictureSize = SCOREIMAGEHEIGHT - 2 * MARGIN;
            // Without a picture the slot stays empty, but the text keeps its place.
            if (player.GamerPic != null)
                spriteBatch.Draw(player.GamerPic, new Rectangle(MARGIN, MARGIN, pictureSize, pictureSize), Color.White);

            // Text starts at x = 10 + 80 = 90, so each line gets 300 - 90 - 5 = 205 pixels and 80
            // / 3 ≈ 26.7 in height.
            Vector2 linePosition = new Vector2(2 * MARGIN + pictureSize, MARGIN);
            float lineWidth = SCOREIMAGEWIDTH - linePosition.X - MARGIN;
            float lineHeight = (float)pictureSize / TEXTLINES;

            DrawLine(spriteBatch, player.GamerTag, linePosition, lineWidth, lineHeight, Color.White);
            linePosition.Y += lineHeight;
            DrawLine(spriteBatch, "Cash: $" + player.Cash, linePosition, lineWidth, lineHeight, Color.LightGreen);
            linePosition.Y += lineHeight;
            DrawLine(spriteBatch, "Debt: $" + player.Debt + "  Junk: $" + player.JunkBonds,
                     linePosition, lineWidth, lineHeight, Color.Orange);

            spriteBatch.End();

            // The target has to be unbound before CurrentFrame can be drawn elsewhere.
            graphicsDevice.SetRenderTarget(null);

            graphicsDevice.BlendState = blendState;
            graphicsDevice.DepthStencilState = depthStencilState;
            graphicsDevice.RasterizerState = rasterizerState;
            graphicsDevice.SamplerStates[0] = samplerState;
        }

        /// <summary>Draws one line of text, shrunk if need be to fit width by height.</summary>
        void DrawLine(SpriteBatch spriteBatch, string text, Vector2 position, float width, float height, Color color)
        {
            Vector2 size = font.MeasureString(text);
            float scale = 1f;

            if (size.X > width)
                scale = width / size.X;
            // This check only ever lowers the width scale, so the tighter fit wins and text is
            // never enlarged.
            if (font.LineSpacing * scale > height)
                scale = height / font.LineSpacing;

            // Whole-pixel positions keep the text from blurring, as line heights are fractional.
            spriteBatch.DrawString(font, text, new Vector2((int)position.X, (int)position.Y), color,
                0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
        }

        #endregion
    }
}
