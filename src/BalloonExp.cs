/*
 * A narration balloon: it keeps BalloonTalk's layout and fades and only swaps the first texture,
 * after the base hook has filled the lists.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MayonakaMayoiga
{
    /// <summary>
    /// 説明（ナレーション）の吹き出し。BalloonTalk and its fades, with the narration texture.
    /// </summary>
    public class BalloonExp : BalloonTalk
    {
        public BalloonExp(Vector2 _dialogPosition, float _dialogWidthChar, float _dialogHeightChar, string _dialogStr, Game game) : base(_dialogPosition, _dialogWidthChar, _dialogHeightChar, _dialogStr, game)
        {
            this.type = "exp";
        }

        protected override void _setTexture(Game game)
        {
            base._setTexture(game);
            // Assigning index 0 needs base._setTexture to have added a texture already; Draw pairs
            // it with balloonRects[0] and balloonColor[0].
            balloonTextures[0] = game.Content.Load<Texture2D>("room/balloonExp");
        }
    }
}
