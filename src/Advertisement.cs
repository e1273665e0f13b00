/*
 * Shows one full-screen background image and waits for input. The first accepted press of enter,
 * cancel, left mouse or right mouse plays the "sel" cue and records when the fade-out started.
 * Once the fade-out duration has passed since then, the screen ends itself. Input flags, timing
 * and fading come from the GameProgress base, whose fields this class reads and sets.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace MayonakaMayoiga
{
    public class Advertisement : GameProgress
    {
        Texture2D backgroundTexture;

        public Advertisement(Game game)
            : base(game)
        {
            gameProgressName = "Advertisement";
            // The fade-in lasts 3.5 seconds, given in milliseconds like the other msec fields.
            msecFadeinDur = 3500;
        }

        public override void Initialize()
        {
            base.Initialize();
        }

        protected override void LoadContent()
        {
            backgroundTexture = Game.Content.Load<Texture2D>("advertisement/background");
            base.LoadContent();
        }

        protected override void UnloadContent()
        {
            base.UnloadContent();
        }

        protected override void _Update()
        {
            // A null fade-out start means no input has been accepted yet; once it is set, further
            // presses are ignored, so the cue plays only once.
            if (msecFadeoutBeginTime == null)
            {
                // Each input counts only when its matching can flag allows it; && binds tighter
                // than ||, so each pair is tested on its own.
                if ( iState.doEnter && canEnter ||
                    iState.doCancel && canCancel ||
                    iState.doMouseL && canMouseL ||
                    iState.doMouseR && canMouseR)
                {
                    soundSE.PlayCue("sel");
                    msecFadeoutBeginTime = msecProgressTime;
                }
            }
            // Example: a press at 10000 ms with a fade-out duration of 1000 ms ends the screen on
            // the first update at or after 11000 ms.
            if( msecFadeoutBeginTime != null && msecProgressTime - msecFadeoutBeginTime >= msecFadeoutDur)
            {
                End("Advertisement Ended");
            }
        }

        protected override void _Draw()
        {
            // White leaves the texture's own colours unchanged, and the image is drawn at its
            // native size from the top-left corner.
            spriteBatch.Draw(backgroundTexture, Vector2.Zero, Color.White);
        }

        public override void Begin()
        {
            base.Begin();
        }
    }
}
