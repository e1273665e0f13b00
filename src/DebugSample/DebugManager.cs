/*
 * Registers a debug-drawing helper as a game service, and when content loads gives it its own
 * SpriteBatch, a font from "Content/Debug" and a 1×1 white texture for other code to draw with.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace DebugSample
{
    public class DebugManager : DrawableGameComponent
    {
        public ContentManager Content { get; private set; }
        public SpriteBatch SpriteBatch { get; private set; }
        public Texture2D WhiteTexture { get; private set; }
        public SpriteFont DebugFont { get; private set; }

        public DebugManager(Game game) : base(game)
        {
            game.Services.AddService(typeof(DebugManager), this);

            this.Content = new ContentManager(game.Services);
            this.Content.RootDirectory = "Content/Debug";

            // Starts switched off, so the game skips its Update and Draw until something sets
            // Enabled and Visible; LoadContent still runs.
            this.Enabled = false;
            this.Visible = false;
        }
        protected override void LoadContent()
        {
            this.SpriteBatch = new SpriteBatch(this.GraphicsDevice);
            this.DebugFont = this.Content.Load<SpriteFont>("DebugFont");

            // デバッグ描画用の白テクスチャを作成
            this.WhiteTexture = new Texture2D(this.GraphicsDevice, 1, 1);
            // One white pixel can be stretched and tinted through SpriteBatch to fill rectangles
            // or lines in any colour.
            Color[] color = { Color.White };
            this.WhiteTexture.SetData<Color>(color);

            base.LoadContent();
        }

    }
}
