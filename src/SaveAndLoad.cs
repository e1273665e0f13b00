/*
 * Shared slot menu for saving and loading. Subclasses supply the frame texture and decide whether
 * a slot is accepted, which sounds play, and how slot descriptions change. Each update animates
 * the falling petals; after the fade-in it moves the highlight with up/down keys, rate-limited by
 * a short wait, or with mouse hover, then handles confirm and cancel. A confirm runs canSelect,
 * soundSel, confirmSelect and setNewDes in that order, shows the choice for a fixed time and then
 * fades out, while a cancel fades out at once. The screen ends only after the subclass reports its
 * sounds finished.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;

namespace MayonakaMayoiga
{
    /// <summary>
    /// Derived screens implement the five hooks below and must set slotTexture before calling
    /// base.LoadContent, since _Draw draws it every frame.
    /// </summary>
    public abstract class SaveAndLoad : GameProgress
    {
        //メニューウエイト表示時間
        static int msecMenuWeightDur = 200;

        /// <summary>
        /// ファイル枠数
        /// </summary>
        private int fileNumber;
        /// <summary>
        /// ファイル名
        /// </summary>
        protected string[] fileDesStr;
        /// <summary>
        /// ファイル所要時間
        /// </summary>
        protected TimeSpan[] fileDesTime;
        /// <summary>
        /// 選択ファイル番号
        /// </summary>
        protected int selectedFileNumber;
        /// <summary>
        /// 選択実行フラグ
        /// </summary>
        private bool isSelected;
        /// <summary>
        /// 背景テクスチャ
        /// </summary>
        protected Texture2D backgroundTexture;
        /// <summary>
        /// 落下する花びらのリスト
        /// </summary>
        protected List<Flower> flowers;
        /// <summary>
        /// スロットテクスチャ
        /// </summary>
        protected Texture2D slotTexture;
        /// <summary>
        /// 選択中スロットテクスチャ
        /// </summary>
        protected Texture2D selectedSlotTexture;
        /// <summary>
        /// スロットの位置テーブル
        /// </summary>
        protected Vector2[] slotPos;
        /// <summary>
        /// スロット文字色（未選択・選択中）
        /// </summary>
        static protected Color slotStrCol = new Color((byte)100, (byte)100, (byte)100, (byte)255);
        /// <summary>
        /// The selected slot's text is drawn black and all other slots in grey (100, 100, 100).
        /// </summary>
        static protected Color slotStrColSel = new Color((byte)0, (byte)0, (byte)0, (byte)255);
        /// <summary>
        /// ファイル選択演出時間
        /// </summary>
        double msecSelDispDur = 1000;
        /// <summary>
        /// ファイル選択演出開始時刻
        /// </summary>
        private double? msecSelDispBeginTime;
        /// <summary>
        /// メニューウエイト開始時刻
        /// </summary>
        protected double? msecMenuWeightBegin;
        /// <summary>
        /// テキスト表示時に使用するフォント
        /// </summary>
        protected SpriteFont font;

        /// <summary>
        /// 選択有効かどうかを判断する関数。続行可能ならtrue, 不可能ならfalseを返す。
        /// </summary>
        /// <returns>続行可能か否か</returns>
        abstract protected bool canSelect();
        /// <summary>
        /// 決定時に呼ばれる関数
        /// </summary>
        abstract protected bool confirmSelect();
        /// <summary>
        /// 選択が確定した際のファイルの状況変化
        /// </summary>
        abstract protected void setNewDes();
        /// <summary>
        /// 選択確定（成功）SE発報
        /// </summary>
        abstract protected void soundSel();
        /// <summary>
        /// SE終了
        /// </summary>
        /// <returns></returns>
        abstract protected bool checkSEEnd();

        /// <summary>
        /// セーブ・ロード制御コンストラクタ
        /// </summary>
        /// <param name="game">Gameオブジェクト</param>
        protected SaveAndLoad(Game game) : base(game)
        {
            //インスタンスはLoad、Saveで生成
            gameProgressName = "SaveAndLoad";
        }

        /// <summary>
        /// セーブ・ロード制御コンストラクタ
        /// </summary>
        /// <param name="game">Gameオブジェクト</param>
        /// <param name="_fileDesStr">ファイル名</param>
        /// <param name="_fileDesTime">ファイル所要時間</param>
        /// <param name="_selectedFileNumber">選択ファイル番号</param>
        public SaveAndLoad(Game game, string[] _fileDesStr, TimeSpan[] _fileDesTime, int _selectedFileNumber) : base(game)
        {
            // Derived constructors overwrite this name after this body runs, and that name starts
            // the end message.
            gameProgressName = "SaveAndLoad";

            //ファイル名を振り分ける
            fileDesStr = _fileDesStr;
            //ファイル所要時間を振り分ける
            fileDesTime = _fileDesTime;
            // The slot count comes from the title array's length; fileDesTime is read with the
            // same indices, so both arrays need at least this many entries.
            fileNumber = fileDesStr.Length;
            //選択初期値を決める
            selectedFileNumber = _selectedFileNumber;
            //選択実行フラグ
            isSelected = false;
            //花びらリストクリア
            flowers = new List<Flower>();
            //スロット位置確保
            slotPos = new Vector2[fileNumber];
            //選択演出開始時刻
            msecSelDispBeginTime = null;
        }
        /// <summary>
        /// 初期化
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();
        }
        /// <summary>
        /// コンテンツ読み込み
        /// </summary>
        protected override void LoadContent()
        {
            //背景テクスチャを読み込む
            backgroundTexture = Game.Content.Load<Texture2D>("saveAndLoad/background");
            //花テクスチャを読み込む
            Texture2D blossomTexture = Game.Content.Load<Texture2D>("saveAndLoad/blossom");
            //花の一群を生成する
            flowers.Add(new Flower(-30, 0, 3000, 230000 / 10, 180000 / 10, blossomTexture));
            flowers.Add(new Flower(55, 30, 2000, 260000 / 10, 30000 / 10, blossomTexture));
            flowers.Add(new Flower(100, 0, 500, 240000 / 10, 20000 / 10, blossomTexture));
            flowers.Add(new Flower(135, 90, 1000, 270000 / 10, 100000 / 10, blossomTexture));
            flowers.Add(new Flower(505, 60, 2000, 280000 / 10, 10000 / 10, blossomTexture));
            flowers.Add(new Flower(530, 45, 500, 230000 / 10, 0 / 10, blossomTexture));
            flowers.Add(new Flower(590, 60, 1500, 240000 / 10, 80000 / 10, blossomTexture));
            flowers.Add(new Flower(753, 0, 500, 210000 / 10, 12000 / 10, blossomTexture));

            //スロットテクスチャを読み込む
            selectedSlotTexture = Game.Content.Load<Texture2D>("saveAndLoad/slot_sel");
            //スロットの位置を確定
            slotPos[0] = new Vector2(90, 77);
            // Only three positions are written, about 170 pixels apart vertically, and the hit
            // rectangles in _Update use the same three. The menu therefore lays out exactly three
            // slots.
            slotPos[1] = new Vector2(90, 247);
            slotPos[2] = new Vector2(90, 418);
           //フォント
            font = Game.Content.Load<SpriteFont>("saveAndLoad/saveAndLoadFont");

            //基底クラスのコンテンツ読込
            base.LoadContent();
        }
        /// <summary>
        /// コンテンツ破棄
        /// </summary>
        protected override void UnloadContent()
        {
            //基底クラスの処理を呼ぶ
            base.UnloadContent();
        }
        /// <summary>
        /// 画面更新
        /// </summary>
        protected override void _Update()
        {
            //花びらの位置を更新する
            flowers.ForEach(E => { E.Update(msecProgressTime); });

            //フェードイン表示が終わったとき（オープニングクレジットと被らなくなってからの本処理）
            if (msecProgressTime >= msecFadeinDur && msecSelDispBeginTime == null)
            {
                //メニューウエイト時間を過ぎている
                if (msecMenuWeightBegin == null || msecProgressTime - msecMenuWeightBegin >= msecMenuWeightDur)
                {
                    // Records whether a key actually moved the highlight this frame, so the 200 ms
                    // wait restarts only after a real move.
                    bool isKeyPressed = false;

                    if (iState.doDown)
                    {
                        soundSE.PlayCue("move");
                        isKeyPressed = true;
                        //保存枠選択を下降
                        selectedFileNumber++;
                        if (selectedFileNumber >= fileNumber)
                        {
                            // Moving down past the last slot wraps to the first; with three slots,
                            // slot 2 goes to 0.
                            selectedFileNumber = 0;
                        }
                    }
                    // Up is checked after down, so pressing both in one frame moves down then back
                    // up. The slot stays the same, but the move sound plays twice.
                    if (iState.doUp)
                    {
                        soundSE.PlayCue("move");
                        isKeyPressed = true;
                        //保存枠選択を上昇
                        selectedFileNumber--;
                        if (selectedFileNumber < 0)
                        {
                            // Moving up from slot 0 wraps to fileNumber - 1, which is 2 with three
                            // slots.
                            selectedFileNumber = fileNumber - 1;
                        }
                    }
                    //ウエイト今回リセット
                    if (isKeyPressed)
                    {
                        // Further key moves are ignored until 200 ms have passed; mouse hover
                        // below is not limited by this wait.
                        msecMenuWeightBegin = msecProgressTime;
                    }
                }
                //ファイルの矩形を確保
                List<Rectangle> fileRects = new List<Rectangle>();
                // Each hit area is 625 by 158 pixels from its slot position; slot 1, for example,
                // covers x 90 to 714 and y 247 to 404.
                fileRects.Add(new Rectangle((int)slotPos[0].X, (int)slotPos[0].Y, 625, 158));
                fileRects.Add(new Rectangle((int)slotPos[1].X, (int)slotPos[1].Y, 625, 158));
                fileRects.Add(new Rectangle((int)slotPos[2].X, (int)slotPos[2].Y, 625, 158));

                //マウス操作を聞く
                if (iState.isMouseOn)
                {
                    // A 1x1 rectangle at the pointer tests whether the pointer lies inside the
                    // slot. Hovering changes the selection, and plays the move sound, only when it
                    // differs from the current slot.
                    if (fileRects[0].Contains(new Rectangle((int)iState.mousePos.X, (int)iState.mousePos.Y, 1, 1)))
                    {
                        if (selectedFileNumber != 0)
                        {
                            soundSE.PlayCue("move");
                            selectedFileNumber = 0;
                        }
                    }
                    else if (fileRects[1].Contains(new Rectangle((int)iState.mousePos.X, (int)iState.mousePos.Y, 1, 1)))
                    {
                        if (selectedFileNumber != 1)
                        {
                            soundSE.PlayCue("move");
                            selectedFileNumber = 1;
                        }
                    }
                    else if (fileRects[2].Contains(new Rectangle((int)iState.mousePos.X, (int)iState.mousePos.Y, 1, 1)))
                    {
                        if (selectedFileNumber != 2)
                        {
                            soundSE.PlayCue("move");
                            selectedFileNumber = 2;
                        }
                    }
                }

                //決定キー操作を聞く
                if (iState.doEnter && canEnter || iState.doMouseL && canMouseL && (fileRects[0].Contains(new Rectangle((int)iState.mousePos.X, (int)iState.mousePos.Y, 1, 1)) || fileRects[1].Contains(new Rectangle((int)iState.mousePos.X, (int)iState.mousePos.Y, 1, 1)) || fileRects[2].Contains(new Rectangle((int)iState.mousePos.X, (int)iState.mousePos.Y, 1, 1))))
                {
                    // Enter confirms whichever slot is highlighted, but a left click counts only
                    // while the pointer is over one of the three slots. An accepted slot plays the
                    // subclass sound before confirmSelect decides whether the selection display
                    // starts; setNewDes runs only after that.
                    if (canSelect())
                    {
                        //選択SEを鳴らす
                        soundSel();
                        //続行処理が成功したら
                        if (confirmSelect())
                        {
                            //選択確定フラグ
                            isSelected = true;
                            //選択演出開始時刻
                            msecSelDispBeginTime = msecProgressTime;
                            //選択確定時のファイル状況を更新する
                            setNewDes();
                        }
                    }
                    else
                    {
                        // The selection stays open, so the player can pick another slot right
                        // away.
                        soundSE.PlayCue("boo");
                    }
                }
                //キャンセルキー操作を聞く
                if (iState.doCancel && canCancel || iState.doMouseR && canMouseR)
                {
                    //キャンセルセット
                    isSelected = false;
                    //フェードアウト開始をセット（フェードアウトによりゲーム進行制御の変更と画面遷移を行う）
                    msecFadeoutBeginTime = msecProgressTime;
                    //選択演出開始時刻もセットして以降の入力を受け付けない
                    msecSelDispBeginTime = msecProgressTime;
                }
            }
            //選択演出開始時刻がセットされていて、フェードアウトはまだ
            if (msecSelDispBeginTime != null && msecFadeoutBeginTime == null)
            {
                //もし演出終了時刻を過ぎていたら
                if (msecProgressTime - msecSelDispBeginTime >= msecSelDispDur)
                {
                    //フェードアウト開始
                    msecFadeoutBeginTime = msecProgressTime;
                }
            }
            //フェードアウトが開始されている
            if (msecFadeoutBeginTime != null)
            {
                // A confirm starts the fade 1000 ms after the choice, while a cancel starts it
                // immediately. A cancel also sets the display time, so no input is read
                // afterwards. Even after the fade time has passed, End waits here until the
                // subclass reports its sounds finished.
                if (checkSEEnd())
                {
                    //フェードアウト演出時間を過ぎていたら
                    if (msecProgressTime - msecFadeoutBeginTime >= msecFadeoutDur)
                    {
                        // isSelected stays false after a cancel, so the end message tells the two
                        // outcomes apart.
                        if (isSelected)
                        {
                            // For example, the load screen confirming slot 1 ends with the message
                            // Load Ended Selected 1.
                            End(gameProgressName + " Ended Selected " + selectedFileNumber);
                        }
                        else
                        {
                            End(gameProgressName + " Ended Canseld");
                        }
                    }
                }
            }

        }
        /// <summary>
        /// ドロー
        /// </summary>
        protected override void _Draw()
        {
            //背景
            spriteBatch.Draw(backgroundTexture, new Vector2(0, 0), Color.White);
            //花
            flowers.ForEach(E => { E.Draw(spriteBatch); });

            //スロット
            spriteBatch.Draw(slotTexture, new Vector2(0, 0), Color.White);
            //選択中スロット反転表示
            spriteBatch.Draw(selectedSlotTexture, slotPos[selectedFileNumber], Color.White);

            //スロット文字
            Vector2 strPos = new Vector2(0, 0);
            // By this point the background, petals, full-screen slot frame and highlighted-slot
            // overlay have been drawn; the loop then adds each slot's title and play time on top.
            for (int i = 0; i < fileNumber; i++)
            {
                Color col;
                if (i == selectedFileNumber)//選択
                {
                    col = slotStrColSel;
                }
                else//未選択
                {
                    col = slotStrCol;
                }

                // The title starts 150 px right of and 35 px below the slot's corner, and the play
                // time goes 40 px below the title.
                strPos = slotPos[i] + new Vector2(150, 35);
                spriteBatch.DrawString(font, fileDesStr[i], strPos, col);

                strPos += new Vector2(0, 40);

                //データなしではないのなら、所要時間を表示する
                if (fileDesStr[i].Equals(GameState.SaveTitleStrNodata) == false)
                {
                    // Reached only for slots whose title is not the no-data marker; empty slots
                    // show their title alone.
                    string strFileDesTime = "";
                    // Days * 24 + Hours gives total hours, so 1 day 3 h 5 m 9 s is shown as
                    // 27:05:09. At 100 hours or more the hours field has at least three digits, so
                    // 4 days 5 h 0 m 7 s shows as 101:00:07.
                    if (fileDesTime[i].Days * 24 + fileDesTime[i].Hours < 100)
                    {
                        strFileDesTime = string.Format("{0:00}:{1:00}:{2:00}", fileDesTime[i].Days * 24 + fileDesTime[i].Hours, fileDesTime[i].Minutes, fileDesTime[i].Seconds);
                    }
                    else
                    {
                        strFileDesTime = string.Format("{0:000}:{1:00}:{2:00}", fileDesTime[i].Days * 24 + fileDesTime[i].Hours, fileDesTime[i].Minutes, fileDesTime[i].Seconds);
                    }
                    // Drawn in the same colour as the title, so the whole selected slot reads
                    // black and the other slots read grey.
                    spriteBatch.DrawString(font, strFileDesTime, strPos, col);
                }
            }

        }
    }
}
