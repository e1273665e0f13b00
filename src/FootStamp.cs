/*
 * Shows ten footprints that fade in one after another, one step every 450 ms, and plays the
 * footstep cue while steps are still appearing. Update takes the time since the walk began and
 * starts or stops the cue when that span begins or ends. Draw fades each stamp in over 300 ms from
 * its own start time.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;

namespace MayonakaMayoiga
{
    /// <summary>
    /// Footprints that appear one after another across the title background, left and right foot
    /// in turn, while the footstep cue plays.
    /// </summary>
    public class FootStamp
    {
        static protected int stampNumber = 10;
        static protected double msecStampInterval = 450;   // 一歩の間隔
        static protected double msecStampFadeinDur = 300;

        protected Texture2D texture;
        protected Cue fstep;
        protected bool isWalking = false;
        protected double msecProgressTime = 0;

        public FootStamp(Texture2D _texture, Cue _fstep)
        {
            texture = _texture;
            fstep = _fstep;
        }

        public void Update(double _msecProgressTime)
        {
            msecProgressTime = _msecProgressTime;
            // The walk lasts 450 × 10 = 4500 ms.
            bool walking = msecProgressTime < msecStampInterval * stampNumber;
            if (walking && !isWalking)
            {
                fstep.Play();
            }
            else if (!walking && isWalking)
            {
                // Ending the walk lets the cue stop as authored, while stopFootStep cuts it
                // immediately.
                fstep.Stop(AudioStopOptions.AsAuthored);
            }
            isWalking = walking;
        }

        public void stopFootStep()
        {
            if (isWalking)
            {
                fstep.Stop(AudioStopOptions.Immediate);
                isWalking = false;
            }
        }

        public void Draw(SpriteBatch spriteBatch)
        {
            for (int i = 0; i < stampNumber; i++)
            {
                // Stamp 2 starts at 900 ms; at 1050 ms t is 0.5, so it draws at half alpha.
                double t = (msecProgressTime - msecStampInterval * i) / msecStampFadeinDur;
                if (t <= 0)
                {
                    // Stamps start in index order, so the first one not yet started also means
                    // none after it has.
                    break;
                }
                // 左足と右足を交互に、画面左下から右上へ
                Vector2 pos = new Vector2(40 + 72 * i, 540 - 18 * i + (i % 2 == 0 ? -14 : 14));
                spriteBatch.Draw(texture, pos, new Color(255, 255, 255, (int)(255 * MathHelper.Min((float)t, 1))));
            }
        }
    }
}
