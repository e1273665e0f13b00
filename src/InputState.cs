/*
 * Turns one frame of gamepad, keyboard and mouse snapshots into public flags and a direction
 * vector that other code reads directly. Either constructor takes a first snapshot. Update is then
 * meant to be called on the same instance every frame: it clears each flag, recomputes it, and
 * carries mousePos, preMouseLUp, preMouseCLKPos and msecMouseLTime from call to call. Those
 * carried fields drive the left double-click check, which compares the time and position of
 * successive rises of doMouseL against a 300 ms window. Mouse flags are kept only while the
 * pointer is inside an 800×600 area and the caller reports the window as active.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace MayonakaMayoiga
{
    public class InputState
    {
        /// <summary>
        /// Each do* flag is true while any of its bound pad inputs or keys is down in the snapshot,
        /// so a held key stays true on every frame.
        /// </summary>
        public Boolean doRight = false;
        public Boolean doLeft = false;
        public Boolean doDown = false;
        public Boolean doUp = false;
        public Boolean doX = false;
        public Boolean doY = false;
        public Boolean doA = false;
        public Boolean doEnter = false;
        public Boolean doR = false;
        public Boolean doL = false;
        public Boolean doPause = false;
        public Boolean doCancel = false;
        /// <summary>
        /// Each axis is ±1 when an arrow key or D-pad direction is down, and otherwise the raw
        /// left-stick axis; positive Y means up.
        /// </summary>
        public float directionX = 0;
        public float directionY = 0;
        /// <summary>
        /// Any non-zero direction sets this, so a stick barely off centre counts even though
        /// doRight and the others need more than 0.5.
        /// </summary>
        public Boolean doMove = false;
        /// <summary>
        /// True when the pointer moved since the previous snapshot or the left button is down, and
        /// cleared while the pointer is outside the display area.
        /// </summary>
        public Boolean isMouseOn = false;
        public Vector2 mousePos = new Vector2();
        /// <summary>
        /// Update records the pointer here at each left rise it handles, and a double click needs
        /// the next rise at exactly the same pixel.
        /// </summary>
        protected Vector2 preMouseCLKPos = new Vector2(99999, 99999);//１クリック目の座標（ダブルクリック判定用）

        public Boolean doMouseL = false;
        public Boolean doMouseR = false;
        public Boolean doMouseLDC = false; //左ダブルクリック判定
        public Boolean isMouseInDisplay = true;//ゲーム画面内にマウスが存在するか

        /// <summary>
        /// Static, so every instance shares it; the msProgressTime passed to Update must use the
        /// same unit.
        /// </summary>
        protected static double msecMouseLDCDur = 300; //ダブルクリック判定時間
        protected double? msecMouseUpdateTime = null;//マウス状態の更新時間

        /// <summary>
        /// Time of the rise that opened the current double-click window, or null when none is open;
        /// it is cleared after a double click is reported and when the pointer leaves the area.
        /// </summary>
        protected double? msecMouseLTime = null;//左ボタンの時間
        /// <summary>
        /// Holds the inverse of the previous call's doMouseL, forced false outside the area; a rise
        /// is a call where this is true and doMouseL is true.
        /// </summary>
        protected Boolean preMouseLUp = false;  //前回の左ボタン状態

        // コンストラクタ
        public InputState(GamePadState gps, KeyboardState ks, MouseState ms, bool isActive)
        {
            // The ±0.5 stick thresholds give the digital flags a dead zone, so small stick drift
            // does not set them.
            if (gps.DPad.Right == ButtonState.Pressed || gps.ThumbSticks.Left.X > 0.5 || ks.IsKeyDown(Keys.Right))
            {
                this.doRight = true;
            }
            if (gps.DPad.Left == ButtonState.Pressed || gps.ThumbSticks.Left.X < -0.5 || ks.IsKeyDown(Keys.Left))
            {
                this.doLeft = true;
            }
            if (gps.DPad.Down == ButtonState.Pressed || gps.ThumbSticks.Left.Y < -0.5 || ks.IsKeyDown(Keys.Down))
            {
                this.doDown = true;
            }
            if (gps.DPad.Up == ButtonState.Pressed || gps.ThumbSticks.Left.Y > 0.5 || ks.IsKeyDown(Keys.Up))
            {
                this.doUp = true;
            }
            if (gps.Buttons.X == ButtonState.Pressed || ks.IsKeyDown(Keys.X))
            {
                this.doX = true;
            }
            if (gps.Buttons.Y == ButtonState.Pressed || ks.IsKeyDown(Keys.Y))
            {
                this.doY = true;
            }
            if (gps.Buttons.A == ButtonState.Pressed || ks.IsKeyDown(Keys.A))
            {
                this.doA = true;
            }
            if (gps.Buttons.RightShoulder == ButtonState.Pressed || ks.IsKeyDown(Keys.R))
            {
                this.doR = true;
            }
            if (gps.Buttons.LeftShoulder == ButtonState.Pressed || ks.IsKeyDown(Keys.L))
            {
                this.doL = true;
            }
            if (gps.Buttons.B == ButtonState.Pressed || ks.IsKeyDown(Keys.Enter))
            {
                this.doEnter = true;
            }
            if (gps.Buttons.Start == ButtonState.Pressed || ks.IsKeyDown(Keys.Space))
            {
                this.doPause = true;
            }
            // doCancel shares the pad's A button with doA, so pressing A on a pad sets both flags.
            if (gps.Buttons.A == ButtonState.Pressed || ks.IsKeyDown(Keys.Back))
            {
                this.doCancel = true;
            }
            // Keys and D-pad override the stick; Right wins over Left when both are held, and Up
            // wins over Down below.
            if (ks.IsKeyDown(Keys.Right) || gps.DPad.Right == ButtonState.Pressed)
            {
                directionX = 1;
            }
            else if (ks.IsKeyDown(Keys.Left) || gps.DPad.Left == ButtonState.Pressed)
            {
                directionX = -1;
            }
            else
            {
                directionX = gps.ThumbSticks.Left.X;
            }
            if (ks.IsKeyDown(Keys.Up) || gps.DPad.Up == ButtonState.Pressed)
            {
                directionY = 1;
            }
            else if (ks.IsKeyDown(Keys.Down) || gps.DPad.Down == ButtonState.Pressed)
            {
                directionY = -1;
            }
            else
            {
                directionY = gps.ThumbSticks.Left.Y;
            }
            // On a new instance mousePos is still (0,0), so isMouseOn comes out true unless the
            // pointer is at the origin with the left button up.
            Vector2 mousePosOld = this.mousePos;

            this.mousePos.X = ms.X;
            this.mousePos.Y = ms.Y;

            if (mousePosOld != this.mousePos || ms.LeftButton == ButtonState.Pressed)
            {
                this.isMouseOn = true;
            }
            else
            {
                this.isMouseOn = false;
            }
            // As written, these flags follow ButtonState.Released, and Update's double-click
            // tracking works from this same doMouseL value.
            if (ms.LeftButton == ButtonState.Released)
            {
                doMouseL = true;
            }

            if (ms.RightButton == ButtonState.Released)
            {
                doMouseR = true;
            }

            // The bounds are inclusive and fixed at 800×600 in mouse coordinates; an inactive
            // window is handled like a pointer outside the area and drops every mouse flag.
            if (0 <= mousePos.X && mousePos.X <= 800 && 0 <= mousePos.Y && mousePos.Y <= 600 && isActive == true)
            {
                isMouseInDisplay = true;
            }
            else
            {
                isMouseInDisplay = false;
                this.isMouseOn = false;
                doMouseL = false;
                doMouseR = false;
            }

            if (isMouseInDisplay == true)
            {
                // Seeds the previous-state value so the first Update can detect a rise against
                // this snapshot.
                preMouseLUp = !doMouseL;
            }
            else
            {
                preMouseLUp = false; //画面外は解除扱い
            }
            // A new instance starts with no open double-click window.
            doMouseLDC = false;
            msecMouseLTime = null;
            msecMouseUpdateTime = null;

            if (this.directionX != 0 || this.directionY != 0)
            {
                this.doMove = true;
            }
        }

        // Updateメソッド
        public void Update(GamePadState gps, KeyboardState ks, MouseState ms, double msProgressTime, bool isActive)
        {
            // Clearing everything first means nothing from the previous frame survives except the
            // carried mouse fields, so doMouseLDC is true for a single call at most.
            this.doRight = false;
            this.doLeft = false;
            this.doDown = false;
            this.doUp = false;
            this.doX = false;
            this.doY = false;
            this.doA = false;
            this.doEnter = false;
            this.doR = false;
            this.doL = false;
            this.doPause = false;
            this.doCancel = false;
            this.directionX = 0;
            this.directionY = 0;
            this.doMove = false;
            this.isMouseOn = false;
            this.doMouseL = false;
            this.doMouseR = false;
            this.doMouseLDC = false; 
            if (gps.DPad.Right == ButtonState.Pressed || gps.ThumbSticks.Left.X > 0.5 || ks.IsKeyDown(Keys.Right))
            {
                this.doRight = true;
            }
            if (gps.DPad.Left == ButtonState.Pressed || gps.ThumbSticks.Left.X < -0.5 || ks.IsKeyDown(Keys.Left))
            {
                this.doLeft = true;
            }
            if (gps.DPad.Down == ButtonState.Pressed || gps.ThumbSticks.Left.Y < -0.5 || ks.IsKeyDown(Keys.Down))
            {
                this.doDown = true;
            }
            if (gps.DPad.Up == ButtonState.Pressed || gps.ThumbSticks.Left.Y > 0.5 || ks.IsKeyDown(Keys.Up))
            {
                this.doUp = true;
            }
            if (gps.Buttons.X == ButtonState.Pressed || ks.IsKeyDown(Keys.X))
            {
                this.doX = true;
            }
            if (gps.Buttons.Y == ButtonState.Pressed || ks.IsKeyDown(Keys.Y))
            {
                this.doY = true;
            }
            if (gps.Buttons.A == ButtonState.Pressed || ks.IsKeyDown(Keys.A))
            {
                this.doA = true;
            }
            if (gps.Buttons.RightShoulder == ButtonState.Pressed || ks.IsKeyDown(Keys.R))
            {
                this.doR = true;
            }
            if (gps.Buttons.LeftShoulder == ButtonState.Pressed || ks.IsKeyDown(Keys.L))
            {
                this.doL = true;
            }
            if (gps.Buttons.B == ButtonState.Pressed || ks.IsKeyDown(Keys.Enter))
            {
                this.doEnter = true;
            }
            if (gps.Buttons.Start == ButtonState.Pressed || ks.IsKeyDown(Keys.Space))
            {
                this.doPause = true;
            }
            if (gps.Buttons.A == ButtonState.Pressed || ks.IsKeyDown(Keys.Back))
            {
                this.doCancel = true;
            }
            if (ks.IsKeyDown(Keys.Right) || gps.DPad.Right == ButtonState.Pressed)
            {
                directionX = 1;
            }
            else if (ks.IsKeyDown(Keys.Left) || gps.DPad.Left == ButtonState.Pressed)
            {
                directionX = -1;
            }
            else
            {
                directionX = gps.ThumbSticks.Left.X;
            }
            if (ks.IsKeyDown(Keys.Up) || gps.DPad.Up == ButtonState.Pressed)
            {
                directionY = 1;
            }
            else if (ks.IsKeyDown(Keys.Down) || gps.DPad.Down == ButtonState.Pressed)
            {
                directionY = -1;
            }
            else
            {
                directionY = gps.ThumbSticks.Left.Y;
            }
            Vector2 mousePosOld = this.mousePos;

            this.mousePos.X = ms.X;
            this.mousePos.Y = ms.Y;

            if (mousePosOld != this.mousePos || ms.LeftButton == ButtonState.Pressed)
            {
                this.isMouseOn = true;
            }
            else
            {
                this.isMouseOn = false;
            }
            if (ms.LeftButton == ButtonState.Released)
            {
                doMouseL = true;
            }

            if (ms.RightButton == ButtonState.Released)
            {
                doMouseR = true;
            }

            //判定計算
            if (0 <= mousePos.X && mousePos.X <= 800 && 0 <= mousePos.Y && mousePos.Y <= 600 && isActive == true)
            {
                isMouseInDisplay = true;
            }
            else
            {
                // Leaving the area also closes any open double-click window, so the first rise
                // after coming back opens a fresh one.
                isMouseInDisplay = false;
                this.isMouseOn = false;
                doMouseL = false;
                doMouseR = false;
                doMouseLDC = false;
                msecMouseLTime = null;
            }

            //更新計算
            if (this.doMouseL == true)
            {
                // A rise with no open window opens one: for example, a rise at msProgressTime 1000
                // stores 1000 and the current pointer position.
                if (this.preMouseLUp == true && msecMouseLTime == null)
                {
                    //状態更新
                    msecMouseLTime = msProgressTime;
                    preMouseCLKPos.X = this.mousePos.X;
                    preMouseCLKPos.Y = this.mousePos.Y;
                }
                else if (this.preMouseLUp == true && msecMouseLTime != null)
                {
                    //前回クリック有り
                    if (msProgressTime - msecMouseLTime < msecMouseLDCDur && msecMouseLTime != null
                        && preMouseCLKPos.X == this.mousePos.X && preMouseCLKPos.Y == this.mousePos.Y)
                    {
                        //判定
                        msecMouseLTime = null;
                        // Example: with a window opened at 1000, the next rise at 1200 on the same
                        // pixel gives 200 < 300, so the double click is reported and the window
                        // closes; a third quick rise then opens a new window instead of reporting
                        // again.
                        this.doMouseLDC = true;
                        preMouseCLKPos.X = this.mousePos.X;
                        preMouseCLKPos.Y = this.mousePos.Y;
                    }
                    else
                    {
                        // The rise was too slow or moved, for example a next rise at 1400 gives
                        // 400 ≥ 300, so it becomes the start of a new window at 1400.
                        msecMouseLTime = msProgressTime;
                        this.doMouseLDC = false;
                        preMouseCLKPos.X = this.mousePos.X;
                        preMouseCLKPos.Y = this.mousePos.Y;
                    }
                }
                else
                {
                    //マウス押下状態が持続中
                    doMouseLDC = false;
                }
            }
            else
            {
                doMouseLDC = false;
            }


            msecMouseUpdateTime = msProgressTime;

            if (isMouseInDisplay == true)
            {
                // This must run after the double-click block, which needs the previous call's
                // value of preMouseLUp.
                preMouseLUp = !doMouseL;
            }
            else
            {
                preMouseLUp = false; //画面外は解除扱い
            }

            if (this.directionX != 0 || this.directionY != 0)
            {
                this.doMove = true;
            }

        }

        /// <summary>
        /// Reads only the pad and keyboard, so the mouse fields keep their defaults. preMouseLUp
        /// stays false, which means the first Update cannot open a double-click window. Unlike the
        /// other paths, the D-pad does not set directionX or directionY here: only the arrow keys
        /// give ±1, and with the D-pad alone the stick value is used.
        /// </summary>
        public InputState(GamePadState gps, KeyboardState ks)
        {
            if (gps.DPad.Right == ButtonState.Pressed || gps.ThumbSticks.Left.X > 0.5 || ks.IsKeyDown(Keys.Right))
            {
                this.doRight = true;
            }
            if (gps.DPad.Left == ButtonState.Pressed || gps.ThumbSticks.Left.X < -0.5 || ks.IsKeyDown(Keys.Left))
            {
                this.doLeft = true;
            }
            if (gps.DPad.Down == ButtonState.Pressed || gps.ThumbSticks.Left.Y < -0.5 || ks.IsKeyDown(Keys.Down))
            {
                this.doDown = true;
            }
            if (gps.DPad.Up == ButtonState.Pressed || gps.ThumbSticks.Left.Y > 0.5 || ks.IsKeyDown(Keys.Up))
            {
                this.doUp = true;
            }
            if (gps.Buttons.X == ButtonState.Pressed || ks.IsKeyDown(Keys.X))
            {
                this.doX = true;
            }
            if (gps.Buttons.Y == ButtonState.Pressed || ks.IsKeyDown(Keys.Y))
            {
                this.doY = true;
            }
            if (gps.Buttons.A == ButtonState.Pressed || ks.IsKeyDown(Keys.A))
            {
                this.doA = true;
            }
            if (gps.Buttons.RightShoulder == ButtonState.Pressed || ks.IsKeyDown(Keys.R))
            {
                this.doR = true;
            }
            if (gps.Buttons.LeftShoulder == ButtonState.Pressed || ks.IsKeyDown(Keys.L))
            {
                this.doL = true;
            }
            if (gps.Buttons.B == ButtonState.Pressed || ks.IsKeyDown(Keys.Enter))
            {
                this.doEnter = true;
            }
            if (gps.Buttons.Start == ButtonState.Pressed || ks.IsKeyDown(Keys.Space))
            {
                this.doPause = true;
            }
            if (gps.Buttons.A == ButtonState.Pressed || ks.IsKeyDown(Keys.Back))
            {
                this.doCancel = true;
            }
            if (ks.IsKeyDown(Keys.Right))
            {
                directionX = 1;
            }
            else if (ks.IsKeyDown(Keys.Left))
            {
                directionX = -1;
            }
            else
            {
                directionX = gps.ThumbSticks.Left.X;
            }
            if (ks.IsKeyDown(Keys.Up))
            {
                directionY = 1;
            }
            else if (ks.IsKeyDown(Keys.Down))
            {
                directionY = -1;
            }
            else
            {
                directionY = gps.ThumbSticks.Left.Y;
            }
            if (this.directionX != 0 || this.directionY != 0)
            {
                this.doMove = true;
            }
        }
        
    }
}
