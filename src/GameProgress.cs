/*
 * Base screen component that times itself from its first update, tracks input edges, plays sound
 * and draws fades. Each Update computes elapsed milliseconds, refreshes the input snapshot, runs
 * the subclass hook _Update, recomputes the can-press flags and pumps the audio engine. Draw runs
 * _Draw, then overlays the fade-in and fade-out in the same sprite batch. Subclasses call End to
 * set IsEnded and EndedMsg for whoever drives them. The constructor reads IGameState from the game
 * services at once, so that service must be registered before any GameProgress is built.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace MayonakaMayoiga
{
    public class GameProgress : DrawableGameComponent
    {
        public static int height = 1200;
        public static int width = 1600;

        protected string gameProgressName;
        protected bool isEnded = false;
        protected string endedMsg;

        /// <summary>
        /// Null until the first Update, which pins it to the total game time at that moment.
        /// </summary>
        protected TimeSpan? progressStartTime = null;
        /// <summary>
        /// Milliseconds since the first Update; both fade timings are measured on this clock.
        /// </summary>
        protected double msecProgressTime;
        protected GameTime currentGameTime;

        public string GameProgressName
        {
            get
            {
                return gameProgressName;
            }
        }
        public bool IsEnded
        {
            get
            {
                return isEnded;
            }
        }
        public string EndedMsg
        {
            get
            {
                return endedMsg;
            }
        }
        public GameTime CurrentGameTime
        {
            get
            {
                return currentGameTime;
            }
        }

        protected IGameState gameState;

        protected InputState iState;

        protected SpriteBatch spriteBatch;
        protected Texture2D fadeTexture;
        /// <summary>
        /// Each flag is true when its button was not held at the last check, so a subclass testing
        /// a do-flag together with its can-flag sees a press only on the frame it begins.
        /// </summary>
        protected bool canEnter = true;
        protected bool canPause = true;
        protected bool canUp = true;
        protected bool canDown = true;
        protected bool canLeft = true;
        protected bool canRight = true;
        protected bool canCancel = true;
        protected bool canX = true;
        protected bool canY = true;
        protected bool canA = true;
        protected bool canR = true;
        protected bool canL = true;
        /// <summary>
        /// Mouse flags start false and are forced false whenever the mouse is outside the display.
        /// </summary>
        protected bool canMouseL = false;
        protected bool canMouseR = false;
        protected bool canMouseLDC = false;

        public bool CanEnter
        {
            get { return canEnter; }
        }
        public bool CanPause
        {
            get { return canPause; }
        }
        public bool CanUp
        {
            get { return canUp; }
        }
        public bool CanDown
        {
            get { return canDown; }
        }
        public bool CanLeft
        {
            get { return canLeft; }
        }
        public bool CanRight
        {
            get { return canRight; }
        }
        public bool CanCancel
        {
            get { return canCancel; }
        }
        public bool CanX
        {
            get { return canX; }
        }
        public bool CanY
        {
            get { return canY; }
        }
        public bool CanA
        {
            get { return canA; }
        }
        public bool CanR
        {
            get { return canR; }
        }
        public bool CanL
        {
            get { return canL; }
        }
        public bool CanMouseL
        {
            get { return canMouseL; }
        }
        public bool CanMouseR
        {
            get { return canMouseR; }
        }
        public bool CanMouseLDC
        {
            get { return canMouseLDC; }
        }

        protected double msecFadeinDur = 1000;
        protected double msecFadeoutDur = 1000;
        /// <summary>
        /// In progress milliseconds; null means no fade-out is drawn.
        /// </summary>
        protected double? msecFadeoutBeginTime = null;
        protected double? msecFadeinBeginTime = null;
        /// <summary>
        /// When false, the fade-in runs from progress start; when true, it runs from
        /// msecFadeinBeginTime instead.
        /// </summary>
        protected bool isSetFadeInBeginTime = false;

        protected AudioEngine audio;
        protected WaveBank waveSE;
        protected WaveBank waveZingle;
        protected WaveBank waveBGM;
        protected SoundBank soundSE;
        protected SoundBank soundZingle;
        protected SoundBank soundBGM;
        /// <summary>
        /// Holds a usable cue only while isBGMPlaying is true.
        /// </summary>
        protected Cue cueBGM;
        protected bool isBGMPlaying = false;

        protected ITimeRular timeRular;

        public IGameState CurrentGameState
        {
            get
            {
                return gameState;
            }
        }

        public GameProgress(Game game) : base(game)
        {
            gameProgressName = "Progress to be implemented";
            progressStartTime = null;
            // Fetched before InitializeInConstructor, which reads its volume settings.
            gameState = (IGameState)base.Game.Services.GetService(typeof(IGameState));
            msecFadeoutBeginTime = null;
            InitializeInConstructor();
        }

        public void InitializeInConstructor()
        {
            // Taking a snapshot and clearing the can-flags here means a button already held when
            // the screen appears is not taken as a new press.
            iState = new InputState(GamePad.GetState(PlayerIndex.One), Keyboard.GetState(PlayerIndex.One), Mouse.GetState(), base.Game.IsActive);
            checkCanInput();

            audio = new AudioEngine(@"Content/mayonakaMayoigaAudio.xgs");
            waveSE = new WaveBank(audio, @"Content/SE.xwb");
            waveZingle = new WaveBank(audio, @"Content/ZINGLE.xwb");
            waveBGM = new WaveBank(audio, @"Content/BGM.xwb", 0, 2048);
            soundSE = new SoundBank(audio, @"Content/SE.xsb");
            soundZingle = new SoundBank(audio, @"Content/ZINGLE.xsb");
            soundBGM = new SoundBank(audio, @"Content/BGM.xsb");
            audio.Update();

            // Sound effects play in the Default category and music in Music; the volumes are read
            // only here, and nothing in this class applies them again.
            audio.GetCategory("Default").SetVolume(gameState.SEVolume);
            audio.GetCategory("Music").SetVolume(gameState.MusicVolume);

            timeRular = (ITimeRular)base.Game.Services.GetService(typeof(ITimeRular));
        }

        public override void Initialize()
        {
            base.Initialize();
        }

        /// <summary>
        /// Game1 disposes each screen it leaves; the screen's audio engine and banks go with it.
        /// The streaming BGM bank is left to the collector: it loads no sound, and MonoGame's
        /// Dispose throws on a streaming bank.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // The streaming bank waveBGM is left out of this branch.
            if (disposing)
            {
                soundSE.Dispose();
                soundZingle.Dispose();
                soundBGM.Dispose();
                waveSE.Dispose();
                waveZingle.Dispose();
                audio.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Example: Enter held this frame gives canEnter false; once it is released, canEnter
        /// becomes true at the next check, so a later press is seen again.
        /// </summary>
        protected void checkCanInput()
        {
            canEnter = !iState.doEnter;
            canPause = !iState.doPause;
            canUp = !iState.doUp;
            canDown = !iState.doDown;
            canLeft = !iState.doLeft;
            canRight = !iState.doRight;
            canCancel = !iState.doCancel;
            canX = !iState.doX;
            canY = !iState.doY;
            canA = !iState.doA;
            canR = !iState.doR;
            canL = !iState.doL;
            if (iState.isMouseInDisplay) canMouseL = !iState.doMouseL; else canMouseL = false;
            if (iState.isMouseInDisplay) canMouseR = !iState.doMouseR; else canMouseR = false;
            if (iState.isMouseInDisplay) canMouseLDC = !iState.doMouseLDC; else canMouseLDC = false;
        }

        protected override void LoadContent()
        {
            spriteBatch = new SpriteBatch(base.Game.GraphicsDevice);
            fadeTexture = base.Game.Content.Load<Texture2D>("fadeout");
            base.LoadContent();
        }

        /// <summary>
        /// Example: a first call at total 5000 ms pins the start to 5000 and gives 0; a later call
        /// at 5250 ms gives 250.
        /// </summary>
        public void calcProgressTime(GameTime gameTime)
        {
            if (progressStartTime == null)
            {
                progressStartTime = gameTime.TotalGameTime;
            }
            msecProgressTime = gameTime.TotalGameTime.TotalMilliseconds - ((TimeSpan)progressStartTime).TotalMilliseconds;
            currentGameTime = gameTime;
        }

        public virtual void Begin()
        {
            Debug.WriteLine(gameProgressName + "開始");
            // Only the ended state is reset, so the progress clock keeps counting from the first
            // Update rather than restarting.
            isEnded = false;
        }

        public virtual void End(string msg)
        {
            Debug.WriteLine(gameProgressName + "終了");
            isEnded = true;
            // Stored for callers reading EndedMsg after IsEnded turns true.
            endedMsg = msg;
        }

        public override void Update(GameTime gameTime)
        {
            calcProgressTime(gameTime);
            // Gets the progress time computed on the line above, so it must run after
            // calcProgressTime.
            iState.Update(GamePad.GetState(PlayerIndex.One), Keyboard.GetState(PlayerIndex.One), Mouse.GetState(), msecProgressTime, base.Game.IsActive);
            _Update();
            // Runs after _Update, so the hook compares this frame's input with the flags from the
            // previous frame.
            checkCanInput();
            audio.Update();
            base.Update(gameTime);
        }

        protected virtual void _Update()
        {

        }


        public override void Draw(GameTime gameTime)
        {
            // Non-premultiplied blending, as XNA 3.1's Begin() used, so the alpha fades match.
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
            // Deferred mode draws in call order, so the screen content goes first and the fades
            // cover it.
            _Draw();
            drawFadein();
            drawFadeout();
            spriteBatch.End();
            base.Draw(gameTime);
        }

        protected virtual void _Draw()
        {

        }

        /// <summary>
        /// Alpha falls linearly from 255 to 0 over msecFadeinDur; example: 250 ms into a 1000 ms
        /// fade gives t 0.25 and alpha (byte)191.25, which is 191. Once the duration has passed,
        /// nothing is drawn.
        /// </summary>
        protected virtual void drawFadein()
        {
            bool isDoFadein = false;
            double t = 0;
            if (!(isSetFadeInBeginTime))
            {
                if (msecProgressTime < msecFadeinDur)
                {
                    isDoFadein = true;
                    t = msecProgressTime / msecFadeinDur;
                }
            }
            else
            {
                // With the flag set but no begin time given, no fade-in is drawn at all.
                if (msecFadeinBeginTime != null && msecProgressTime - ((double)msecFadeinBeginTime) < msecFadeinDur)
                {
                    isDoFadein = true;
                    t = (msecProgressTime - ((double)msecFadeinBeginTime)) / msecFadeinDur;
                }
            }
            if (isDoFadein)
            {
                // White tint leaves the texture's own colours unchanged, so only the alpha varies.
                Color color = new Color((byte)255, (byte)255, (byte)255, (byte)(255 * (1 - t)));
                spriteBatch.Draw(fadeTexture, new Vector2(0, 0), color);
            }
        }

        /// <summary>
        /// Alpha rises from 0 to 255 over msecFadeoutDur; example: begin 2000, progress 2500,
        /// duration 1000 gives t 0.5 and alpha 127.
        /// </summary>
        protected virtual void drawFadeout()
        {
            if (msecFadeoutBeginTime != null && msecProgressTime > ((double)msecFadeoutBeginTime))
            {
                double t = (msecProgressTime - ((double)msecFadeoutBeginTime)) / msecFadeoutDur;
                // Clamping keeps the texture fully opaque after the fade completes instead of
                // letting the byte cast wrap.
                if (t > 1)
                {
                    t = 1.0;
                }
                Color color = new Color((byte)255, (byte)255, (byte)255, (byte)(255 * t));
                spriteBatch.Draw(fadeTexture, new Vector2(0, 0), color);
            }
        }

        /// <summary>
        /// Hooks for subclasses to write and read their state as a list of strings; the base class
        /// writes and reads nothing.
        /// </summary>
        public virtual void save(List<string> stageData)
        {

        }

        public virtual void load(List<string> stageData)
        {

        }

        #region BGM

        public void playBGM(string name)
        {
            // Stops the previous track with its authored release before the new one starts, so two
            // BGM cues never overlap.
            if (isBGMPlaying)
            {
                cueBGM.Stop(AudioStopOptions.AsAuthored);
            }
            cueBGM = soundBGM.GetCue(name);
            cueBGM.Play();
            isBGMPlaying = true;
        }

        /// <summary>
        /// Does nothing when no BGM was started.
        /// </summary>
        public void stopBGM()
        {
            if (isBGMPlaying)
            {
                cueBGM.Stop(AudioStopOptions.AsAuthored);
                isBGMPlaying = false;
            }

        }

        #endregion

        #region SE
        public void playZingle(string name)
        {
            // Fire and forget: no cue handle is kept, so a jingle cannot be stopped from here.
            soundZingle.PlayCue(name);
        }

        public void playSE(string name)
        {
            soundSE.PlayCue(name);
        }

        /// <summary>
        /// Returns an unplayed cue that the caller plays and stops itself, for effects that need
        /// control after they start.
        /// </summary>
        public Cue getSECue(string name)
        {
            return soundSE.GetCue(name);
        }
        #endregion
    }
}
