/*
 * Runs the title screen. Each frame it advances the title letters and footprints, and an Enter or
 * mouse click skips the intro animation. Once every letter has finished fading in, Up and Down
 * move the cursor through three wrapping rows after a 200 ms lockout, and hovering the mouse over
 * a row also moves it. Enter, or a left click on a row, commits the choice, starts the fade-out
 * and stops the music. The screen ends only after the fade-out time has passed and the door and
 * laugh sounds have stopped. Draw layers the background, footprints and title, then a fading menu
 * with a spinning cursor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;

namespace MayonakaMayoiga
{
    public class Start : GameProgress
    {
        // メニューアイテムと場所
        /// <summary>
        /// menuItems is indexed by (int)menuID, so its order must match the enum, with index 0 as
        /// the placeholder for STMENU_NOTSELECTED.
        /// </summary>
        static protected string[] menuItems = { "NotSelected", "NewGame", "Continue", "Config" };
        /// <summary>
        /// Pixel position where the single menu texture is drawn.
        /// </summary>
        static protected Vector2 menuAreaPos = new Vector2(560, 425);
        /// <summary>
        /// Vertical distance between menu rows; the cursor row is offset by 55 *
        /// ((int)menuCursorPos - 1), so New Game sits at y 410, Continue at 465 and Config at 520.
        /// </summary>
        static protected int menuBlankHeight = 55;

        static private Vector2 cursorStartPos = new Vector2(475, 410);  // カーソル座標
        /// <summary>
        /// Used in Draw as 360 * time / 4000 degrees, so at 1000 ms the cursor has turned 90
        /// degrees.
        /// </summary>
        static protected double msecCursorRotationDur = 4000;          // スタートカーソルが1周する時間

        /// <summary>
        /// The menu starts fading in at 2500 ms and is fully opaque at 4500 ms unless the animation
        /// is skipped.
        /// </summary>
        static protected int msecMenuFadeinDur = 2000;      // メニュー表示時間
        static protected int msecMenuFadeinWaitDur = 2500;  // メニュー直前の待機時間
        /// <summary>
        /// Lockout after a skip or a keyboard move, during which Up and Down are ignored.
        /// </summary>
        static protected int msecMenuWeightDur = 200;       // メニュー変移前の待機時間

        protected Texture2D backgroundTexture;              // 背景
        protected List<TitleFont> titleFonts;               // タイトル

        protected FootStamp footStamp;                      // 足跡

        // メニュー
        protected enum menuID { STMENU_NOTSELECTED, STMENU_NEWGAME, STMENU_CONTINUE, STMENU_CONFIG };
        /// <summary>
        /// Starts on New Game, and any value other than the three real items sends Update into its
        /// error branch.
        /// </summary>
        protected menuID menuCursorPos;                     // 現在メニューのカーソル位置

        /// <summary>
        /// Filled from menuItems when a row is committed and appended to the message passed to End.
        /// </summary>
        protected string selectedMenu;                      // 選択メニューの文字列

        // 画像
        protected Texture2D menuTexture;
        protected Texture2D cursorTexture;
        protected Texture2D cursorLineTexture;

        // アニメーション
        protected bool animeCanceled;		// アニメーションをキャンセル

        /// <summary>
        /// Null until the first skip or keyboard move. While less than 200 ms have passed since it
        /// was set, keyboard navigation is blocked, but mouse hover and committing are not.
        /// </summary>
        protected double? msecMenuWeightBegin;


        // サウンド
        protected Cue doorCue = null;
        /// <summary>
        /// Both cues are fetched in Initialize, and the screen waits for them to stop before it
        /// ends.
        /// </summary>
        protected Cue laughCue = null;


        /// <summary>
        /// The list is created here because LoadContent adds the title letters to it.
        /// </summary>
        public Start(Game game) : base(game)
        {
            gameProgressName = "Start";
            menuCursorPos = menuID.STMENU_NEWGAME;
            selectedMenu = menuItems[(int)menuID.STMENU_NEWGAME];

            msecMenuWeightBegin = null;
            animeCanceled = false;

            titleFonts = new List<TitleFont>();
        }

        public override void Initialize()
        {
            base.Initialize();

            doorCue = soundSE.GetCue("door");
            laughCue = soundSE.GetCue("laugh");


            // Title music starts as soon as the screen initializes and is stopped AsAuthored when
            // a row is committed.
            cueBGM = soundBGM.GetCue("ninngyouasobi");
            cueBGM.Play();
        }


        protected override void LoadContent()
        {
            backgroundTexture = Game.Content.Load<Texture2D>("start/background");
            // The footprint animation gets its own footstep cue, which is stopped just before the
            // screen ends.
            footStamp = new FootStamp(Game.Content.Load<Texture2D>("start/footstamp"),soundSE.GetCue("fstep"));

            // Eight letter sprites in two rows of four at y 65 and 225; each one receives the
            // shared progress time and the skip flag.
            titleFonts.Add(new TitleFont(new Vector2(130, 65), 200, Game.Content.Load<Texture2D>("start/title_ma")));
            titleFonts.Add(new TitleFont(new Vector2(250, 65), 200, Game.Content.Load<Texture2D>("start/title_yo")));
            titleFonts.Add(new TitleFont(new Vector2(400, 65), 200, Game.Content.Load<Texture2D>("start/title_na")));
            titleFonts.Add(new TitleFont(new Vector2(530, 65), 200, Game.Content.Load<Texture2D>("start/title_ka")));
            titleFonts.Add(new TitleFont(new Vector2(130, 225), 200, Game.Content.Load<Texture2D>("start/title_ma")));
            titleFonts.Add(new TitleFont(new Vector2(250, 225), 200, Game.Content.Load<Texture2D>("start/title_yo")));
            titleFonts.Add(new TitleFont(new Vector2(400, 225), 200, Game.Content.Load<Texture2D>("start/title_i")));
            titleFonts.Add(new TitleFont(new Vector2(530, 225), 200, Game.Content.Load<Texture2D>("start/title_ga")));

            menuTexture = Game.Content.Load<Texture2D>("start/menu");
            cursorTexture = Game.Content.Load<Texture2D>("start/cursor");
            cursorLineTexture = Game.Content.Load<Texture2D>("start/cursor_line");

            base.LoadContent();
        }

        protected override void UnloadContent()
        {
            base.UnloadContent();
        }

        protected override void _Update()
        {
            titleFonts.ForEach(E => { E.Update(msecProgressTime, animeCanceled); });

            footStamp.Update(msecProgressTime);

            // With no skip, the time part is true after 4500 ms (for example at 4600 but not at
            // 3000). It is then ANDed with every letter's IsEndFadein, so a single unfinished
            // letter keeps the menu inactive.
            bool isEndFadein = msecProgressTime > msecMenuFadeinWaitDur + msecMenuFadeinDur || animeCanceled;
            titleFonts.ForEach(E => { isEndFadein = isEndFadein && E.IsEndFadein; });

            if (!isEndFadein)
            {
                // During the intro, Enter, a left click or a right click, each gated by its can
                // flag, skips the animation and starts the lockout timer.
                if ((iState.doEnter && canEnter) || (iState.doMouseL && canMouseL) || (iState.doMouseR && canMouseR))
                {
                    // クリックでキャンセルして最後のアニメを開始する
                    animeCanceled = true;

                    // メニュー表示を開始する
                    msecMenuWeightBegin = msecProgressTime;
                }
            }
            else if (isEndFadein && msecFadeoutBeginTime == null)
            {
                // メニュー表示待機中
                if (!(msecMenuWeightBegin != null && msecProgressTime - msecMenuWeightBegin < msecMenuWeightDur))
                {
                    // Reached only when no lockout is pending or 200 ms have passed since it
                    // began; for example, after a skip at 1000 ms, keys work from 1200 ms.
                    bool isKeyPressed = false;

                    // 変異前の硬直が解除されていたら
                    // メニュー上下移動
                    switch (menuCursorPos)
                    {
                    // Movement wraps: from New Game, Down goes to Continue and Up goes to Config.
                    // If Up and Down arrive in the same frame, both branches run and the Up check
                    // is applied last.
                    case menuID.STMENU_NEWGAME:
                        if (iState.doDown)
                        {
                            soundSE.PlayCue("move");
                            menuCursorPos = menuID.STMENU_CONTINUE;
                            isKeyPressed = true;
                        }
                        if (iState.doUp)
                        {
                            soundSE.PlayCue("move");
                            menuCursorPos = menuID.STMENU_CONFIG;
                            isKeyPressed = true;
                        }
                        break;
                    case menuID.STMENU_CONTINUE:
                        if (iState.doDown)
                        {
                            soundSE.PlayCue("move");
                            menuCursorPos = menuID.STMENU_CONFIG;
                            isKeyPressed = true;
                        }
                        if (iState.doUp)
                        {
                            soundSE.PlayCue("move");
                            menuCursorPos = menuID.STMENU_NEWGAME;
                            isKeyPressed = true;
                        }
                        break;
                    case menuID.STMENU_CONFIG:
                        if (iState.doDown)
                        {
                            soundSE.PlayCue("move");
                            menuCursorPos = menuID.STMENU_NEWGAME;
                            isKeyPressed = true;
                        }
                        if (iState.doUp)
                        {
                            soundSE.PlayCue("move");
                            menuCursorPos = menuID.STMENU_CONTINUE;
                            isKeyPressed = true;
                        }
                        break;
                    // Any other cursor value shows an error message box without waiting for a
                    // reply and exits the game.
                    default:
                        Microsoft.Xna.Framework.GamerServices.Guide.BeginShowMessageBox(
                            Microsoft.Xna.Framework.PlayerIndex.One,
                            "エラー",
                            "menuCursorPosの値が不正です.\nStart.Update()",
                            Common.MsgButton, 0,
                            Microsoft.Xna.Framework.GamerServices.MessageBoxIcon.Error,
                            null, null);
                        Game.Exit();
                        break;
                    }

                    // Each keyboard move restarts the 200 ms lockout.
                    if (isKeyPressed)
                    {
                        // 選択開始
                        msecMenuWeightBegin = msecProgressTime;
                    }
                }


                // マウス位置対応に総量する
                List<Rectangle> regions = new List<Rectangle>();
                // Hit areas for the three rows, in menuID order minus one, each 285x40 at x 470.
                // Their tops are 52 and 58 px apart, so a pointer at y 475 lies in no row and
                // leaves the cursor where it was.
                regions.Add(new Rectangle(470, 428, 285, 40));
                regions.Add(new Rectangle(470, 480, 285, 40));
                regions.Add(new Rectangle(470, 538, 285, 40));

                if (iState.isMouseOn)
                {
                    // The mouse point is tested as a 1x1 rectangle. Hovering changes the cursor,
                    // and plays the move sound, only when it lands on a different row.
                    if (regions[0].Contains(new Rectangle((int)iState.mousePos.X, (int)iState.mousePos.Y, 1, 1)))
                    {
                        if (menuCursorPos != menuID.STMENU_NEWGAME)
                        {
                            soundSE.PlayCue("move");
                            menuCursorPos = menuID.STMENU_NEWGAME;
                        }
                    }
                    else
                        if (regions[1].Contains(new Rectangle((int)iState.mousePos.X, (int)iState.mousePos.Y, 1, 1)))
                        {
                            if (menuCursorPos != menuID.STMENU_CONTINUE)
                            {
                                soundSE.PlayCue("move");
                                menuCursorPos = menuID.STMENU_CONTINUE;
                            }
                        }
                        else
                            if (regions[2].Contains(new Rectangle((int)iState.mousePos.X, (int)iState.mousePos.Y, 1, 1)))
                            {
                                if (menuCursorPos != menuID.STMENU_CONFIG)
                                {
                                    soundSE.PlayCue("move");
                                    menuCursorPos = menuID.STMENU_CONFIG;
                                }
                            }
                }

                // フェードアウトに移行する
                if ((iState.doEnter && canEnter) ||
                    (iState.doMouseL && canMouseL &&
                    (regions[0].Contains(new Rectangle((int)iState.mousePos.X, (int)iState.mousePos.Y, 1, 1))
                    || regions[1].Contains(new Rectangle((int)iState.mousePos.X, (int)iState.mousePos.Y, 1, 1))
                    || regions[2].Contains(new Rectangle((int)iState.mousePos.X, (int)iState.mousePos.Y, 1, 1)))))
                {

                    // Commit happens on Enter anywhere, or on a left click inside one of the rows;
                    // a right click does not commit here. New Game plays the door sound, and the
                    // other rows play the selection sound.
                    if (menuCursorPos == menuID.STMENU_NEWGAME)
                    {
                        //ドアの開閉音
                        doorCue.Play();
                        

                        //笑い声
                        Random randomLaugh = new Random();
                        // Next(10) returns 0 to 9, so the laugh plays on about one New Game in
                        // ten.
                        int laugh = randomLaugh.Next(10);
                        if (laugh == 0)
                        {
                            laughCue.Play();
                        }
                    }
                    else {
                        // 決定音
                        soundSE.PlayCue("sel");
                    }

                    // For example, Continue (2) gives "Continue". Setting the fade-out start also
                    // stops this branch from running again, because it requires a null start.
                    selectedMenu = menuItems[(int)menuCursorPos];
                    msecFadeoutBeginTime = msecProgressTime;
                    cueBGM.Stop(AudioStopOptions.AsAuthored);
                }
            }
            else if (msecFadeoutBeginTime != null &&
                (msecProgressTime - msecFadeoutBeginTime >= msecFadeoutDur)
                && doorCue.IsPlaying == false && laughCue.IsPlaying == false)
            {
                // A laugh cue that never played also reports not playing, so only the fade-out
                // time and any running sounds delay the end. The message becomes, for example,
                // "Start Ended NewGame".
                footStamp.stopFootStep();
                End("Start Ended " + selectedMenu);
            }
        }

        /// <summary>
        /// Drawing goes back to front, and the menu appears only after the 2500 ms wait or a skip.
        /// </summary>
        protected override void _Draw()
        {

            // 背景
            spriteBatch.Draw(backgroundTexture, Vector2.Zero, Color.White);
            
            // 足跡
            footStamp.Draw(spriteBatch);

            // タイトル
            titleFonts.ForEach(E => { E.Draw(spriteBatch); });

            // CONTINUE？ とメニュー
            if (msecProgressTime > msecMenuFadeinWaitDur || animeCanceled)
            {
                // Fraction of the menu fade elapsed, from 0 to 1; it is fixed at 1 once the
                // animation is skipped or the 2000 ms fade has passed. The alpha is 255 times this
                // fraction.
                double fadeinParOne;
                if (!animeCanceled && msecProgressTime - msecMenuFadeinWaitDur <= msecMenuFadeinDur)
                {
                    fadeinParOne = (msecProgressTime - msecMenuFadeinWaitDur) / msecMenuFadeinDur;
                }
                else
                {
                    fadeinParOne = 1;
                }
                // Only the cursor line and menu use this color; the spinning cursor is drawn
                // opaque as soon as the menu appears.
                Color fadeinColor = new Color((byte)255, (byte)255, (byte)255, (byte)(255 * fadeinParOne));

                // カーソルライン
                Vector2 cursorLinePos = cursorStartPos;
                // The -1 makes New Game row 0, so Config (3) lands at 410 + 2 * 55 = 520.
                cursorLinePos.Y += menuBlankHeight * ((int)menuCursorPos - 1);
                spriteBatch.Draw(cursorLineTexture, cursorLinePos, fadeinColor);

                // メニュー
                spriteBatch.Draw(menuTexture, menuAreaPos, fadeinColor);

                // マウスカーソル
                Vector2 cursorPos = cursorStartPos;
                cursorPos.Y += menuBlankHeight * ((int)menuCursorPos - 1);

                double angle = MathHelper.ToRadians((float)(360 * msecProgressTime / msecCursorRotationDur));

                // The texture is shifted by half its size and uses its center as the origin, so it
                // spins in place over the same area it would cover unrotated at cursorPos.
                spriteBatch.Draw(cursorTexture, cursorPos + new Vector2(cursorTexture.Width / 2, cursorTexture.Height / 2),
                    null, Color.White, (float)angle, new Vector2(cursorTexture.Width / 2, cursorTexture.Height / 2),
                    1.0f, SpriteEffects.None, 0.0f);
            }
        }

        public override void Begin()
        {
            base.Begin();
        }
    }
}
