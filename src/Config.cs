/*
 * Runs a settings screen that lets the player turn auto-dash and full screen on or off, and set
 * the music and sound-effect volumes in steps from 0 to maxVolumeCount, using keys or the mouse.
 * Each frame _Update reads input and writes every change straight into the shared gameState. A
 * volume change is also applied at once to its audio category. Input is read only after the
 * fade-in and before a choice is made. Choosing Exit or Return, or cancelling, starts a one-second
 * display wait and then the fadeout. After the fadeout the BGM cue stops and End is called with a
 * string naming the next screen. _Draw paints the cursor, the on/off markers and the filled bar
 * segments from the same state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace MayonakaMayoiga
{
    /// <summary>
    /// 設定画面。
    /// オートダッシュ、フルスクリーン、BGM音量、SE音量の設定を行う。
    /// </summary>
    public class Config : GameProgress
    {
        /// <summary>
        /// Entries are listed in screen order from top to bottom. Each entry's integer value
        /// indexes cursorPoss and cursorClickRects, so the order must match those arrays. The
        /// wrap-around code relies on CURSOR_AUTODUSH being 0 and CURSOR_RETURN being the last
        /// entry.
        /// </summary>
        protected enum cursor
        {
            CURSOR_AUTODUSH,
            CURSOR_FULLSCREEN,
            CURSOR_MUSIC,
            CURSOR_SE,
            CURSOR_EXIT,
            CURSOR_RETURN,
        }

        protected Texture2D backgroundTexture;
        protected Texture2D cursorTexture;
        protected Texture2D roundTexture;
        protected Texture2D barTexture;
        /// <summary>
        /// Top-left position of the cursor sprite for each menu item, indexed by (int)cursorPos; it
        /// has one entry per enum value, six in all.
        /// </summary>
        protected static Vector2[] cursorPoss;
        /// <summary>
        /// Index 0 is where _Draw puts the round marker when auto-dash is on, and index 1 is where
        /// it goes when auto-dash is off; roundPos_f follows the same rule for full screen.
        /// </summary>
        protected static Vector2[] roundPos_a;
        protected static Vector2[] roundPos_f;
        /// <summary>
        /// The bar's width divided by maxVolumeCount gives the width of one volume step: 220 / 20 =
        /// 11 px.
        /// </summary>
        protected static Rectangle musicBarRect;
        protected static Rectangle SEBarRect;

        /// <summary>
        /// Progress time at which Exit, Return or cancel was chosen. While it is non-null, menu
        /// input is not read, and once msecSelDispDur has passed the fadeout begins.
        /// </summary>
        private double? msecSelDispBeginTime = null;
        private double msecSelDispDur = 1000;//[ms]
        /// <summary>
        /// Time of the last keyboard action. Arrow keys are ignored for msecMenuWeightDur after it,
        /// so keyboard changes come at most once per 200 ms.
        /// </summary>
        protected double? msecMenuWeightBegin = null;
        private static int msecMenuWeightDur;//[ms]


        /// <summary>
        /// When the screen is left through Return or cancel, this chooses between "Ended Start" and
        /// "Ended Menu".
        /// </summary>
        protected bool fromStart;//falseならメニューから
        /// <summary>
        /// Set to true only when Exit is chosen, which makes the end string "Ended End".
        /// </summary>
        private bool isExit = false;
        private GraphicsDeviceManager graphicsDeviceManager;

        protected Config.cursor cursorPos;
        /// <summary>
        /// A volume is stored as count / maxVolumeCount, so with 20 steps a count of 13 gives 0.65.
        /// </summary>
        protected static int maxVolumeCount;
        protected int musicVolumeCount;
        protected int seVolumeCount;

        /// <summary>
        /// Sets only the name; graphicsDeviceManager stays null and fromStart stays false.
        /// </summary>
        protected Config(Game game)
            : base(game)
        { gameProgressName = "Config"; }
        /// <summary>
        /// collectionにクラスを追加するときのクラスインスタンス作成コンストラクタ
        /// </summary>
        /// <param name="game">モノゲーのゲームクラス</param>
        /// <param name="_fromStart">スタート画面から開いたか</param>
        /// <param name="_manager">フルスクリーン切り替えに使うGraphicsDeviceManager</param>
        public Config(Game game, bool _fromStart, GraphicsDeviceManager _manager)
            : base(game)
        {
            gameProgressName = "Config";

            fromStart = _fromStart;

            cursorPos = cursor.CURSOR_AUTODUSH;

            graphicsDeviceManager = _manager;

            msecSelDispBeginTime = null;
        }

        /// <summary>
        /// 静的コンストラクタ
        /// </summary>
        static Config()
        {
            // One entry per cursor value. The music and SE rows (y 288 and 343) sit just above
            // their bars, which are at y 300 and 355.
            cursorPoss = new Vector2[]
            {
                new Vector2(140, 72),
                new Vector2(140, 150),
                new Vector2(180, 288),
                new Vector2(180, 343),
                new Vector2(140, 449),
                new Vector2(140, 506),
            };
            roundPos_a = new Vector2[]
            {
                new Vector2(398, 72),
                new Vector2(478, 72),
            };
            roundPos_f = new Vector2[]
            {
                new Vector2(398, 150),
                new Vector2(478, 150),
            };
            musicBarRect = new Rectangle(352, 300, 220, 25);
            SEBarRect = new Rectangle(352, 355, 220, 25);


            // Static, so every Config instance uses the same 200 ms key delay.
            msecMenuWeightDur = 200;//[ms]
            maxVolumeCount = 20;
        }

        public override void Initialize()
        {
            base.Initialize();

            // The BGM cue started here is stopped in _Update when the fadeout finishes.
            cueBGM = soundBGM.GetCue("wappenya");
            cueBGM.Play();
        }

        /// <summary>
        /// テクスチャの読み込みと音量カウントの初期化
        /// </summary>
        protected override void LoadContent()
        {
            backgroundTexture = Game.Content.Load<Texture2D>(@"config/background");
            cursorTexture = Game.Content.Load<Texture2D>(@"config/cursor");
            roundTexture = Game.Content.Load<Texture2D>(@"config/round");
            barTexture = Game.Content.Load<Texture2D>(@"config/bar");

            // The cast truncates the stored volume to a step count, so a volume between steps
            // rounds down; for example 0.67 × 20 = 13.4 gives 13.
            musicVolumeCount = (int)(gameState.MusicVolume * maxVolumeCount);
            seVolumeCount = (int)(gameState.SEVolume * maxVolumeCount);

            //作成
            base.LoadContent();
        }
        protected override void UnloadContent()
        {
            //破棄
            base.UnloadContent();
        }
        protected override void _Update()
        {
            // Input is handled only after the fade-in is done, before any choice has been made,
            // and while no fadeout is running.
            if (msecProgressTime >= msecFadeinDur && msecSelDispBeginTime == null && msecFadeoutBeginTime == null)
            {
                // The last key action was less than msecMenuWeightDur ago, so arrow keys are
                // skipped this frame; mouse input and confirming below are still handled.
                if (msecMenuWeightBegin != null && (msecProgressTime - (double)msecMenuWeightBegin) < msecMenuWeightDur)
                {
                    //nop
                }
                else
                {
                    // Set by any arrow key, even one that changes nothing, such as Right on the
                    // Exit item, so every arrow press restarts the delay.
                    bool isKeyPressed = false;
                    if (iState.doDown)
                    {
                        soundSE.PlayCue("move");
                        isKeyPressed = true;
                        // The cursor wraps from CURSOR_RETURN, the last item, to CURSOR_AUTODUSH.
                        if (cursorPos < cursor.CURSOR_RETURN)
                        {
                            cursorPos++;
                        }
                        else
                        {
                            cursorPos = cursor.CURSOR_AUTODUSH;
                        }
                    }
                    // Down and Up are checked separately, so if both are reported in the same
                    // frame the two moves cancel out.
                    if (iState.doUp)
                    {
                        soundSE.PlayCue("move");
                        isKeyPressed = true;
                        // Moving up from CURSOR_AUTODUSH (0) wraps to CURSOR_RETURN.
                        if ((int)cursorPos > 0)
                        {
                            cursorPos--;
                        }
                        else
                        {
                            cursorPos = cursor.CURSOR_RETURN;
                        }
                    }
                    // On the two switch items Right and Left both flip the setting. On a volume
                    // item Right adds one step. At the maximum the count is kept and no sound
                    // plays, but the volume is still written back. Exit and Return ignore Right.
                    if (iState.doRight)
                    {
                        isKeyPressed = true;
                        switch (cursorPos)
                        {
                            case cursor.CURSOR_AUTODUSH:
                                soundSE.PlayCue("move");
                                gameState.IsAutoDush = !gameState.IsAutoDush;
                                break;
                            case cursor.CURSOR_FULLSCREEN:
                                soundSE.PlayCue("move");
                                gameState.IsFullScreen = !gameState.IsFullScreen;
                                // gameState.IsFullScreen and the real window mode are flipped
                                // together so that they stay in step.
                                graphicsDeviceManager.ToggleFullScreen();
                                break;
                            case cursor.CURSOR_MUSIC:
                                if (musicVolumeCount < maxVolumeCount)
                                {
                                    soundSE.PlayCue("move");
                                    musicVolumeCount++;
                                }
                                else
                                {
                                    musicVolumeCount = maxVolumeCount;
                                }
                                gameState.MusicVolume = (float)musicVolumeCount / (float)maxVolumeCount;
                                // Music volume goes to the "Music" category, while sound-effect
                                // volume goes to "Default" below.
                                audio.GetCategory("Music").SetVolume(gameState.MusicVolume);
                                break;
                            case cursor.CURSOR_SE:
                                if (seVolumeCount < maxVolumeCount)
                                {
                                    soundSE.PlayCue("move");
                                    seVolumeCount++;
                                }
                                else
                                {
                                    seVolumeCount = maxVolumeCount;
                                }
                                gameState.SEVolume = (float)seVolumeCount / (float)maxVolumeCount;
                                audio.GetCategory("Default").SetVolume(gameState.SEVolume);
                                break;
                        }
                    }
                    if (iState.doLeft)
                    {
                        isKeyPressed = true;
                        switch (cursorPos)
                        {
                            case cursor.CURSOR_AUTODUSH:
                                soundSE.PlayCue("move");
                                gameState.IsAutoDush = !gameState.IsAutoDush;
                                break;
                            case cursor.CURSOR_FULLSCREEN:
                                soundSE.PlayCue("move");
                                gameState.IsFullScreen = !gameState.IsFullScreen;
                                graphicsDeviceManager.ToggleFullScreen();
                                break;
                            case cursor.CURSOR_MUSIC:
                                // Left lowers the count by one step, stopping at 0.
                                if (musicVolumeCount > 0)
                                {
                                    soundSE.PlayCue("move");
                                    musicVolumeCount--;
                                }
                                else
                                {
                                    musicVolumeCount = 0;
                                }
                                gameState.MusicVolume = (float)musicVolumeCount / (float)maxVolumeCount;
                                audio.GetCategory("Music").SetVolume(gameState.MusicVolume);
                                break;
                            case cursor.CURSOR_SE:
                                if (seVolumeCount > 0)
                                {
                                    soundSE.PlayCue("move");
                                    seVolumeCount--;
                                }
                                else
                                {
                                    seVolumeCount = 0;
                                }
                                gameState.SEVolume = (float)seVolumeCount / (float)maxVolumeCount;
                                audio.GetCategory("Default").SetVolume(gameState.SEVolume);
                                break;
                        }
                    }
                    // Starts the key delay that is checked at the top of this block.
                    if (isKeyPressed)
                    {
                        msecMenuWeightBegin = msecProgressTime;
                    }
                }

                //クリック矩形既定
                List<Rectangle> cursorClickRects = new List<Rectangle>();
                // The clickable row for each item begins just right of the cursor sprite and
                // reaches x = 600, inset 8 px at top and bottom. For item 0 with a cursor width w,
                // X = 140 + w and the width is 460 − w.
                for (int i = 0; i < cursorPoss.Count(); i++)
                {
                    Rectangle cursorClickRect = new Rectangle();
                    cursorClickRect.X = (int)cursorPoss[i].X + cursorTexture.Width;
                    cursorClickRect.Y = (int)cursorPoss[i].Y + 8;
                    cursorClickRect.Width = 600 - cursorClickRect.X;
                    cursorClickRect.Height = cursorTexture.Height - 16;
                    cursorClickRects.Add(cursorClickRect);
                }
                // Hovering over a row moves the cursor there. The sound plays only when the row
                // differs from the current one.
                if (iState.isMouseOn)
                {
                    for (int i = 0; i < cursorPoss.Count(); i++)
                    {
                        if (cursorClickRects[i].Contains(new Rectangle((int)iState.mousePos.X, (int)iState.mousePos.Y, 1, 1)))
                        {
                            if ((int)cursorPos != i)
                            {
                                soundSE.PlayCue("move");
                                // Maps the row index to the enum value; this matches the enum's
                                // order.
                                switch (i)
                                {
                                    case 0:
                                        cursorPos = cursor.CURSOR_AUTODUSH;
                                        break;
                                    case 1:
                                        cursorPos = cursor.CURSOR_FULLSCREEN;
                                        break;
                                    case 2:
                                        cursorPos = cursor.CURSOR_MUSIC;
                                        break;
                                    case 3:
                                        cursorPos = cursor.CURSOR_SE;
                                        break;
                                    case 4:
                                        cursorPos = cursor.CURSOR_EXIT;
                                        break;
                                    case 5:
                                        cursorPos = cursor.CURSOR_RETURN;
                                        break;
                                }
                            }
                        }
                    }
                }
                // Clicking one of these areas sets auto-dash to a fixed value instead of flipping
                // it, so clicking again on the same side does nothing. Each area starts 40 px left
                // of the right edge of its marker position. The "on" area is 80 px wide and the
                // "off" area is 100 px wide.
                List<Rectangle> autoDashClickRects = new List<Rectangle>();
                autoDashClickRects.Add(new Rectangle((int)roundPos_a[0].X + roundTexture.Width - 40, (int)roundPos_a[0].Y, 80, roundTexture.Height));
                autoDashClickRects.Add(new Rectangle((int)roundPos_a[1].X + roundTexture.Width - 40, (int)roundPos_a[1].Y, 100, roundTexture.Height));
                // The same left click is also checked by the confirm step below. That step only
                // acts when the cursor is on Exit or Return.
                if (iState.doMouseL && canMouseL)
                {
                    if (autoDashClickRects[0].Contains(new Rectangle((int)iState.mousePos.X, (int)iState.mousePos.Y, 1, 1)))
                    {
                        if (!gameState.IsAutoDush)
                        {
                            soundSE.PlayCue("move");
                            gameState.IsAutoDush = true;
                        }
                    }
                    else if (autoDashClickRects[1].Contains(new Rectangle((int)iState.mousePos.X, (int)iState.mousePos.Y, 1, 1)))
                    {
                        if (gameState.IsAutoDush)
                        {
                            soundSE.PlayCue("move");
                            gameState.IsAutoDush = false;
                        }
                    }
                }
                List<Rectangle> fullScreenClickRects = new List<Rectangle>();
                // Works like the auto-dash areas. The window mode is toggled only when the state
                // really changes, which keeps it matched to gameState.IsFullScreen.
                fullScreenClickRects.Add(new Rectangle((int)roundPos_f[0].X + roundTexture.Width - 40, (int)roundPos_f[0].Y, 80, roundTexture.Height));
                fullScreenClickRects.Add(new Rectangle((int)roundPos_f[1].X + roundTexture.Width - 40, (int)roundPos_f[1].Y, 100, roundTexture.Height));
                if (iState.doMouseL && canMouseL)
                {
                    if (fullScreenClickRects[0].Contains(new Rectangle((int)iState.mousePos.X, (int)iState.mousePos.Y, 1, 1)))
                    {
                        if (!gameState.IsFullScreen)
                        {
                            soundSE.PlayCue("move");
                            gameState.IsFullScreen = true;
                            graphicsDeviceManager.ToggleFullScreen();
                        }
                    }
                    else if (fullScreenClickRects[1].Contains(new Rectangle((int)iState.mousePos.X, (int)iState.mousePos.Y, 1, 1)))
                    {
                        if (gameState.IsFullScreen)
                        {
                            soundSE.PlayCue("move");
                            gameState.IsFullScreen = false;
                            graphicsDeviceManager.ToggleFullScreen();
                        }
                    }
                }
                // Builds maxVolumeCount + 1 = 21 slots, each 11 px wide and padded 10 px above and
                // below the bar; clicking slot i sets the count to i. Slot 0 (x 352 to 363) gives
                // silence. Slot 20 (x 572 to 583) lies just past the bar's right end and gives
                // full volume.
                List<Rectangle> musicBarClickRects = new List<Rectangle>();
                double barRectsIntervalX = (double)musicBarRect.Width / (double)maxVolumeCount;
                for (int i = 0; i < maxVolumeCount + 1; i++)
                {
                    Rectangle musicBarClickRect = new Rectangle();
                    musicBarClickRect.X = (int)(musicBarRect.X + (barRectsIntervalX * i));
                    musicBarClickRect.Y = musicBarRect.Y - 10;
                    musicBarClickRect.Width = (int)barRectsIntervalX;
                    musicBarClickRect.Height = musicBarRect.Height + 20;
                    musicBarClickRects.Add(musicBarClickRect);
                }
                if (iState.doMouseL && canMouseL)
                {
                    for (int i = 0; i < maxVolumeCount + 1; i++)
                    {
                        if (musicBarClickRects[i].Contains(new Rectangle((int)iState.mousePos.X, (int)iState.mousePos.Y, 1, 1)))
                        {
                            if (musicVolumeCount != i)
                            {
                                soundSE.PlayCue("move");
                                musicVolumeCount = i;
                                gameState.MusicVolume = (float)musicVolumeCount / (float)maxVolumeCount;
                                audio.GetCategory("Music").SetVolume(gameState.MusicVolume);
                            }
                        }
                    }
                }
                // Reuses the music bar's step width. It fits because both bars are 220 px wide.
                List<Rectangle> seBarClickRects = new List<Rectangle>();
                for (int i = 0; i < maxVolumeCount + 1; i++)
                {
                    Rectangle seBarClickRect = new Rectangle();
                    seBarClickRect.X = (int)(SEBarRect.X + (barRectsIntervalX * i));
                    seBarClickRect.Y = SEBarRect.Y - 10;
                    seBarClickRect.Width = (int)barRectsIntervalX;
                    seBarClickRect.Height = SEBarRect.Height + 20;
                    seBarClickRects.Add(seBarClickRect);
                }
                if (iState.doMouseL && canMouseL)
                {
                    for (int i = 0; i < maxVolumeCount + 1; i++)
                    {
                        if (seBarClickRects[i].Contains(new Rectangle((int)iState.mousePos.X, (int)iState.mousePos.Y, 1, 1)))
                        {
                            if (seVolumeCount != i)
                            {
                                soundSE.PlayCue("move");
                                seVolumeCount = i;
                                gameState.SEVolume = (float)seVolumeCount / (float)maxVolumeCount;
                                audio.GetCategory("Default").SetVolume(gameState.SEVolume);
                            }
                        }
                    }
                }

                //決定
                if ((iState.doEnter && canEnter) || (iState.doMouseL && canMouseL))
                {
                    if (cursorPos == cursor.CURSOR_EXIT)
                    {
                        isExit = true;
                        soundSE.PlayCue("sel");
                        msecSelDispBeginTime = msecProgressTime;
                    }
                    if (cursorPos == cursor.CURSOR_RETURN)
                    {
                        isExit = false;
                        soundSE.PlayCue("sel");
                        msecSelDispBeginTime = msecProgressTime;
                    }
                }
                //キャンセル
                if ((iState.doCancel && canCancel) || (iState.doMouseR && canMouseR))
                {
                    isExit = false;
                    soundSE.PlayCue("sel");
                    msecSelDispBeginTime = msecProgressTime;
                }
            }
            // After a choice the screen holds for msecSelDispDur (1000 ms) before the fadeout
            // begins. A non-null msecFadeoutBeginTime also keeps input closed above.
            if (msecSelDispBeginTime != null && msecFadeoutBeginTime == null)
            {
                if ((msecProgressTime - msecSelDispBeginTime) >= msecSelDispDur)
                {
                    msecFadeoutBeginTime = msecProgressTime;
                }
            }

            // When the fadeout has run its length, the BGM stops and End gets this screen's name
            // followed by "Ended End", "Ended Start" or "Ended Menu".
            if (msecFadeoutBeginTime != null)
            {
                if ((msecProgressTime - msecFadeoutBeginTime) >= msecFadeoutDur)
                {
                    cueBGM.Stop(AudioStopOptions.AsAuthored);
                    if (isExit)
                    {
                        End(gameProgressName + " Ended End");
                    }
                    else
                    {
                        if (fromStart)
                        {
                            End(gameProgressName + " Ended Start");
                        }
                        else
                        {
                            End(gameProgressName + " Ended Menu");
                        }
                    }
                }
            }
        }
        protected override void _Draw()
        {
            spriteBatch.Draw(backgroundTexture, new Vector2(0, 0), Color.White);
            // The cursor sprite is drawn at the position indexed by the current enum value.
            spriteBatch.Draw(cursorTexture, cursorPoss[(int)cursorPos], Color.White);
            // The marker is drawn at index 0 when the setting is on and at index 1 when it is off;
            // the click areas in _Update use the same indexes.
            if (gameState.IsAutoDush)
            {
                spriteBatch.Draw(roundTexture, roundPos_a[0], Color.White);
            }
            else
            {
                spriteBatch.Draw(roundTexture, roundPos_a[1], Color.White);
            }
            if (gameState.IsFullScreen)
            {
                spriteBatch.Draw(roundTexture, roundPos_f[0], Color.White);
            }
            else
            {
                spriteBatch.Draw(roundTexture, roundPos_f[1], Color.White);
            }
            // Draws one bar texture for each volume step, moving right by 220 / 20 = 11 px each
            // time; a count of 0 draws nothing.
            Vector2 drawPos = new Vector2(musicBarRect.Left, musicBarRect.Top);
            for (int i = 0; i < musicVolumeCount; i++)
            {
                spriteBatch.Draw(barTexture, drawPos, Color.White);
                drawPos.X += (float)musicBarRect.Width / (float)maxVolumeCount;
            }
            drawPos = new Vector2(SEBarRect.Left, SEBarRect.Top);
            for (int i = 0; i < seVolumeCount; i++)
            {
                spriteBatch.Draw(barTexture, drawPos, Color.White);
                drawPos.X += (float)SEBarRect.Width / (float)maxVolumeCount;
            }
        }
    }
}
