/*
 * A balloon with no texture, position or text, which ends as soon as its appear step is called
 * instead of fading in or out.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MayonakaMayoiga
{
    public class BalloonBlank : Balloon
    {
        protected BalloonBlank(){}

        public BalloonBlank(Microsoft.Xna.Framework.Game game) : base(new Vector2(0f, 0f), 0f, 0f, "", game)
        {
            this.type = "blank";
            // Nothing is shown, so the disappear time is zero.
            msecBalloonAppDur = 100;
            msecBalloonDisAppDur = 0;
        }


        protected override void _setTexture(Microsoft.Xna.Framework.Game game)
        {
            // Do Nothing
        }

        protected override void _setBalloonApp(double msecProgressTime)
        {
            // Ending on the first appear call means the balloon never shows anything.
            end(msecProgressTime);
        }

        protected override void _setBalloonDisApp(double msecProgressTime)
        {
            //none
        }
    }
}
