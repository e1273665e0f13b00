using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MayonakaMayoiga
{
    /// <summary>
    /// One glyph of the title screen's logo. It fades in over the title intro (the menu's wait and
    /// fade-in, 4500 ms) and is shown at once when the intro is skipped.
    /// </summary>
    public class TitleFont
    {
        static protected double msecFadeinDur = 2500 + 2000;

        protected Texture2D texture;
        protected Rectangle rect;
        protected Color color = new Color(255, 255, 255, 0);
        protected bool isEndFadein = false;

        public bool IsEndFadein
        {
            get { return isEndFadein; }
        }

        /// <param name="position">グリフの左上</param>
        /// <param name="size">グリフの一辺（ピクセル）</param>
        public TitleFont(Vector2 position, int size, Texture2D _texture)
        {
            texture = _texture;
            rect = new Rectangle((int)position.X, (int)position.Y, size, size);
        }

        public void Update(double msecProgressTime, bool animeCanceled)
        {
            if (animeCanceled || msecProgressTime >= msecFadeinDur)
            {
                color.A = 255;
                isEndFadein = true;
            }
            else
            {
                color.A = (byte)(255 * msecProgressTime / msecFadeinDur);
            }
        }

        public void Draw(SpriteBatch spriteBatch)
        {
            spriteBatch.Draw(texture, rect, color);
        }
    }
}
