/*
 * Moves one rotating sprite down the screen in a loop. Update maps the time elapsed since
 * msecBeginTime to a vertical position across the fall, and to an angle that turns once every
 * msecRotDur ms. When a fall ends, the next one is pushed back by msecPauseDur. Draw rotates the
 * texture about its centre.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace MayonakaMayoiga
{
    /// <summary>
    /// 桜
    /// </summary>
    public class Flower
    {
        public Texture2D texture;
        private int msecPauseDur;
        /// <summary>
        /// This default is replaced by the constructor's argument.
        /// </summary>
        private int msecDownDur = 23000;
        private static int msecRotDur = 2500;
        private double msecBeginTime;
        protected Vector2 position;
        private float rotation;
        private float initRotation;

        public Flower(int xPos, float _initRotation, int _msecPauseDur, int _msecDownDur, double _msecBeginTime, Texture2D _texture)
        {
            // Starts two texture heights above the top edge, so the sprite is out of sight until
            // it falls.
            position = new Vector2(xPos, -_texture.Height * 2);
            initRotation = _initRotation;
            rotation = _initRotation;
            msecPauseDur = _msecPauseDur;
            msecDownDur = _msecDownDur;
            msecBeginTime = _msecBeginTime;
            texture = _texture;
        }
        public void Update(double msecProgressTime)
        {
            // Once a fall is over, the next start is set to now plus the pause. Until then the
            // elapsed time is negative, so neither branch changes position, and the sprite waits
            // where it last was, near the bottom.
            if (msecProgressTime - msecBeginTime > msecDownDur)
            {
                msecBeginTime = msecProgressTime + msecPauseDur;
            }
            else if (msecProgressTime - msecBeginTime >= 0)
            {
                double dt = msecProgressTime - msecBeginTime;
                // downWeight grows from 0 to 1 over the fall. Y = (600 + 3h) × w − 2h runs from
                // −2h to 600 + h; with h = 20 at the halfway point it gives 660 × 0.5 − 40 = 290.
                double downWeight = (dt % msecDownDur) / msecDownDur;
                double rotWeight = (dt % msecRotDur) / msecRotDur;

                position.Y = (float)((600 + texture.Height * 3) * downWeight - texture.Height * 2);
                // The angle is kept in degrees from 0 to 360, starting at initRotation; Draw
                // converts it to radians.
                rotation = (float)((initRotation + 360 * rotWeight) % 360);
            }
        }
        public void Draw(SpriteBatch spriteBatch)
        {
            // The origin is the texture's centre, and the position is moved by half the size to
            // match, so rotation happens in place around the centre of the sprite's unrotated
            // area.
            spriteBatch.Draw(
                texture,
                position + new Vector2(texture.Width / 2, texture.Height / 2),
                null,
                Color.White,
                MathHelper.ToRadians(rotation),
                new Vector2(texture.Width / 2, texture.Height / 2),
                1f, SpriteEffects.None, 0f
                );
        }
    }
}
