/*
 * A speech balloon that loads one talk texture and frames it around the dialog area, with the
 * dialog text in opaque black. Its alpha fades from 0 to 255 over 400 ms when it appears and back
 * to 0 over 400 ms when it disappears. The Balloon base supplies the timing fields and the lists
 * these methods fill and read.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MayonakaMayoiga
{
    public class BalloonTalk : Balloon
    {
        protected BalloonTalk(){}

        public BalloonTalk(Vector2 _dialogPosition, float _dialogWidthChar, float _dialogHeightChar, string _dialogStr, Microsoft.Xna.Framework.Game game) : base(_dialogPosition,_dialogWidthChar,_dialogHeightChar,_dialogStr,game)
        {
            this.type = "talk";
            msecBalloonAppDur = 400;
            msecBalloonDisAppDur = 400;
        }

        protected override void _setTexture(Microsoft.Xna.Framework.Game game)
        {
            balloonTextures.Add(game.Content.Load<Texture2D>("room/balloonTalk"));
            // The frame pads the text by 30 px on each side and by 20 px above and below, plus 15
            // px more at the bottom. Its top is dialogPosition.Y minus 20 minus dialogHeight, so
            // the text area sits above the given Y.
            balloonRects.Add(new Rectangle((int)dialogPosition.X - 30, (int)(dialogPosition.Y - 20 - dialogHeight), (int)dialogWidth + 30 * 2, (int)dialogHeight + 20 * 2 + 15));
            // The balloon starts fully transparent; both fade methods rewrite only entry 0, so
            // this must be the first colour added.
            balloonColor.Add(new Color((byte)255, (byte)255, (byte)255, (byte)0));
            dialogColor = new Color((byte)0, (byte)0, (byte)0, (byte)0xFF);
        }

        protected override void _setBalloonApp(double msecProgressTime)
        {
            byte a = 0;
            if (msecProgressTime < msecBeginTime)
            {
                a = 0;
            }
            else if ((msecProgressTime - msecBeginTime) < msecBalloonAppDur)
            {
                // Linear ramp: 200 ms into a 400 ms appear gives 255*200/400 = 127.5, which the
                // cast truncates to 127.
                a = (byte)(255 * (msecProgressTime - msecBeginTime) / msecBalloonAppDur);
            }
            else
            {
                a = 0xFF;
            }
            balloonColor[0] = new Color(balloonColor[0].R, balloonColor[0].G, balloonColor[0].B, a);
        }

        protected override void _setBalloonDisApp(double msecProgressTime)
        {
            byte a = 0;
            // Null means disappearing has not started, so the balloon stays fully opaque.
            if (msecDisAppbeginTime == null)
            {
                a = 255;
            }
            else if ((msecProgressTime - msecDisAppbeginTime) < msecBalloonDisAppDur)
            {
                // Example: 100 ms into a 400 ms fade gives 255 - 63.75 = 191.25, which the cast
                // truncates to 191.
                a = (byte)(255 - 255 * (msecProgressTime - msecDisAppbeginTime) / msecBalloonDisAppDur);
            }
            else
            {
                a = 0;
            }
            balloonColor[0] = new Color(balloonColor[0].R, balloonColor[0].G, balloonColor[0].B, a);
        }

    }
}
