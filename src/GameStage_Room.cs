/*
 * Runs one room stage as a per-frame state machine with walk, event-chain and item-menu modes,
 * layered on the stage-level fade-in and fade-out timing of GameProgress. _Update reads the input
 * state, moves the figure by keyboard or toward a clicked 3D point, starts event chains when a
 * subclass check fills currentEvents, and switches modes either at once or through a fade-out
 * recorded in nextMode and modeChangeFadeoutBeginTime, followed by a fade-in. _Draw renders the
 * same mode, then the title and fade overlays. Subclasses supply objects, figure, menu and checks;
 * save and load pass a flat string list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;

namespace MayonakaMayoiga
{
    /// <summary>
    /// Subclasses supply the room content through the abstract hooks. Callers index
    /// currentEvents[0] or currentEvents[currentEventIndex] right after a check hook returns true,
    /// so a hook that returns true has to leave at least one event in currentEvents.
    /// </summary>
    public abstract class GameStage_Room : GameProgress
    {
        /// <summary>
        /// RM_NOMODE is the value nextMode holds while no mode change is pending; currentMode is
        /// set to RM_WALK by the constructor and moves between the other three values during
        /// _Update.
        /// </summary>
        protected enum roomMode { RM_NOMODE = 0, RM_WALK=1, RM_EVENT=2, RM_MENU=3};
        /// <summary>
        /// Selects which branch of _Update and _Draw runs each frame; it changes either directly
        /// for an instant switch or from nextMode at the end of a mode-change fade-out.
        /// </summary>
        protected roomMode currentMode;
        /// <summary>
        /// Target mode held during a mode-change fade-out; _Update copies it into currentMode once
        /// modeChangeFadeoutDur has passed and then resets it to RM_NOMODE.
        /// </summary>
        protected roomMode nextMode;

        /// <summary>
        /// Order matters: drawRoomObjectsAndFigure draws these in list order, and getMouseHeight
        /// keeps the height of the last visible object that reports one, so later entries win.
        /// </summary>
        protected List<RoomObject> currentRoomObjects;
        protected Figure3D currentFigure3D;
        /// <summary>
        /// Queue of events played by index; the subclass check hooks fill it, and it is cleared
        /// when the final event of a chain is finalized on the way back to walking.
        /// </summary>
        protected List<Event> currentEvents;
        protected RoomMenu currentMenu;

        /// <summary>
        /// Index of the running event in currentEvents; it advances by one per finished event and
        /// is set back to 0 when a chain starts from walk or menu or when the queue is cleared.
        /// </summary>
        protected int currentEventIndex = 0;
        /// <summary>
        /// Exit flags read by _End in the order isEnter, isOut, isSave, isConfig; each is set
        /// together with msecFadeoutBeginTime, so the stage fade-out ends with the matching End
        /// message.
        /// </summary>
        protected bool isEnter = false;
        protected bool isOut = false;
        protected bool isSave = false;
        protected bool isConfig = false;

        // Title
        protected static double msecTitleCharBeginTime = 300;
        /// <summary>
        /// Title timings in milliseconds measured from msecTitleBeginTime. Characters start fading
        /// in from 300, staggered over 4000, so the character phase lasts until 4300; they then
        /// fade out together over 1200, finishing at 5500.
        /// </summary>
        protected static double msecTitleCharDur = 4000;
        protected static double msecTitleCharFadeinDur = 1000;
        protected static double msecTitleCharFadeoutDur = 1200;

        /// <summary>
        /// The title string stays invisible until 4500 ms and reaches full opacity 3200 ms later,
        /// at 7700 ms.
        /// </summary>
        protected static double msecTitleStringBeginTime = 4500;
        protected static double msecTitleStringFadeinDur = 3200;

        /// <summary>
        /// From 10000 ms the background and string fade out over 2000 ms; at 12000 ms isDrawTitle
        /// is cleared and the title is no longer updated or drawn.
        /// </summary>
        protected static double msecTitleDur = 10000;
        protected static double msecTitleFadeoutDur = 2000;
        /// <summary>
        /// Cleared when the title fade-out completes, or by load, so a restored stage shows no
        /// title.
        /// </summary>
        protected bool isDrawTitle = true;

        /// <summary>
        /// Length in milliseconds of the overlay fade-out before a delayed mode change and of the
        /// fade-in after it; while either runs, the per-mode input handling in _Update is
        /// suspended.
        /// </summary>
        protected static double modeChangeFadeoutDur = 1000;
        protected static double modeChangeFadeinDur = 1000;

        protected Texture2D titleBackgroundTexture;
        protected List<Texture2D> titleCharTextures = new List<Texture2D>();
        protected Texture2D titleStringTexture;

        /// <summary>
        /// The background starts fully opaque and the title string fully transparent; updateTitle
        /// only rewrites their alpha channels.
        /// </summary>
        protected Color titleBackgroundColor = new Color(255, 255, 255, 255);
        /// <summary>
        /// Indexed in parallel with titleCharPoss in updateTitle and with titleCharTextures in
        /// drawTitle, so these lists need matching lengths. The base _loadTitle loads only the
        /// background texture and leaves them empty.
        /// </summary>
        protected List<Color> titleCharColors = new List<Color>();
        protected Color titleStringColor = new Color(255, 255, 255, 0);

        protected Vector2 titleStringPos;
        protected List<Vector2> titleCharPoss = new List<Vector2>();

        /// <summary>
        /// Null until the first updateTitle call, which records the start time and plays the title
        /// cue; every title timing is an offset from this value.
        /// </summary>
        protected double? msecTitleBeginTime = null;
        /// <summary>
        /// A non-null value means a delayed mode change is in progress; _Draw ramps the overlay up
        /// from it, and _Update applies nextMode after modeChangeFadeoutDur and sets it back to
        /// null.
        /// </summary>
        protected double? modeChangeFadeoutBeginTime;
        /// <summary>
        /// Set when a delayed mode change has just been applied; it stays non-null afterwards, and
        /// only the elapsed time against modeChangeFadeinDur decides whether the fade-in is still
        /// running.
        /// </summary>
        protected double? modeChangeFadeinBeginTime;

        /// <summary>
        /// Sets the stage to walking with no pending change, creates the empty room-object and
        /// event lists, then loads content, which switches the starting mode to RM_EVENT if the
        /// subclass provides an initial event.
        /// </summary>
        public GameStage_Room(Game game)
            : base(game)
		{
            // 進行描画
            gameProgressName = "GameStage_Room";

            // 各リストを初期化
            currentMode = roomMode.RM_WALK;
            nextMode = roomMode.RM_NOMODE;
            currentRoomObjects = new List<RoomObject>();

            // currentFigure3Dは個別に読み込み

            currentEvents = new List<Event>();

            modeChangeFadeinBeginTime = null;
            modeChangeFadeoutBeginTime = null;

            isEnter = false;

            // This runs inside the base constructor, so the subclass hooks execute before the
            // derived constructor body; they can use derived field initializers but not anything
            // that body assigns.
            LoadContentInConstructor();
		}

        protected void LoadContentInConstructor()
        { 
            // 各オブジェクトを作成
            _loadRoomObjects();
            // _loadFigure3D has to assign currentFigure3D, since Initialize is called on it right
            // after.
            _loadFigure3D();
            currentFigure3D.Initialize();
            _loadMenu();
            _loadTitle();

            // 初期Eventを設定
            // 初期Eventがなかった場合は_walk
            if (_setInitEvent())
            {
                // An initial event skips the fade: the mode is switched directly and the first
                // event begins at the current progress time, which also keeps Initialize from
                // beginning the figure.
                currentMode = roomMode.RM_EVENT;
                currentEventIndex = 0;
                currentEvents[currentEventIndex].begin(msecProgressTime);
            }
        }

        /// <summary>
        /// Initializes the figure again and begins it only when the stage is still walking; when an
        /// initial event took over, the figure is not begun here.
        /// </summary>
        public override void Initialize()
        {
            currentFigure3D.Initialize();
            if (currentMode == roomMode.RM_WALK)
            {
                currentFigure3D.begin(msecProgressTime);
            }
            base.Initialize();
        }

        protected override void LoadContent()
        {
            base.LoadContent();
        }

        /// <summary>
        /// The base version loads only the background texture; an override can call it and add the
        /// character and string textures that drawTitle also draws.
        /// </summary>
        protected virtual void _loadTitle()
        {
            titleBackgroundTexture = Game.Content.Load<Texture2D>("room/title/background");
        }

        /// <summary>
        /// Whatever this adds to currentRoomObjects is drawn and height-tested in list order.
        /// </summary>
        protected abstract void _loadRoomObjects();

        /// <summary>
        /// Has to set currentFigure3D; LoadContentInConstructor calls Initialize on it immediately
        /// afterwards.
        /// </summary>
        protected abstract void _loadFigure3D();

        /// <summary>
        /// Has to set currentMenu, which menu mode, the item methods, save and load all call into.
        /// </summary>
        protected abstract void _loadMenu();

        /// <summary>
        /// Returning true makes the constructor start currentEvents[0] at once in event mode, so
        /// the hook fills currentEvents first.
        /// </summary>
        protected abstract bool _setInitEvent();

        /// <summary>
        /// Called when Enter is pressed or after a double-click left the mouse unchecked and idle;
        /// a true result leaves events in currentEvents, and the first one decides whether the
        /// chain starts with a fade.
        /// </summary>
        protected abstract bool _checkEventInWalk();

        // タイマー等によるEvent
        protected abstract bool _checkEventInTime();

        /// <summary>
        /// Called from menu mode when a selected item is not the save entry; true starts the event
        /// chain, false unlocks the menu and plays the rejection cue.
        /// </summary>
        protected abstract bool _checkEventInItem();

		/// <summary>
		/// Does nothing until the stage fade-in time has passed. After that, while the stage is not
		/// fading out, it advances the title and either completes a pending mode change or, once no
		/// change is pending and the fade-in is over, runs the current mode's logic. After
		/// msecFadeoutBeginTime is set, later frames only wait for msecFadeoutDur, stop the figure
		/// and call _End, so the exit flag set with it picks the destination.
		/// </summary>
		protected override void _Update()
		{
            // Paired with the endMark call using the same index and name at the end of this
            // method; both run on every frame, including frames that do nothing else.
            timeRular.beginMark(0, "Update_Room", Color.Blue);

            // フェードインが始まったらUpdate開始
            if (msecProgressTime < msecFadeinDur)
			{
			}
            else
            {
                if (msecFadeoutBeginTime == null)
                {
                    // The title keeps animating during mode changes and in every mode, because
                    // this call sits outside the mode-change and per-mode logic.
                    updateTitle();

                    // 強制モード変更
                    if (modeChangeFadeoutBeginTime != null && msecProgressTime - modeChangeFadeoutBeginTime > modeChangeFadeoutDur)
                    {
                        // Event
                        if (nextMode == roomMode.RM_EVENT)
                        {
                            // Event Event
                            if (currentMode == roomMode.RM_EVENT)
                            {
                                // Event-to-event fade: reached from event mode only when the
                                // finished event faded out and another one follows, so the
                                // incremented index stays inside the queue.
                                currentEvents[currentEventIndex].finalize();
                                currentEventIndex++;
                                currentEvents[currentEventIndex].begin(msecProgressTime);

                                // 前のEventが視点主デフォEvent
                                // 次のEventが視点主を持つEvent
                                if (!currentEvents[currentEventIndex].HasFigure && currentEvents[currentEventIndex - 1].HasFigure)
                                {
                                    // When the new event has no figure of its own but the previous
                                    // one did, the default figure is begun again at the current
                                    // time.
                                    currentFigure3D.begin(msecProgressTime);
                                }
                            }
                            // Event Walk : Itemから
                            else
                            {
                                // Coming from walk or menu, the chain starts at its first event,
                                // whatever index was left before.
                                currentEventIndex = 0;
                                currentEvents[currentEventIndex].begin(msecProgressTime);
                            }
                        }
                        // Walk Event: 強制終了した時
                        if (currentMode == roomMode.RM_EVENT && nextMode != roomMode.RM_EVENT)
                        {
                            // Reached when the last event of a chain faded out with nextMode set
                            // to RM_WALK; the event is finalized here because the immediate ending
                            // path in event mode was skipped for it.
                            currentEvents[currentEventIndex].finalize();
                            // 視点主を描画していたら(デフォルトEventは描画しないようにしてるので大丈夫)
                            if (currentEvents[currentEventIndex].HasFigure)
                            {
                                // デフォルトに
                                currentFigure3D.setDefault();
                                // Only an event with HasFigure triggers the reset to default and
                                // the restart of the walking figure.
                                currentFigure3D.begin(msecProgressTime);
                            }

                            // Emptying the queue and resetting the index leaves the next check
                            // hook an empty list to fill.
                            currentEventIndex = 0;
                            currentEvents.Clear();
                        }
                        // Example: a change requested at 5000 ms is applied on the first frame
                        // after 6000 ms; the fade-in then runs until 7000 ms, and per-mode logic
                        // resumes only after that.
                        currentMode = nextMode;

                        nextMode = roomMode.RM_NOMODE;
                        // Fadeoutはもう必要ないので
                        modeChangeFadeoutBeginTime = null;
                        // FadeIn開始
                        modeChangeFadeinBeginTime = msecProgressTime;

                    }
                    else if (modeChangeFadeoutBeginTime == null && (modeChangeFadeinBeginTime == null || msecProgressTime - modeChangeFadeinBeginTime > modeChangeFadeinDur))
                    {
                        // Per-mode logic runs only when no fade-out is pending and any fade-in has
                        // fully elapsed, so input is ignored during both halves of a mode change.
                        switch (currentMode)
                        {
                            // Walk input is handled in priority order: X or right-click opens the
                            // menu; otherwise the config key, the Enter condition and timed events
                            // are tried in turn, and movement is processed afterwards unless an
                            // event was started and the switch was left with break.
                            case roomMode.RM_WALK:
                                // ※ 基本的にWalkではItemかEventは行われない
                                if (iState.doX && canX || iState.doMouseR && canMouseR)
                                {
                                    // 歩行を止める
                                    setPositionCorrect();
                                    // Any latched movement was just finished by
                                    // setPositionCorrect; marking the mouse checked and idle keeps
                                    // a pending click from resuming a walk or triggering an event
                                    // check when walking returns.
                                    isMouseChecked = true;
                                    isMouseMoving = false;
                                    currentFigure3D.stop();
                                    
                                    // The menu opens instantly, without a mode-change fade, and
                                    // this frame skips the background update.
                                    currentMode = roomMode.RM_MENU;
                                    currentMenu.begin(msecProgressTime);
                                }
                                else
                                {
                                    // コンフィグ画面に
                                    if (iState.doY && canY)
                                    {
                                        // 歩行を止める
                                        setPositionCorrect();
                                        isMouseChecked = true;
                                        isMouseMoving = false;
                                        currentFigure3D.stop();
                                        // Starting the stage fade-out with isConfig set makes _End
                                        // report the config destination; the rest of this frame's
                                        // walk handling still runs.
                                        msecFadeoutBeginTime = msecProgressTime;

                                        isConfig = true;

                                        // SEを鳴らす
                                        soundSE.PlayCue("sel");
                                    }
                                    // Enter(Event発動)
                                    else if (iState.doEnter && canEnter || (!isMouseChecked && !isMouseMoving))
                                    {
                                        // 歩こうとしていた時止める
                                        setPositionCorrect();
                                        // The Enter branch also fires when isMouseChecked is false
                                        // and no mouse walk runs, which happens after a
                                        // double-click, so double-clicking acts like pressing
                                        // Enter; setting isMouseChecked here makes that fire only
                                        // once.
                                        isMouseChecked = true;
                                        if (_checkEventInWalk())
                                        {
                                            // 歩行を止める
                                            currentFigure3D.stop();
                                            // Event開始
                                            // 最初のEventがフェードインする場合
                                            if (currentEvents[0].IsFadein)
                                            {
                                                // If the first event fades in, the mode change is
                                                // deferred so the event begins only after the
                                                // overlay fade-out completes; otherwise the event
                                                // starts in this frame.
                                                modeChangeFadeoutBeginTime = msecProgressTime;
                                                nextMode = roomMode.RM_EVENT;
                                            }
                                            else
                                            {
                                                currentMode = roomMode.RM_EVENT;
                                                currentEvents[currentEventIndex].begin(msecProgressTime);
                                            }
                                            // Leaving the switch here skips the mouse, movement,
                                            // double-click, room-exit and background steps for
                                            // this frame.
                                            break;
                                        }
                                    }
                                    // Time等によって勝手に発動するEvent
                                    else if (_checkEventInTime())
                                    {
                                        // 歩こうとしていたとき止める
                                        setPositionCorrect();
                                        // Timed events stop the figure as Enter-triggered ones do,
                                        // and also clear isMouseMoving so an unfinished mouse walk
                                        // does not resume after the chain.
                                        isMouseChecked = true;
                                        isMouseMoving = false;
                                        currentFigure3D.stop();
                                        // Event開始
                                        // 最初のEventがフェードインする場合
                                        if (currentEvents[0].IsFadein)
                                        {
                                            modeChangeFadeoutBeginTime = msecProgressTime;
                                            nextMode = roomMode.RM_EVENT;
                                        }
                                        else
                                        {
                                            currentMode = roomMode.RM_EVENT;
                                            currentEvents[currentEventIndex].begin(msecProgressTime);
                                        }
                                        // As with Enter-triggered events, break ends this frame's
                                        // walk handling.
                                        break;
                                    }
                                    // 左クリック
                                    //　初期以外移動
                                    if (iState.doMouseL && canMouseL && (!iState.doMouseLDC || !canMouseLDC) && !isBound_keyboard && !isBound_mouse)
                                    {
                                        // 押した3D座標記憶
                                        mouseL3DPos = currentFigure3D.get3DPosition(iState.mousePos - getPosDiff(currentFigure3D.ScreenPosition), getMouseHeight(iState.mousePos - getPosDiff(currentFigure3D.ScreenPosition)));

                                        // The click target was projected into 3D from the mouse
                                        // position with the scroll offset undone and the height
                                        // under the cursor. Only horizontal distance counts:
                                        // farther than 10 units starts a mouse walk; for example X
                                        // offset 6 and Z offset 8 give exactly 10, so no walk.
                                        Vector3 diffV = (mouseL3DPos - currentFigure3D.Position3D.toVector3());
                                        diffV.Y = 0;
                                        if (diffV.Length() > 10)
                                            isMouseMoving = true;
                                        else
                                            isMouseMoving = false;

                                        // A single click marks the mouse as checked, so it never
                                        // satisfies the double-click condition of the Enter
                                        // branch.
                                        isMouseChecked = true;
                                    }
                                    // 歩行
                                    if((iState.doMove || isBound_keyboard)&& !isBound_mouse)
                                    {
                                        // 歩く
                                        if (currentFigure3D != null)
                                        {
                                            // 歩行阻害になったキー押しっぱなし
                                            if (isBound_keyboard)
                                            {
                                                // While a keyboard direction is latched, the stored
                                                // direction is replayed each frame regardless of the
                                                // keys, until the figure reports CanStop. With
                                                // IsAutoDush set, the third argument is the inverse
                                                // of doA, and this inversion repeats in every move,
                                                // canMove, notMove and countInter call in this
                                                // class.
                                                if(!CurrentGameState.IsAutoDush)
                                                    currentFigure3D.move(boundDX_keyboard, boundDY_keyboard, iState.doA);
                                                else
                                                    currentFigure3D.move(boundDX_keyboard, boundDY_keyboard, !iState.doA);
                                                // 移動が終了したらフラグを戻してうごけるように
                                                if (currentFigure3D.CanStop)
                                                    isBound_keyboard = false;
                                            }
                                            // 普通に歩けるなら
                                            else
                                            {
                                                // 歩行阻害
                                                bool isMovable = false;
                                                // When the requested step is blocked,
                                                // findPos_keyboard looks further along the same
                                                // direction; a hit latches that direction in
                                                // isBound_keyboard so later frames keep moving that
                                                // way, and a miss calls notMove with the input and
                                                // leaves the latch off.
                                                if (!CurrentGameState.IsAutoDush)
                                                    isMovable = currentFigure3D.canMove(iState.directionX, iState.directionY, iState.doA);
                                                else
                                                    isMovable = currentFigure3D.canMove(iState.directionX, iState.directionY, !iState.doA);

                                                if (!isMovable) 
                                                {
                                                    if (findPos_keyboard())
                                                    {
                                                        isBound_keyboard = true;
                                                        boundDX_keyboard = iState.directionX;
                                                        boundDY_keyboard = iState.directionY;

                                                        if (!CurrentGameState.IsAutoDush)
                                                            currentFigure3D.move(iState.directionX, iState.directionY, iState.doA);
                                                        else
                                                            currentFigure3D.move(iState.directionX, iState.directionY, !iState.doA);

                                                    }
                                                    else
                                                    {
                                                        if (!CurrentGameState.IsAutoDush)
                                                            currentFigure3D.notMove(iState.directionX, iState.directionY, iState.doA);
                                                        else
                                                            currentFigure3D.notMove(iState.directionX, iState.directionY, !iState.doA);

                                                        isBound_keyboard = false;
                                                    }
                                                }
                                                // 普通に行けたら
                                                else
                                                {
                                                    if (!CurrentGameState.IsAutoDush)
                                                        currentFigure3D.move(iState.directionX, iState.directionY, iState.doA);
                                                    else
                                                        currentFigure3D.move(iState.directionX, iState.directionY, !iState.doA);
                                                    isBound_keyboard = false;
                                                }
                                            }
                                        }
                                        // Keyboard walking takes over from the mouse: any mouse
                                        // walk in progress is cancelled and a pending double-click
                                        // check is dropped.
                                        isMouseChecked = true;
                                        isMouseMoving = false;
                                    }
                                    // マウスでの移動
                                    else if (isMouseMoving)
                                    {
                                        // Mouse walking heads for mouseL3DPos on the X-Z plane;
                                        // move receives X and the negated Z, matching the axis
                                        // convention of findPos_mouse.
                                        Vector3 diffV = (mouseL3DPos - currentFigure3D.Position3D.toVector3());
                                        diffV.Y = 0;
                                        if (isBound_mouse)
                                        {
                                            // While latched, the figure keeps stepping toward the
                                            // clicked point until CanStop reports true, without
                                            // rechecking canMove.
                                            diffV.Normalize();
                                            diffV *= 1.0f;

                                            if (!CurrentGameState.IsAutoDush)
                                                currentFigure3D.move(diffV.X, -diffV.Z, iState.doA);
                                            else
                                                currentFigure3D.move(diffV.X, -diffV.Z, !iState.doA);

                                            if (currentFigure3D.CanStop)
                                                isBound_mouse = false;
                                        }else{
                                            // 停止位置補正
                                            if (diffV.Length() > 1)
                                            {
                                                // Farther than 1 unit from the target, the figure
                                                // takes a unit-direction step with the same
                                                // blocked-step search as keyboard walking, using
                                                // findPos_mouse; within 1 unit the mouse walk ends.
                                                diffV.Normalize();
                                                diffV *= 1.0f;

                                                // プレイヤーは止めてる間にさらに動いている可能性もあるので
                                                // 新しくベクトルを作っておく
                                                Vector3 oldpos = currentFigure3D.Position3D.toVector3();
                                                // 歩く
                                                if (currentFigure3D != null)
                                                {
                                                    // 歩行阻害
                                                    bool isMovable = false;
                                                    // This mirrors the keyboard branch, but a successful
                                                    // search latches isBound_mouse and stores no
                                                    // direction, since the direction is recomputed from
                                                    // mouseL3DPos on each step.
                                                    if (!CurrentGameState.IsAutoDush)
                                                        isMovable = currentFigure3D.canMove(diffV.X, -diffV.Z, iState.doA);
                                                    else
                                                        isMovable = currentFigure3D.canMove(diffV.X, -diffV.Z, !iState.doA);

                                                    if (!isMovable)
                                                    {
                                                        if (findPos_mouse(diffV.X, -diffV.Z))
                                                        {
                                                            isBound_mouse = true;

                                                            if (!CurrentGameState.IsAutoDush)
                                                                currentFigure3D.move(diffV.X, -diffV.Z, iState.doA);
                                                            else
                                                                currentFigure3D.move(diffV.X, -diffV.Z, !iState.doA);
                                                        }
                                                        else
                                                        {
                                                            if (!CurrentGameState.IsAutoDush)
                                                                currentFigure3D.notMove(diffV.X, -diffV.Z, iState.doA);
                                                            else
                                                                currentFigure3D.notMove(diffV.X, -diffV.Z, !iState.doA);

                                                            isBound_mouse = false;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        if (!CurrentGameState.IsAutoDush)
                                                            currentFigure3D.move(diffV.X, -diffV.Z, iState.doA);
                                                        else
                                                            currentFigure3D.move(diffV.X, -diffV.Z, !iState.doA);
                                                        isBound_mouse = false;
                                                    }
                                                }
                                                // oldposからcurrentpositionの間にmouseLが来たらストップ
                                                float minX = 0;
                                                // The walk stops once the target's X lies between
                                                // the old and new X, or its Z between the old and
                                                // new Z, or the figure did not move. Example: moving
                                                // from X 100 to X 103 with the target at X 102 stops
                                                // the walk even if Z is still far off.
                                                float maxX = 0;
                                                float minZ = 0;
                                                float maxZ = 0;
                                                // XZだけ考えるY座標は絶対違う値に
                                                if (currentFigure3D.Position3D.toVector3().X < oldpos.X)
                                                {
                                                    minX = currentFigure3D.Position3D.toVector3().X;
                                                    maxX = oldpos.X;
                                                }
                                                else
                                                {
                                                    maxX = currentFigure3D.Position3D.toVector3().X;
                                                    minX = oldpos.X;
                                                }
                                                if (currentFigure3D.Position3D.toVector3().Z < oldpos.Z)
                                                {
                                                    minZ = currentFigure3D.Position3D.toVector3().Z;
                                                    maxZ = oldpos.Z;
                                                }
                                                else
                                                {
                                                    maxZ = currentFigure3D.Position3D.toVector3().Z;
                                                    minZ = oldpos.Z;
                                                }
                                                if ((minX <= mouseL3DPos.X && mouseL3DPos.X <= maxX)
                                                    || (minZ <= mouseL3DPos.Z && mouseL3DPos.Z <= maxZ)
                                                    || currentFigure3D.Position3D.toVector3() == oldpos)
                                                {
                                                    // 移動終了
                                                    isMouseMoving = false;
                                                }
                                            }
                                            else
                                            {
                                                // 移動終了
                                                isMouseMoving = false;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // 歩行終了
                                        if(currentFigure3D != null)
                                            currentFigure3D.stop();
                                    }
                                    // A double-click clears isMouseChecked; on a later frame with
                                    // no mouse walk running, this satisfies the Enter condition
                                    // and runs _checkEventInWalk once.
                                    if (iState.doMouseLDC && canMouseLDC)
                                    {
                                        isMouseChecked = false;
                                    }

                                    // 画面外に行ったら次のRoomStageに移動
                                    if (currentFigure3D.IsOutOfRoom)
                                    {
                                        // フェードアウトが始める時間を記憶
                                        msecFadeoutBeginTime = msecProgressTime;

                                        // isOut together with the stage fade-out makes _End report
                                        // the next-stage destination.
                                        isOut = true;
                                    }

                                    // Figure and room objects advance only on walk frames that
                                    // reach this point; frames that open the menu or start an
                                    // event skip it.
                                    updateWalkBackground();
                                }
                                break;
                            // When the current event has ended, the last one of the chain returns
                            // to walking and any other hands over to the next; each handover goes
                            // through a mode-change fade when the ending event has IsFadeout, and
                            // happens immediately otherwise.
                            case roomMode.RM_EVENT:
                                // Eventが終わった後
                                if (currentEvents[currentEventIndex].IsEnd)
                                {
                                    // 全部終了したか
                                    if (currentEventIndex + 1 == currentEvents.Count())
                                    {
                                        // Fadeして Event終了後Walk
                                        if (currentEvents[currentEventIndex].IsFadeout)
                                        {
                                            // Finalizing, the figure reset and clearing the queue
                                            // for this case happen when the fade-out completes, in
                                            // the mode-change code above.
                                            nextMode = roomMode.RM_WALK;
                                            modeChangeFadeoutBeginTime = msecProgressTime;
                                        }
                                        else
                                        {
                                            // Without a fade, the final event is finalized and the
                                            // queue cleared here, restoring the default figure
                                            // only if this event had one.
                                            currentEvents[currentEventIndex].finalize();
                                            // 視点主が描画されていたら
                                            if (currentEvents[currentEventIndex].HasFigure)
                                            {
                                                //　デフォルト視点主
                                                currentFigure3D.setDefault();
                                                currentFigure3D.begin(msecProgressTime);
                                            }

                                            // Walkに戻ろう
                                            currentMode = roomMode.RM_WALK;

                                            currentEventIndex = 0;
                                            currentEvents.Clear();
                                        }
                                    }
                                    // 次のEvent
                                    else
                                    {
                                        if (currentEvents[currentEventIndex].IsFadeout)
                                        {
                                            // Setting nextMode to RM_EVENT while already in event
                                            // mode is what tells the mode-change code to advance
                                            // the index rather than restart the chain.
                                            nextMode = roomMode.RM_EVENT;
                                            modeChangeFadeoutBeginTime = msecProgressTime;
                                        }
                                        else
                                        {
                                            // currentMode is already RM_EVENT here; the next event
                                            // begins at once, and the default figure is begun
                                            // again when control passes from an event with a
                                            // figure to one without.
                                            currentMode = roomMode.RM_EVENT;
                                            currentEventIndex++;
                                            currentEvents[currentEventIndex].begin(msecProgressTime);
                                            // 前のEventが視点主デフォEvent
                                            // 次のEventが視点主を持つEvent
                                            if (!currentEvents[currentEventIndex].HasFigure && currentEvents[currentEventIndex - 1].HasFigure)
                                            {
                                                currentFigure3D.begin(msecProgressTime);
                                            }
                                        }
                                    }
                                }
                                // Event更新
                                else
                                {
                                    // Unfinished events are updated with the current time and
                                    // input; those marked IsBackgroundWalk also keep the figure
                                    // and room objects animating behind them, and _Draw draws the
                                    // room for them too.
                                    currentEvents[currentEventIndex].Update(msecProgressTime, iState);
                                    if (currentEvents[currentEventIndex].IsBackgroundWalk)
                                    {
                                        updateWalkBackground();
                                    }
                                }
                                break;
                            // Cancel or right-click calls unlockSelect and then end, unless the
                            // menu is already ending or ended, so repeated presses during the
                            // close do nothing more.
                            case roomMode.RM_MENU:
                                // Walkに戻る。メニュー消去
                                if ((iState.doCancel && canCancel) || (iState.doMouseR && canMouseR))
                                {
                                    if (!currentMenu.IsEnding && !currentMenu.IsEnd)
                                    {
                                        currentMenu.unlockSelect();
                                        currentMenu.end(msecProgressTime);
                                    }
                                }
                                // メニュー終了
                                if (currentMenu.IsEnd)
                                {
                                    // 選択した場合は、Event
                                    if (currentMenu.IsSelected)
                                    {
                                        // With a selection, the event at currentEventIndex begins
                                        // now, since the non-fading path of the item check ends
                                        // the menu for this; without one, walking resumes.
                                        currentMode = roomMode.RM_EVENT;
                                        currentEvents[currentEventIndex].begin(msecProgressTime);
                                    }
                                    // しなかった場合は、Walk
                                    else
                                    {
                                        currentMode = roomMode.RM_WALK;
                                    }
                                }
                                // メニュー中
                                else
                                {
                                    // Input goes to the menu before the selection is examined, so
                                    // a selection made this frame is handled in the same frame.
                                    currentMenu.setInput(iState, msecProgressTime);

                                    if (currentMenu.IsSelected && !currentMenu.IsEnding)
                                    {
                                        // セーブ画面に
                                        if (currentMenu.SelectedItem.Equals(RoomMenu.ITEM_SAVE))
                                        {
                                            // 次のメニューはSaveMenu
                                            msecFadeoutBeginTime = msecProgressTime;
                                            // Choosing the save entry starts the stage fade-out
                                            // with isSave set; _End then reports the save
                                            // destination.
                                            isSave = true;
                                            // SEを鳴らす
                                            soundSE.PlayCue("sel");

                                        }
                                        else
                                        {
                                            // Eventが発動するとき
                                            if (_checkEventInItem())
                                            {
                                                // 最初のEventがフェードインする場合
                                                if (currentEvents[0].IsFadein)
                                                {
                                                    // With a fading first event, the menu stays in place
                                                    // under the overlay and the mode-change code later
                                                    // starts the chain at index 0 from menu mode.
                                                    modeChangeFadeoutBeginTime = msecProgressTime;
                                                    nextMode = roomMode.RM_EVENT;
                                                }
                                                else
                                                {
                                                    // Menu終了
                                                    currentMenu.end(msecProgressTime);
                                                }
                                                soundSE.PlayCue("sel");
                                                // break skips currentMenu.Update and the background
                                                // update for this frame.
                                                break;
                                            }
                                            // Event発動しないとき
                                            else
                                            {
                                                // No event for this item: the selection is unlocked
                                                // so the player can choose again, and the rejection
                                                // cue plays.
                                                currentMenu.unlockSelect();
                                                // SEを鳴らす
                                                soundSE.PlayCue("boo");
                                            }
                                        }
                                    }
                                    currentMenu.Update(msecProgressTime);
                                    updateWalkBackground();
                                }
                                break;
                        }
                    }
                }
                else
                {
                    // フェードアウト開始 Configに行くときもこれを使う
                    if (msecProgressTime - msecFadeoutBeginTime > msecFadeoutDur)
                    {
                        // 歩行を止める
                        currentFigure3D.stop();

                        // 次のメニューは継承先で指定
                        _End();
                    }
                }
            }

            timeRular.endMark(0, "Update_Room");
		}

        // 歩行阻害になったキー押しっぱなし修正
        bool isBound_keyboard = false;
        /// <summary>
        /// isBound_keyboard and these two components latch a keyboard direction that was blocked
        /// but had a free spot further along, so walking continues that way until the figure
        /// reports CanStop.
        /// </summary>
        float boundDX_keyboard = 0;
        float boundDY_keyboard = 0;
        /// <summary>
        /// 3D point under the last single left-click, used as the mouse walk target.
        /// </summary>
        protected Vector3 mouseL3DPos = new Vector3();
        /// <summary>
        /// True while the figure walks toward mouseL3DPos; cleared by keyboard movement, by
        /// arrival, and when a menu, config screen or timed event takes over.
        /// </summary>
        protected bool isMouseMoving = false;
        /// <summary>
        /// Starts true and is set false only by a double-click; while it is false and no mouse walk
        /// runs, the Enter branch fires, which sets it true again.
        /// </summary>
        protected bool isMouseChecked = true;
        /// <summary>
        /// Mouse counterpart of isBound_keyboard; its direction is not stored but recomputed from
        /// mouseL3DPos on every step.
        /// </summary>
        bool isBound_mouse = false;
        /// <summary>
        /// Finishes any latched keyboard or mouse movement within one call by calling move
        /// repeatedly until the figure reports CanStop, so the figure is not left part-way when a
        /// menu, the config screen or an event takes over. Each loop ends only through CanStop.
        /// </summary>
        protected void setPositionCorrect()
        {
            while (isBound_keyboard)
            {
                if (!CurrentGameState.IsAutoDush)
                    currentFigure3D.move(boundDX_keyboard, boundDY_keyboard, iState.doA);
                else
                    currentFigure3D.move(boundDX_keyboard, boundDY_keyboard, !iState.doA);

                if (currentFigure3D.CanStop)
                    isBound_keyboard = false;
            }
            while (isBound_mouse)
            {
                // The direction to the click is recomputed from the current position on each pass,
                // since every move call changes it.
                Vector3 diffV = (mouseL3DPos - currentFigure3D.Position3D.toVector3());
                diffV.Y = 0;
                diffV.Normalize();
                diffV *= 1.0f;

                if (!CurrentGameState.IsAutoDush)
                    currentFigure3D.move(diffV.X, -diffV.Z, iState.doA);
                else
                    currentFigure3D.move(diffV.X, -diffV.Z, !iState.doA);

                if (currentFigure3D.CanStop)
                    isBound_mouse = false;
            }
        }

        /// <summary>
        /// Searches for a free spot along the input direction by testing multiples 1 to 20 of it
        /// with countInter. Example: for direction (1, 0), counts of 3, 2 and 0 at multiples 1, 2
        /// and 3 give true; a count above 20 at any multiple, or no zero up to 20, gives false.
        /// </summary>
        protected bool findPos_keyboard()
        {
            for (int i = 1; i <= 20; ++i)
            {
                int inter = 0;
                float x = iState.directionX * i;
                float y = iState.directionY * i;
                if (!CurrentGameState.IsAutoDush)
                    inter = currentFigure3D.countInter(x, y, iState.doA);
                else
                    inter = currentFigure3D.countInter(x, y, !iState.doA);
                if (inter > 20) return false;
                if (inter == 0) return true;
            }
            return false;
        }

        /// <summary>
        /// Same search as findPos_keyboard along the mouse direction, with one more stop rule: it
        /// returns false as soon as the predicted position for a multiple would reach or pass the
        /// clicked point on X or on Z, so no latch is taken beyond the target. The overshoot test
        /// comes before the zero-count test, so a free but overshooting multiple also fails.
        /// </summary>
        protected bool findPos_mouse(float DX, float DY)
        {
            Vector3 oldpos = currentFigure3D.Position3D.toVector3();
            for (int i = 1; i <= 20; ++i)
            {
                int inter = 0;
                float x = DX * i;
                float y = DY * i;
                if (!CurrentGameState.IsAutoDush)
                    inter = currentFigure3D.countInter(x, y, iState.doA);
                else
                    inter = currentFigure3D.countInter(x, y, !iState.doA);
                if (inter > 20) return false;

                // 出る位置がMouseを超えるかどうか
                Vector3 diffNextPos = new Vector3();
                // XZだけ計算するので
                // 上下は絶対越えない高さ
                if (CurrentGameState.IsAutoDush && !iState.doA
                    || !CurrentGameState.IsAutoDush && iState.doA)
                {
                    // Predicted landing spot from the step count and the run or step width. Z
                    // goes against y, as in Figure3D.move.
                    diffNextPos.X = (float)(oldpos.X + x * currentFigure3D.RunWidth);
                    // Y is copied unchanged because only the X and Z spans are compared below.
                    diffNextPos.Y = oldpos.Y;
                    diffNextPos.Z = (float)(oldpos.Z - y * currentFigure3D.RunWidth);
                }
                else
                {
                    // Walking case; running means exactly one of IsAutoDush and doA is set,
                    // matching the inversion used in move. Example: StepWidth 4, DX 0.6 and
                    // multiple 5 give an X offset of 0.6 × 5 × 4 = 12.
                    diffNextPos.X = (float)(oldpos.X + x * currentFigure3D.StepWidth);
                    diffNextPos.Y = oldpos.Y;
                    diffNextPos.Z = (float)(oldpos.Z - y * currentFigure3D.StepWidth);
                }
                float minX = 0;
                float maxX = 0;
                float minZ = 0;
                float maxZ = 0;
                // XZだけ考えるY座標は絶対違う値に
                if (diffNextPos.X < oldpos.X)
                {
                    minX = diffNextPos.X;
                    maxX = oldpos.X;
                }
                else
                {
                    maxX = diffNextPos.X;
                    minX = oldpos.X;
                }
                if ( diffNextPos.Z < oldpos.Z)
                {
                    minZ = diffNextPos.Z;
                    maxZ = oldpos.Z;
                }
                else
                {
                    maxZ = diffNextPos.Z;
                    minZ = oldpos.Z;
                }
                // Example: from X 100 with a predicted X of 112 and the click at X 105, the span
                // 100 to 112 contains the click and the search ends with false.
                if ((minX <= mouseL3DPos.X && mouseL3DPos.X <= maxX)
                    || (minZ <= mouseL3DPos.Z && mouseL3DPos.Z <= maxZ))
                {
                    return false;
                }

                if (inter == 0) return true;
            }
            return false;
        }
        /// <summary>
        /// Projects the mouse into 3D at the figure's own height, with the scroll offset undone,
        /// and reports whether that point lies within 10 units of the figure; with no figure it
        /// returns false.
        /// </summary>
        protected bool isMouseCheckPos()
        {
            if (currentFigure3D == null)
                return false;
            Vector3 cp = currentFigure3D.get3DPosition(iState.mousePos - getPosDiff(currentFigure3D.ScreenPosition), (int)currentFigure3D.Position3D.y);
            if ((cp - currentFigure3D.Position3D.toVector3()).Length() > 10)
                return false;
            return true;
        }

        // マウスのあるところの高さを取得
        protected int getMouseHeight(Vector2 mousePos)
        {
            // Keeps the height that the last visible room object in list order reports at the
            // given screen point, skipping objects that return NOTEXTURE; with no such object the
            // result is 0.
            int recentHeight = 0;

            for (int i = 0; i < currentRoomObjects.Count(); i++)
            {
                if (currentRoomObjects[i].IsVisible)
                {
                    int newHeight = currentRoomObjects[i].getHeight((int)mousePos.X, (int)mousePos.Y);
                    if (!(newHeight == RoomObject.NOTEXTURE))
                    {
                        recentHeight = newHeight;
                    }
                }
            }

            return recentHeight;
        }

        /// <summary>
        /// Advances the title each frame: per-character alpha in the opening phases, string alpha
        /// while it fades in, and shared background and string alpha for the closing fade. Once
        /// isDrawTitle is false it does nothing.
        /// </summary>
        protected void updateTitle()
        {
             // タイトル進行
            if (isDrawTitle)
            {
                // タイトル開始
                if (msecTitleBeginTime == null)
                {
                    // Recording the start time right after the cue keeps it from playing again on
                    // later calls.
                    soundZingle.PlayCue("title");
                    msecTitleBeginTime = msecProgressTime;
                }
                // タイトルアニメーション中
                if (msecProgressTime - msecTitleBeginTime > msecTitleDur)
                {
                    // フェードアウト
                    if ((msecProgressTime - msecTitleBeginTime.Value - msecTitleDur) < msecTitleFadeoutDur)
                    {
                        // Example: 500 ms into the 2000 ms fade-out, alpha is 255 × (1 − 0.25) =
                        // 191.25, truncated to 191; background and string share it.
                        byte alpha = (byte)(255 * (1 - (msecProgressTime - msecTitleBeginTime.Value - msecTitleDur) / msecTitleFadeoutDur));
                        titleBackgroundColor.A = alpha;
                        titleStringColor.A = alpha;
                    }
                    else
                    {
                        titleBackgroundColor.A = 0;
                        titleStringColor.A = 0;
                        isDrawTitle = false;
                    }
                }
                else
                {
                    // The character and string phases are evaluated independently, so between 4500
                    // and 5500 ms the characters fade out while the string fades in.
                    int charCounts = titleCharPoss.Count();
                    // 文字登場 Fadeで登場
                    if (msecProgressTime - msecTitleBeginTime >= msecTitleCharBeginTime)
                    {
                        if (msecProgressTime - msecTitleBeginTime - msecTitleCharBeginTime - msecTitleCharDur < 0)
                        {
                            for (int i = 0; i < charCounts; i++)
                            {
                                // Character start times are spread over the first 3000 ms of the
                                // phase, 4000 minus the fade-in length. Example with four
                                // characters: starts at 300, 1050, 1800 and 2550 ms, each fully
                                // visible 1000 ms later, the last at 3550 ms, before the phase
                                // ends at 4300.
                                double msecCharBeginTime = msecTitleBeginTime.Value + msecTitleCharBeginTime + (msecTitleCharDur - msecTitleCharFadeinDur) * ((double)i / (double)charCounts);
                                double msecCharEndTime = msecCharBeginTime + msecTitleCharFadeinDur;
                                byte alpha = 0;
                                if (msecProgressTime < msecCharBeginTime)
                                {
                                    alpha = 0;
                                }
                                else if (msecProgressTime < msecCharEndTime)
                                {
                                    // Linear ramp over msecTitleCharFadeinDur; halfway through,
                                    // 255 × 0.5 truncates to 127.
                                    alpha = (byte)(255 * (msecProgressTime - msecCharBeginTime) / msecTitleCharFadeinDur);
                                }
                                else
                                {
                                    alpha = 255;
                                }
                                titleCharColors[i] = new Color((byte)255, (byte)255, (byte)255, alpha);
                            }
                        }
                        // 文字退場
                        else if (msecProgressTime - msecTitleBeginTime - msecTitleCharBeginTime - msecTitleCharDur < msecTitleCharFadeoutDur)
                        {
                            for (int i = 0; i < charCounts; i++)
                            {
                                // All characters share one fade-out position, so they disappear
                                // together; 600 ms in, each alpha is 255 × 0.5, truncated to 127.
                                double eachFadeoutPos = (msecProgressTime - msecTitleBeginTime.Value - msecTitleCharBeginTime - msecTitleCharDur) / msecTitleCharFadeoutDur;
                                byte alpha = (byte)(255 * (1 - eachFadeoutPos));
                                titleCharColors[i] = new Color((byte)255, (byte)255, (byte)255, alpha);
                            }
                        }
                    }
                    if (msecProgressTime - msecTitleBeginTime < msecTitleStringBeginTime)
                    {
                        titleStringColor.A = 0;
                    }
                    else if (msecProgressTime - msecTitleBeginTime - msecTitleStringBeginTime < msecTitleStringFadeinDur)
                    {
                        // Example: 1600 ms into the 3200 ms string fade-in gives 0.5 and alpha
                        // 127.
                        double fadeinPos = ((msecProgressTime - msecTitleBeginTime.Value - msecTitleStringBeginTime) / msecTitleStringFadeinDur);
                        byte alpha = (byte)(255 * fadeinPos);
                        titleStringColor.A = alpha;
                    }else{
                        titleStringColor.A = 255;
                    }
                }
            }
        }

        /// <summary>
        /// Advances the figure and then every room object to the current time, visible or not; walk
        /// frames, menu frames and events with IsBackgroundWalk call it.
        /// </summary>
        protected void updateWalkBackground()
        {
            // Allowed to Update
            currentFigure3D.Update(msecProgressTime);

            // Allowed to Update
            currentRoomObjects.ForEach(delegate(RoomObject RO)
            {
                RO.Update(msecProgressTime);
            });

    
        }

		/// <summary>
		/// Ends the stage with a message chosen by the first exit flag set, checked in a fixed
		/// order; when no flag is set, End is not called. It is virtual, so a subclass can replace
		/// this mapping.
		/// </summary>
		protected virtual void _End()
		{
            if (isEnter)
            {
                End("GameStage Ended Back");
            }
            else if (isOut)
            {
                End("GameStage Ended Next");
            }
            else if (isSave)
            {
                End("GameStage Ended Save");
            }
            else if (isConfig)
            {
                End("GameStage Ended Config");
            }
		}

		/// <summary>
		/// Clears the screen, draws the current mode, then the title, then any mode-change overlay,
		/// so the title and overlay lie above the room, events and menu.
		/// </summary>
		protected override void _Draw()
		{
            timeRular.beginMark(1, "Draw_Room", Color.Yellow);

            // 色は背景色 (裏背景部分になるのでなんでもいい)
            Game.GraphicsDevice.Clear(Color.Red);

            switch (currentMode)
            {
                case roomMode.RM_WALK:
                    drawRoomObjectsAndFigure();
                    break;
                case roomMode.RM_EVENT:
                    // Events marked IsBackgroundWalk are drawn over the room and figure; other
                    // events draw alone on the cleared screen.
                    if (currentEvents[currentEventIndex].IsBackgroundWalk)
                    {
                        drawRoomObjectsAndFigure();
                    }
                    currentEvents[currentEventIndex].Draw(spriteBatch);

                    break;
                case roomMode.RM_MENU:
                    drawRoomObjectsAndFigure();
                    currentMenu.Draw(spriteBatch);
                    break;
            }

            drawTitle();


            // モード変更フェードアウト
            if (modeChangeFadeoutBeginTime != null)
            {
                // フェードア中のとき
                // 割合算出
                double ratio = (msecProgressTime - modeChangeFadeoutBeginTime.Value) / modeChangeFadeoutDur;
                // フェードアウト中にまたこれが呼ばれないように1で止める
                if (ratio > 1)
                {
                    // Clamping holds the overlay fully opaque past the fade-out time until _Update
                    // applies the pending mode and clears the start time. Example: 250 ms into a
                    // 1000 ms fade-out, alpha is 255 × 0.25, truncated to 63.
                    ratio = 1;
                }
                
                // 割合からフェードアウトの透明度算出
                Color fadeModeColor = new Color((byte)255, (byte)255, (byte)255, (byte)(255*ratio));

                // 全体をフェードアウトする画像で埋める
                spriteBatch.Draw(fadeTexture, new Vector2(0, 0), fadeModeColor);
            }
            // The fade-in overlay is drawn only within modeChangeFadeinDur of its start, with
            // alpha running from 255 down to 0; at 750 ms, 255 × 0.25 gives 63.
            if (modeChangeFadeinBeginTime != null && msecProgressTime - modeChangeFadeinBeginTime < modeChangeFadeinDur)
            {
                // フェードイン中のとき
                // 割合算出
                double ratio = (msecProgressTime - modeChangeFadeinBeginTime.Value) / modeChangeFadeinDur;
                // フェードイン中にまたこれが呼ばれないように1で止める
                if (ratio > 1)
                {
                    ratio = 1;
                }
              
                // 割合からフェードインの透明度算出
                Color fadeModeColor = new Color((byte)255, (byte)255, (byte)255, (byte)(255 * (1 - ratio)));

                // 全体をフェードインする画像で埋める
                spriteBatch.Draw(fadeTexture, new Vector2(0, 0), fadeModeColor);
            }
            timeRular.endMark(1, "Draw_Room");
		}

        /// <summary>
        /// Draws the title background, characters and string with the colors updateTitle computed;
        /// nothing is drawn once isDrawTitle is cleared.
        /// </summary>
        protected void drawTitle()
        {
            if (isDrawTitle)
            {
                spriteBatch.Draw(titleBackgroundTexture, Vector2.Zero, titleBackgroundColor);
                for (int i = 0; i < titleCharTextures.Count(); i++)
                {
                    spriteBatch.Draw(titleCharTextures[i], titleCharPoss[i], titleCharColors[i]);
                }
                spriteBatch.Draw(titleStringTexture, titleStringPos, titleStringColor);
            }
        }

        /// <summary>
        /// Draws visible room objects in list order and inserts the figure just before the first
        /// visible non-background object that reports itself in front of the figure's 3D position;
        /// if none does, the figure is drawn last, on top.
        /// </summary>
        protected void drawRoomObjectsAndFigure()
        {
            // 主人公描画位置補正
            Vector2 posDiff = getPosDiff(currentFigure3D.ScreenPosition);
            // Display positions are refreshed on every draw from the current scroll offset before
            // the figure is drawn.
            currentFigure3D.DisplayPosition = currentFigure3D.ScreenPosition + posDiff;
            currentFigure3D.DisplayPositionTop = currentFigure3D.ScreenPositionTop + posDiff;

            // 前後判定で位置感覚を出したいので、主人公が出ていたらtrue
            bool drawnFig = false;

            currentRoomObjects.ForEach(delegate(RoomObject RO)
            {
                if (RO.IsVisible)
                {
                    // 位置感覚のため
                    if (!drawnFig && !RO.IsBackground)
                    {
                        if (RO.isFront(currentFigure3D.Position3D))
                        {
                            currentFigure3D.Draw(spriteBatch, posDiff);
                            drawnFig = true;
                        }
                    }
                    RO.Draw(spriteBatch, posDiff);
                }
            });

            // 主人公がまだ描画されていなかったら
            if (!drawnFig)
            {
                currentFigure3D.Draw(spriteBatch, posDiff);
                drawnFig = true;
            }

        }

        // 主人公位置から描画位置を補正するベクトル
        public Vector2 getPosDiff(Vector2 figPos)
        {
            // Scroll offset: half the figure's screen position, negated, clamped between 0 and
            // minus half the width or height, and truncated to whole pixels. Example: with width
            // 800, a figure at (1000, 301) gives (−500, −150.5), clamped to (−400, −150.5) and
            // truncated to (−400, −150).
            Vector2 posDiff = -figPos / 2;
            if (posDiff.X > 0)
                posDiff.X = 0;
            else if (posDiff.X < -width / 2f)
                posDiff.X = -width / 2f;

            if (posDiff.Y > 0)
                posDiff.Y = 0;
            else if (posDiff.Y < -height / 2f)
                posDiff.Y = -height / 2f;
            // 小数点部分は切り捨て
            // 整数１ピクセルのほうがきれい
            posDiff.X = (int)posDiff.X;
            posDiff.Y = (int)posDiff.Y;

            return posDiff;
        }

        // 昔使ってたイベント用
        // 主人公の向いている方向にdist以内で指定した矩形と交差してたらtrue
        protected bool isCross(DoubleRectangle rect, double dist)
        {
            // Samples points from the figure's X-Z position along the facing direction derived
            // from Rotation, stepping by half the smaller side of the rectangle, and reports
            // whether any lies inside it. Example: a 10 wide, 6 high rectangle gives a step of 3,
            // so dist 10 tests distances 0, 3, 6 and 9.
            double i = 0;
            double moveDist = rect.Height / 2;
            if (rect.Height > rect.Width)
                moveDist = rect.Width / 2;

            Vector2 pos = new Vector2((float)currentFigure3D.Position3D.x, (float)currentFigure3D.Position3D.z);
            while (i <= dist)
            {
                Vector2 figPos = new Vector2((float)(pos.X + i * Math.Cos(currentFigure3D.Rotation - Math.PI / 2)), (float)(pos.Y - i * Math.Sin(currentFigure3D.Rotation - Math.PI / 2)));
                if (rect.contains(figPos))
                {
                    return true;
                }
                i += moveDist;
            }
            return false;
        }
        
        // これ以下使ってないやつ
        // 歩行可能領域を増やすのに使おうっていう名残
        protected static Rectangle[] getCircleRect(Vector3 center, int radius, int rectNum)
        {
            // Builds rectNum × 4 rectangles approximating a circle of the given radius around
            // center on the X-Z plane, one quarter at a time. Each quarter is cut into rectNum + 1
            // equal angles, and each rectangle spans between a point on the circle and the
            // previous point's X and the quarter's Z edge. Example: rectNum 2 gives plusRot of π/6
            // and 8 rectangles.
            Rectangle[] rects = new Rectangle[rectNum * 4];

            // 分割数から各領域の角度を算出
            double plusRot = (Math.PI / 2) / (rectNum + 1);

            // 画像上の始点から時計回りに矩形を加えた円が描かれる
            // 画像座標上では反時計まわり
            for (int i = 0; i < 4; i++)
            {
                // iは[0-3]初期値は左上(第4象限)の最上段の部分
                double rot = (Math.PI / 2) * i + plusRot;

                // 矩形重複を正負で判定するためのx,y座標
                float x = (int)(center.X + radius * Math.Cos((Math.PI / 2) * i));
                // For each quarter, the Z edge is center.Z plus or minus radius, chosen by the
                // sign of the sine of its first angle, and x starts at the quarter's axis point.
                float y = (int)(center.Z + radius * Math.Sign(Math.Sin(rot)));

                for (int j = 0; j < rectNum; j++)
                {
                    Vector2 drawCircleTop = new Vector2();
                    drawCircleTop.X = (float)(center.X + radius * Math.Cos(rot));
                    drawCircleTop.Y = (float)(center.Z + radius * Math.Sin(rot));

                    // 左上
                    Vector2 drawTopLeft = new Vector2();
                    drawTopLeft.X = (int)Math.Min(drawCircleTop.X, x);
                    drawTopLeft.Y = (int)Math.Min(drawCircleTop.Y, y);
                    // 右下
                    Vector2 drawBottomRight = new Vector2();
                    drawBottomRight.X = (int)Math.Max(drawCircleTop.X, x);
                    drawBottomRight.Y = (int)Math.Max(drawCircleTop.Y, y);
                    // If truncation dropped a fractional part, the far corner is pushed out by one
                    // so the rectangle still reaches the circle point.
                    if (drawBottomRight.X < Math.Max(drawCircleTop.X, x))
                        drawBottomRight.X += 1;
                    if (drawBottomRight.Y < Math.Max(drawCircleTop.Y, y))
                        drawBottomRight.Y += 1;
                    // 矩形の幅
                    int rectWidth = (int)(drawBottomRight.X - drawTopLeft.X);
                    // 矩形の高さ
                    int rectHeight = (int)(drawBottomRight.Y - drawTopLeft.Y);

                    //　衝突が起きないようにほんの少しサイズを大きくする
                    if (rectWidth == 0)
                        rectWidth = 1;
                    if (rectHeight == 0)
                        rectHeight = 1;

                    // Quarter i fills slots i × rectNum through i × rectNum + rectNum − 1, and x
                    // moves to this circle point so the next rectangle starts where this one
                    // ended.
                    rects[i * rectNum + j] = new Rectangle((int)drawTopLeft.X, (int)drawTopLeft.Y, rectWidth, rectHeight);

                    //次の角度に進む
                    rot += plusRot;
                    // x,yは正負判定用の前の点の座標
                    x = drawCircleTop.X;
                }
            }

            return rects;
        }
        protected static int[] getCircleHeight(int height, int rectNum)
        {
            // One height per rectangle of getCircleRect with the same rectNum, so both arrays have
            // the same length.
            int[] heights = new int[rectNum * 4];
            for (int i = 0; i < heights.Length; i++)
            {
                heights[i] = height;
            }
            return heights;
        }
        // 見えなくする処理
        public void setVisible(String name, bool isVisible)
        {
            // Applies to every room object with a matching name, not only the first; a name that
            // matches none changes nothing.
            for (int i = 0; i < currentRoomObjects.Count(); i++)
            {
                if (currentRoomObjects[i].Name.Equals(name))
                    currentRoomObjects[i].IsVisible = isVisible;
            }
        }
        /// <summary>
        /// These item methods forward to currentMenu as given, so item state is kept in the menu.
        /// </summary>
        public void addItem(String name, String texturePath , String exp)
        {
            currentMenu.addItem(name, texturePath,exp);
        }
        public void removeItem(String name)
        {
            currentMenu.removeItem(name);
        }
        public void changeItemName(String name, String newName)
        {
            currentMenu.changeItemName(name, newName);
        }
        public void changeItemTexture(String name, String newTexPath)
        {
            currentMenu.changeItemTexture(name, newTexPath);
        }
        public void changeItemExp(String name, String newExp)
        {
            currentMenu.changeItemExp(name, newExp);
        }
        // 歩行可能範囲を変更
        public void setWalkRects(List<Rectangle> newRects, List<int> newHeights)
        {
            currentFigure3D.setWalkRect(newRects,newHeights);
        }

        public override void save(List<string> stageData)
        {
            // The list is cleared first, so stageData holds only this stage's data in a fixed
            // order: a START marker, a name line and a True or False line per room object, an END
            // marker, then the menu's, figure's and subclass's lines; load reads them back in the
            // same order.
            stageData.Clear();

            stageData.Add("RoomObject IsVisible START ----------");
            currentRoomObjects.ForEach(delegate(RoomObject RO)
            {
                stageData.Add(RO.Name);
                stageData.Add(RO.IsVisible.ToString());
            });
            stageData.Add("RoomObject IsVisible END ----------");

            currentMenu.save(stageData);

            currentFigure3D.save(stageData);

            _save(stageData);
        }

        // モードとEventを初期化してからロード
        // ゲーム画面でNEWボタン->セーブデータ
        //                      ->プロダクト開始->ゲームデータ開始メソッド->ゲームデータ最初ステージ
        //                                    ->セーブデータ読み込みメソッド->ゲームデータ開始ステージ
        // で使用するための準備
        public override void load(List<string> stageData)
        {
            // Resets mode, pending change and event queue and turns the title off before
            // restoring, so a loaded stage opens in walk mode without its title.
            currentMode = roomMode.RM_WALK;
            nextMode = roomMode.RM_NOMODE;
            currentEvents = new List<Event>();
            isDrawTitle = false;

            int dataPoint = 0;
            // RoomObject
            if (stageData[dataPoint].Equals("RoomObject IsVisible START ----------"))
            {
                // Entries are read in name and visibility pairs until the END marker; only the
                // first object with a matching name is updated, unknown names are skipped, and
                // text bool.Parse cannot read makes it throw.
                dataPoint++;
                while (!stageData[dataPoint].Equals("RoomObject IsVisible END ----------"))
                {
                    String roomObjectName = stageData[dataPoint];
                    bool isVisible = bool.Parse(stageData[dataPoint + 1]);
                    for (int i = 0; i < currentRoomObjects.Count(); ++i)
                    {
                        if (currentRoomObjects[i].Name.Equals(roomObjectName))
                        {
                            currentRoomObjects[i].IsVisible = isVisible;
                            break;
                        }
                    }
                    dataPoint+=2;
                }
            }

            // Steps past the END marker, or past the first line when it was not the START marker.
            // Example: with two objects, START is at 0, the pairs fill 1 to 4 and END is at 5, so
            // the menu reads from 6.
            dataPoint++;

            // Menu
            // ロード先での読み込み位置を受け取る
            dataPoint += currentMenu.load(stageData.GetRange(dataPoint, stageData.Count() - dataPoint));

            // Figure3D
            // ロード先での読み込み位置を受け取る
            dataPoint += currentFigure3D.load(stageData.GetRange(dataPoint, stageData.Count() - dataPoint));

            // The menu and figure loaders each return how many lines they consumed, advancing
            // dataPoint, and the subclass receives only the remaining tail.
            _load(stageData.GetRange(dataPoint, stageData.Count() - dataPoint));
        }

        /// <summary>
        /// _save receives the list after the base data is written, so it appends; _load receives
        /// only the lines after the figure's data.
        /// </summary>
        protected abstract void _save(List<string> stageData);
        protected abstract void _load(List<string> stageData);

    }
}
