/*
 * Runs the first room as a GameStage_Room. It loads the walk areas, the layered room images, the
 * title glyphs and the menu, then turns walk checks, item uses and timed checks into queued
 * balloon events. The three hooks _checkEventInWalk, _checkEventInItem and _checkEventInTime read
 * and write one shared set of bool and counter flags plus currentPhase. Each hook returns false
 * when nothing applied. Progress runs from the first door check (P1 to P2), through four cards
 * pressed into walls that each lower eventP2_stickNum from 4, to the timed check that opens the
 * door at zero (P3). Visuals are kept in step by toggling named room objects and reapplying walk
 * rects whenever the floor changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace MayonakaMayoiga
{
    public partial class GameStage_Room1 : GameStage_Room
    {
        /// <summary>
        /// Item names double as inventory keys: addItem, removeItem and the changeItem calls look
        /// items up by these strings, and _checkEventInItem compares them with the menu's selected
        /// item. The container is listed under only one of the two mizusashi names at a time, so
        /// the name the menu returns tells whether it holds water.
        /// </summary>
        protected static String mizusashiWaterName = "お水の容れ物";
        protected static String mizusashiNowaterName = "空の容れ物";
        protected static String sakuraName = "桜の前掛け";
        protected static String himawariName = "ヒマワリの前掛け";
        protected static String momiziName = "もみじの前掛け";
        protected static String matsuName = "松の前掛け";
        protected static String keyName = "ぼろぼろの鍵";
        protected static String stickName = "ホコリだらけの棒";

        //--------------------------------------------
        //移動可能な範囲の定義
        //--------------------------------------------
        //部屋中央の畳
        private static Rectangle[] walkRect_tatami_around = {
            new Rectangle(10, 490, 1000, 130),//上
            new Rectangle(10, 620, 870, 130),//左
            new Rectangle(140, 750, 730, 120),//下
            new Rectangle(440, 870, 130, 110),//下
            new Rectangle(870, 620, 140, 130),//机右側足場
            new Rectangle(980, 490, 30, 130),//右和室床
            new Rectangle(1010, 470, 80, 150),//右和室起動
            new Rectangle(1090, 430, 50, 160),//右和室起動
        };
        /// <summary>
        /// Each walkHeight array runs parallel to the walkRect array above it: entry i is the
        /// height for rectangle i. Both arrays must keep the same length and order whenever either
        /// is edited; here eight rectangles take eight heights.
        /// </summary>
        private static int[] walkHeight_tatami_around = { 0, 0, 0, 0, 111, 111, 200, 200 };

        //机周りの畳
        private static Rectangle[] walkRect_cabudai = {
            new Rectangle(830, 610, 30, 230),//机横畳
        };
        private static int[] walkHeight_cabudai = { 0 };

        //中央畳高さ
        private static Rectangle[] walkRect_tatami = {
            new Rectangle(30, 470, 1080, 410),//畳範囲
        };
        /// <summary>
        /// A single rectangle over the central tatami at height 10, which _loadFigure3D puts first
        /// in the starting walk list.
        /// </summary>
        private static int[] walkHeight_tatami = { 10 };

        //玄関エリア
        private static Rectangle[] walkRect_entrance = {
            new Rectangle(0, 220, 350, 700)
        };
        private static int[] walkHeight_entrance = { 0 };

        //床の間離れエリア
        private static Rectangle[] walkRect_tokonoma_left = {
            new Rectangle(140, 50, 860, 570),//床の間離れ
            new Rectangle(1000, 620, 70, 130),//床の間離れ右下
        };
        /// <summary>
        /// The three tokonoma_left variants share the same two rectangles and differ only in
        /// height: 111 at first, 68 in the tsubo-moved variant and 12 in the box-open variant.
        /// </summary>
        private static int[] walkHeight_tokonoma_left = { 111, 111 };
        //床の間離れエリア：壺の移動後
        private static Rectangle[] walkRect_tokonoma_left_tsubo_move = {
            new Rectangle(140, 50, 860, 570),//床の間離れ
            new Rectangle(1000, 620, 70, 130),//床の間離れ右下
        };
        private static int[] walkHeight_tokonoma_left_tsubo_move = { 68, 68 };
        //床の間離れエリア：箱を開けた後
        private static Rectangle[] walkRect_tokonoma_left_hako_open = {
            new Rectangle(140, 50, 860, 570),//床の間離れ
            new Rectangle(1000, 620, 70, 130),//床の間離れ右下
        };
        private static int[] walkHeight_tokonoma_left_hako_open = { 12, 12 };

        //床の間右エリア
        private static Rectangle[] walkRect_tokonoma_right = {
            new Rectangle(140, 50, 1000, 420),//床の間離れ左上
        };
        /// <summary>
        /// Starting height 200 for the right area; _loadFigure3D adds this single rectangle last.
        /// </summary>
        private static int[] walkHeight_tokonoma_right = { 200 };
        //床の間右エリア：戸を開けた後
        private static Rectangle[] walkRect_tokonoma_right_open = {
            new Rectangle(140, 50, 410, 420),//床の間離れ左上
            new Rectangle(150, 490, 490, 570),//床の間離れ左中
            new Rectangle(550, 50, 445, 560)//床の間離れ左中
        };
        /// <summary>
        /// In the opened variant the right area splits into three rectangles: the middle one drops
        /// to height 0 while the outer two stay at 200.
        /// </summary>
        private static int[] walkHeight_tokonoma_right_open = { 200, 0, 200 };

    /// <summary>
    /// Spot used by the opening event from _setInitEvent; the figure is placed here facing
    /// faceBack.
    /// </summary>
    private static Vector3 initEventPos = new Vector3(350, 0, 260);

        /// <summary>
        /// Spots for the two-part first door check in _checkEventInWalk: the figure is placed at
        /// the first spot for two thoughts, then at the second for two more.
        /// </summary>
        protected static Vector3 P1_checkHusumaClosed_initPos = new Vector3(100, 0, 210);
        protected static Vector3 P1_checkHusumaClosed_husumaCheckPos = new Vector3(250, 0, 0);
        /// <summary>
        /// The remaining spots are where EventRoom1 places the figure before each scene's balloons.
        /// Several share one value; for example the door check, the sakura wall check and both
        /// stick-on-door scenes all use (810, 380, 450).
        /// </summary>
        protected static Vector3 checkEventInWalk_P2_switchPush_pos = new Vector3(700, 300, 60);
        protected static Vector3 checkEventInWalk_P2_foodEat_pos = new Vector3(700, 300, 600);
        protected static Vector3 checkEventInWalk_P2_rightWallCheck_Pos = new Vector3(350, 300, 250);
        protected static Vector3 checkEventInWalk_P2_sakuraWallCheck_Pos = new Vector3(810, 380, 450);
        protected static Vector3 checkEventInWalk_P2_himawariWallCheck_Pos = new Vector3(920, 470, 470);
        protected static Vector3 checkEventInWalk_P2_momijiWallCheck_Pos = new Vector3(1020, 580, 470);
        protected static Vector3 checkEventInWalk_P2_matsuWallCheck_Pos = new Vector3(1020, 700, 510);
        /// <summary>
        /// checkTea shows every tea remark at this spot; the three keyGet spots below are visited
        /// in order during the key scene.
        /// </summary>
        protected static Vector3 checkEventInWalk_P2_teaCheck_preGet2_Pos = new Vector3(850, 100, 600);
        protected static Vector3 checkEventInWalk_P2_teaCheck_keyGet_Pos1 = new Vector3(820, 110, 0);
        protected static Vector3 checkEventInWalk_P2_teaCheck_keyGet_Pos2 = new Vector3(900, 80, 0);
        protected static Vector3 checkEventInWalk_P2_teaCheck_keyGet_Pos3 = new Vector3(820, 330, 450);
        protected static Vector3 checkEventInWalk_P2_hako_himawariGet_Pos = new Vector3(390, 220, 800);
        protected static Vector3 checkEventInWalk_P2_husumaCheck_Pos = new Vector3(810, 380, 450);
        //棒調べ
        protected static Vector3 checkEventInWalk_P2_stickCheck_Pos = new Vector3(350, 380, 400);
        //棒を持つ
        protected static Vector3 checkEventInWalk_P2_stickGet_Pos = new Vector3(850, 110, 0);
        //棒で障子を開ける
        protected static Vector3 checkEventInWalk_P2_openHusuma_Pos = new Vector3(810, 380, 450);
        //棒が折れる
        protected static Vector3 checkEventInWalk_P2_openHusuma_break_Pos = new Vector3(810, 380, 450);
        /// <summary>
        /// Item-use spots sit a little off the matching check spots; for example the sakura wall is
        /// checked from x 810 but the card is pressed in from x 890.
        /// </summary>
        protected static Vector3 checkEventInItem_P2_sakuraWallUse_Pos = new Vector3(890, 420, 450);
        protected static Vector3 checkEventInItem_P2_himawariWallUse_Pos = new Vector3(990, 530, 470);
        protected static Vector3 checkEventInItem_P2_momijiWallUse_Pos = new Vector3(1040, 660, 470);
        protected static Vector3 checkEventInItem_P2_matsuWallUse_Pos = new Vector3(1020, 760, 500);
        protected static Vector3 checkEventInItem_P2_tsubo_useMizusashi_Pos = new Vector3(670, 780, 200);
        protected static Vector3 checkEventInItem_P2_hako_useKey_Pos = new Vector3(530, 790, 200);

        /// <summary>
        /// Unlike the spots above, these three are per-instance fields; the hako spot repeats the
        /// value of P1_checkHusumaClosed_initPos.
        /// </summary>
        protected Vector3 checkEventInWalk_P2_hako_Pos = new Vector3(100, 0, 210);
        /// <summary>
        /// checkTokonomaHuta uses this spot for its remarks and the momiji pickup; the pouring spot
        /// below sits slightly further along, at x 180.
        /// </summary>
        protected Vector3 checkEventInWalk_P2_tokonomaHuta_Pos = new Vector3(158, 13, 245);
        protected Vector3 checkEventInWalk_P2_tokonomaHuta_UseMizusashi_Pos = new Vector3(180, 13, 249);

        /// <summary>
        /// The phase only moves forward: P1_checkClosed lasts until the first door or stick check,
        /// P2_openHusuma until the last bar falls in _checkEventInTime, and then P3_openedHusuma
        /// follows. Most checks only test whether the phase is still P1.
        /// </summary>
        private phase_room1 currentPhase = phase_room1.P1_checkClosed;

        //フラグ１
        private bool haveSakura = false;
        /// <summary>
        /// Together with haveSakura above, these have flags track whether an item is in the
        /// inventory now. Each is set where addItem runs and cleared where the item is used up, and
        /// _checkEventInItem requires the flag before it matches the item. haveStick is never
        /// cleared here, so the stick stays usable; haveWater is kept by setMizusashiWater.
        /// </summary>
        private bool haveHimawari = false;
        private bool haveMomiji = false;
        private bool haveMatsu = false;
        private bool haveStick = false;
        private bool haveKey = false;
        private bool haveMizusashi = false;
        private bool haveWater = false;

        //フラグ２
        //１障子確認
        private bool eventP1_husumaCheck = false;
        //２桜確認
        private bool eventP1_sakuraWallCheck = false;
        //３ひまわり確認
        private bool eventP1_himawariWallCheck = false;
        //４もみじ確認
        private bool eventP1_momijiWallCheck = false;
        //５松確認
        private bool eventP1_matsuWallCheck = false;
        //６水差し確認
        private bool eventP1_mizusashiCheck = false;
        //７ご飯確認
        private bool eventP1_foodCheck = false;
        //８お茶確認
        private bool eventP1_teaCheck = false;
        //９壺確認
        private bool eventP1_tsuboCheck = false;
        //１０床の間の戸確認
        private bool eventP1_tokonomaHutaCheck = false;
        //１１外脱出確認
        private bool eventP1_outsideCheck = false;

        //１障子確認
        private bool eventP2_husumaCheck = false;
        //２障子開け確認
        private bool eventP2_husumaOpen = false;
        //３棒調べ確認
        private bool eventP2_stickCheck_preGet = false;
        //４棒入手
        private bool eventP2_stickGet = false;
        //５棒調べ確認
        private bool eventP2_stickCheck_postGet = false;
        //６壁確認
        private bool eventP2_wallCheck = false;
        //７桜
        private bool eventP2_sakuraWallCheck_preUse = false;
        /// <summary>
        /// Each wall has a preUse, Use and postUse trio. Use is set by useOnWall, and once it is
        /// true checkWall switches from the recess remarks to the lit-wall remarks. The pre and
        /// post flags only choose between first and repeat text.
        /// </summary>
        private bool eventP2_sakuraWallUse = false;
        private bool eventP2_sakuraWallCheck_postUse = false;
        //８ひまわり
        private bool eventP2_himawariWallCheck_preUse = false;
        private bool eventP2_himawariWallUse = false;
        private bool eventP2_himawariWallCheck_postUse = false;
        //９もみじ
        private bool eventP2_momiziWallCheck_preUse = false;
        private bool eventP2_momiziWallUse = false;
        private bool eventP2_momiziWallCheck_postUse = false;
        //１０松
        private bool eventP2_matsuWallCheck_preUse = false;
        private bool eventP2_matsuWallUse = false;
        private bool eventP2_matsuWallCheck_postUse = false;
        //１１棒の残り数
        private int eventP2_stickNum = 4;
        //１２水差しを入手する
        private bool eventP2_mizusashiGet = false;
        //１３ごはん調べ確認
        private bool eventP2_foodEat = false;
        /// <summary>
        /// Set by the first P2 look at the food; the next look eats it, so eating takes two checks.
        /// </summary>
        private bool eventP2_foodCheck = false;
        //１４スイッチ調べ確認
        private bool eventP2_switchPush = false;
        //１５お茶調べ確認
        private int eventP2_teaCheckNum = 0;
        //１６鍵入手
        private bool eventP2_getKey = false;
        //１７壺調べ確認
        private bool eventP2_tsuboCheck_preUse = false;
        /// <summary>
        /// Set on the first fill from the tsubo; it is what lets the next walk check in
        /// checkHakoTsubo move the tsubo.
        /// </summary>
        private bool eventP2_tsuboUseMizusashi = false;
        /// <summary>
        /// Once true, the tsubo is looked for at the tsubo_move spot instead of the hako spot, both
        /// for remarks and for drawing water.
        /// </summary>
        private bool eventP2_tsuboMove = false;
        private bool eventP2_tsuboCheck_postMove = false;
        //１８箱調べ確認
        private bool eventP2_hakoCheck_preUse = false;
        /// <summary>
        /// Set when the key opens the box; the following box check hands out the himawari card
        /// once.
        /// </summary>
        private bool eventP2_hakoUseKey = false;
        private bool eventP2_hakoGetHimawari = false;
        private bool eventP2_hakoCheck_postGet = false;
        //１９右の壁を調べる
        private bool eventP2_rightWallCheck = false;
        //２０外
        private bool eventP2_outsideCheck_preGet = false;
        /// <summary>
        /// Set when the stick reaches the branch outside, which is the only source of the sakura
        /// card.
        /// </summary>
        private bool eventP2_outsideGet = false;
        private bool eventP2_outsideCheck_postGet = false;
        //２１床の間の戸を開ける
        private bool eventP2_tokonomaHutaOpen = false;
        //２１－１床の間の戸に水差しを使う
        private bool eventP2_tokonomaHuta_useMizusashi1 = false;
        //２１－２床の間の戸に水差しを使う
        private bool eventP2_tokonomaHuta_useMizusashi2 = false;
        //２２床の間の戸の中調べ確認
        private bool eventP2_tokonomaHutaCheck_preGet = false;
        /// <summary>
        /// Guards the single momiji pickup after the second pour.
        /// </summary>
        private bool eventP2_tokonomaHutaGetMomizi = false;
        private bool eventP2_tokonomaHutaCheck_postGet = false;

        public GameStage_Room1(Game game)
            : base(game)
        {
            // Names this stage in gameProgressName; nothing else is set up in the constructor.
            gameProgressName = "GameStage_Room1";
        }

        public override void Initialize()
        {
            base.Initialize();
        }

        protected override void _loadFigure3D()
        {
            //現在の部屋に存在する歩行可能エリア一覧
            List<Rectangle> currentRect = new List<Rectangle>(walkRect_tatami);
            // The starting walk area is the tatami plus both tokonoma areas in their first form.
            // The height list below must be built in the same order, so that index i still pairs
            // rectangle i with its height, giving 10, 111, 111 and 200 for the four rectangles.
            currentRect.AddRange(walkRect_tokonoma_left);
            currentRect.AddRange(walkRect_tokonoma_right);

            List<int> currentHeight = new List<int>(walkHeight_tatami);
            currentHeight.AddRange(walkHeight_tokonoma_left);
            currentHeight.AddRange(walkHeight_tokonoma_right);

            // One blocking box is passed and the event box list is empty; events in this room are
            // raised by the position checks in _checkEventInWalk instead.
            ObjectPosition3D[] currentInhibFigures = new ObjectPosition3D[]{
            new ObjectPosition3D(0, 0,  -50,  100, 500, 50),
          };

            ObjectPosition3D[] currentEvents = new ObjectPosition3D[]{};

            //中心、最大（左、下、上）、最小（右、上、下）
            currentFigure3D = new Figure3DXMotion(Game, this, new Vector3(30, 0, 20), 0, currentRect, currentHeight, currentInhibFigures, currentEvents, new Vector3(600, 1000, 650), new Vector3(50, 0, 100), 0.024, 0.0644274);
        }
        protected override void _loadRoomObjects()
        {
            // Each image is registered once here under a name that the setVisible calls later
            // toggle, so a name spelled differently there simply misses. The last bool is true
            // only for background, chabudai, tokonoma and tsubo_hako, the base images that event
            // code later swaps out. A second texture from room1/height is passed for some layers
            // and null for the others.
            currentRoomObjects.Add(new RoomObject("background", Game.Content.Load<Texture2D>("room1/background"), Game.Content.Load<Texture2D>("room1/height/background"), new Vector2(0, 0), new ObjectPosition3D(0, 0, 0, 0, 0, 0), true, true));
            // The four season layers sit at staggered spots along the wall, and useOnWall shows
            // them one by one as cards are pressed in.
            currentRoomObjects.Add(new RoomObject("background_sakura", Game.Content.Load<Texture2D>("room1/background_sakura"), null, new Vector2(550, 520), new ObjectPosition3D(0, 0, 0, 0, 0, 0), true, false));
            currentRoomObjects.Add(new RoomObject("background_himawari", Game.Content.Load<Texture2D>("room1/background_himawari"), null, new Vector2(630, 480), new ObjectPosition3D(0, 0, 0, 0, 0, 0), true, false));
            currentRoomObjects.Add(new RoomObject("background_momiji", Game.Content.Load<Texture2D>("room1/background_momiji"), null, new Vector2(720, 390), new ObjectPosition3D(0, 0, 0, 0, 0, 0), true, false));
            currentRoomObjects.Add(new RoomObject("background_matsu", Game.Content.Load<Texture2D>("room1/background_matsu"), null, new Vector2(810, 290), new ObjectPosition3D(0, 0, 0, 0, 0, 0), true, false));
            currentRoomObjects.Add(new RoomObject("background_floor_matsu", Game.Content.Load<Texture2D>("room1/background_floor_matsu"), null, new Vector2(650, 650), new ObjectPosition3D(0, 0, 0, 0, 0, 0), true, false));
            // All stick layers share one spot; showSticks picks at most one of them, based on
            // eventP2_stickNum and whether the loose stick was taken.
            currentRoomObjects.Add(new RoomObject("background_stick0_take", Game.Content.Load<Texture2D>("room1/background_stick0_take"), null, new Vector2(850, 120), new ObjectPosition3D(0, 0, 0, 0, 0, 0), true, false));
            currentRoomObjects.Add(new RoomObject("background_stick1", Game.Content.Load<Texture2D>("room1/background_stick1"), null, new Vector2(850, 120), new ObjectPosition3D(0, 0, 0, 0, 0, 0), true, false));
            currentRoomObjects.Add(new RoomObject("background_stick1_take", Game.Content.Load<Texture2D>("room1/background_stick1_take"), null, new Vector2(850, 120), new ObjectPosition3D(0, 0, 0, 0, 0, 0), true, false));
            currentRoomObjects.Add(new RoomObject("background_stick2", Game.Content.Load<Texture2D>("room1/background_stick2"), null, new Vector2(850, 120), new ObjectPosition3D(0, 0, 0, 0, 0, 0), true, false));
            currentRoomObjects.Add(new RoomObject("background_stick2_take", Game.Content.Load<Texture2D>("room1/background_stick2_take"), null, new Vector2(850, 120), new ObjectPosition3D(0, 0, 0, 0, 0, 0), true, false));
            currentRoomObjects.Add(new RoomObject("background_stick3", Game.Content.Load<Texture2D>("room1/background_stick3"), null, new Vector2(850, 120), new ObjectPosition3D(0, 0, 0, 0, 0, 0), true, false));
            currentRoomObjects.Add(new RoomObject("background_stick3_take", Game.Content.Load<Texture2D>("room1/background_stick3_take"), null, new Vector2(850, 120), new ObjectPosition3D(0, 0, 0, 0, 0, 0), true, false));
            // husuma_open is shown when the last bar falls. The break layers appear when the stick
            // is used to pry the door and are hidden again when the door opens.
            currentRoomObjects.Add(new RoomObject("background_husuma_open", Game.Content.Load<Texture2D>("room1/background_husuma_open"), null, new Vector2(550, 0), new ObjectPosition3D(0, 0, 0, 0, 0, 0), true, false));
            currentRoomObjects.Add(new RoomObject("background_husuma_break", Game.Content.Load<Texture2D>("room1/background_husuma_break"), Game.Content.Load<Texture2D>("room1/height/background_husuma_break"), new Vector2(550, 0), new ObjectPosition3D(0, 0, 0, 0, 0, 0), true, false));
            currentRoomObjects.Add(new RoomObject("husuma_break_husuma", Game.Content.Load<Texture2D>("room1/husuma_break_husuma"), null, new Vector2(550, 0), new ObjectPosition3D(100, 1, -4, 90, 138, 3), false, false));
            currentRoomObjects.Add(new RoomObject("husuma_break_rankan", Game.Content.Load<Texture2D>("room1/husuma_break_rankan"), null, new Vector2(550, 0), new ObjectPosition3D(9, 142, -10, 194, 54, 10), false, false));
            // The six chabudai layers share this one list of boxes, so they keep the same solid
            // footprint whichever variant showChabudai leaves visible.
            List<ObjectPosition3D> currentFigure3Ds = new List<ObjectPosition3D>();
            currentFigure3Ds.Add(new ObjectPosition3D(54, 0, 46, 88, 42, 89));
            currentRoomObjects.Add(new RoomObject("chabudai", Game.Content.Load<Texture2D>("room1/chabudai"), null, new Vector2(770, 500), currentFigure3Ds, false, true));
            currentRoomObjects.Add(new RoomObject("chabudai_mizusashi_nofood", Game.Content.Load<Texture2D>("room1/chabudai_mizusashi_nofood"), Game.Content.Load<Texture2D>("room1/height/chabudai_mizusashi_nofood"), new Vector2(770, 500), currentFigure3Ds, false, false));
            currentRoomObjects.Add(new RoomObject("chabudai_mizusashi_switch_put", Game.Content.Load<Texture2D>("room1/chabudai_mizusashi_switch_put"), Game.Content.Load<Texture2D>("room1/height/chabudai_mizusashi_switch_put"), new Vector2(770, 500), currentFigure3Ds, false, false));
            currentRoomObjects.Add(new RoomObject("chabudai_nomizusashi_food", Game.Content.Load<Texture2D>("room1/chabudai_nomizusashi_food"), Game.Content.Load<Texture2D>("room1/height/chabudai_nomizusashi_food"), new Vector2(770, 500), currentFigure3Ds, false, false));
            currentRoomObjects.Add(new RoomObject("chabudai_nomizusashi_nofood", Game.Content.Load<Texture2D>("room1/chabudai_nomizusashi_nofood"), Game.Content.Load<Texture2D>("room1/height/chabudai_nomizusashi_nofood"), new Vector2(770, 500), currentFigure3Ds, false, false));
            currentRoomObjects.Add(new RoomObject("chabudai_nomizusashi_switch_put", Game.Content.Load<Texture2D>("room1/chabudai_nomizusashi_switch_put"), Game.Content.Load<Texture2D>("room1/height/chabudai_nomizusashi_switch_put"), new Vector2(770, 500), currentFigure3Ds, false, false));
            // The tokonoma base and its tsubo-moved and box-open variants share one box and spot;
            // each step hides one of them and shows the next.
            currentRoomObjects.Add(new RoomObject("tokonoma", Game.Content.Load<Texture2D>("room1/tokonoma"), null, new Vector2(300, 400), new ObjectPosition3D(0, 0, 200, 200, 13, 100), false, true));
            currentRoomObjects.Add(new RoomObject("tokonoma_tsubo_move", Game.Content.Load<Texture2D>("room1/tokonoma_tsubo_move"), Game.Content.Load<Texture2D>("room1/height/tokonoma_tsubo_move"), new Vector2(300, 400), new ObjectPosition3D(0, 0, 200, 200, 13, 100), false, false));
            currentRoomObjects.Add(new RoomObject("tokonoma_hako_open", Game.Content.Load<Texture2D>("room1/tokonoma_hako_open"), Game.Content.Load<Texture2D>("room1/height/tokonoma_hako_open"), new Vector2(300, 400), new ObjectPosition3D(0, 0, 200, 200, 13, 100), false, false));
            // Hatch layers at (630, 970) take turns: open, then water1 after the first pour,
            // momiji after the second, and nomomiji after the pickup.
            currentRoomObjects.Add(new RoomObject("tokonoma_open", Game.Content.Load<Texture2D>("room1/tokonoma_open"), Game.Content.Load<Texture2D>("room1/height/tokonoma_open"), new Vector2(630, 970), new ObjectPosition3D(0, 0, 0, 0, 0, 0), true, false));
            currentRoomObjects.Add(new RoomObject("tokonoma_water1", Game.Content.Load<Texture2D>("room1/tokonoma_water1"), Game.Content.Load<Texture2D>("room1/height/tokonoma_water1"), new Vector2(630, 970), new ObjectPosition3D(0, 0, 0, 0, 0, 0), true, false));
            currentRoomObjects.Add(new RoomObject("tokonoma_momiji", Game.Content.Load<Texture2D>("room1/tokonoma_momiji"), Game.Content.Load<Texture2D>("room1/height/tokonoma_momiji"), new Vector2(630, 970), new ObjectPosition3D(0, 0, 0, 0, 0, 0), true, false));
            currentRoomObjects.Add(new RoomObject("tokonoma_nomomiji", Game.Content.Load<Texture2D>("room1/tokonoma_nomomiji"), Game.Content.Load<Texture2D>("room1/height/tokonoma_nomomiji"), new Vector2(630, 970), new ObjectPosition3D(0, 0, 0, 0, 0, 0), true, false));
            currentRoomObjects.Add(new RoomObject("tokonoma_nosakura", Game.Content.Load<Texture2D>("room1/tokonoma_nosakura"), null, new Vector2(300, 700), new ObjectPosition3D(0, 0, 0, 0, 0, 0), true, false));
            currentRoomObjects.Add(new RoomObject("tokonoma_tana_notea", Game.Content.Load<Texture2D>("room1/tokonoma_tana_notea"), null, new Vector2(250, 450), new ObjectPosition3D(0, 0, 0, 0, 0, 0), true, false));
            // The tsubo and box layers share one box. tsubo_hako gives way to tsubo_water_lave
            // after the first fill, then hako_notsubo, hako_open and hako_nohimawari follow in
            // turn.
            currentRoomObjects.Add(new RoomObject("tsubo_hako", Game.Content.Load<Texture2D>("room1/tsubo_hako"), null, new Vector2(500, 750), new ObjectPosition3D(77, 13, 230, 56, 71, 42), false, true));
            currentRoomObjects.Add(new RoomObject("tsubo_water_lave", Game.Content.Load<Texture2D>("room1/tsubo_water_lave"), null, new Vector2(500, 750), new ObjectPosition3D(77, 13, 230, 56, 71, 42), false, false));
            currentRoomObjects.Add(new RoomObject("hako_notsubo", Game.Content.Load<Texture2D>("room1/hako_notsubo"), null, new Vector2(500, 750), new ObjectPosition3D(77, 13, 230, 56, 71, 42), false, false));
            currentRoomObjects.Add(new RoomObject("hako_open", Game.Content.Load<Texture2D>("room1/hako_open"), null, new Vector2(500, 750), new ObjectPosition3D(77, 13, 230, 56, 71, 42), false, false));
            currentRoomObjects.Add(new RoomObject("hako_nohimawari", Game.Content.Load<Texture2D>("room1/hako_nohimawari"), null, new Vector2(500, 750), new ObjectPosition3D(77, 13, 230, 56, 71, 42), false, false));
            // The moved tsubo gets its own screen spot and a box shifted to x 156.
            currentRoomObjects.Add(new RoomObject("tsubo_move", Game.Content.Load<Texture2D>("room1/tsubo_move"), null, new Vector2(750, 850), new ObjectPosition3D(156, 13, 198, 43, 71, 42), false, false));
        }
        protected override void _loadTitle()
        {
            //タイトルテキスト表示１文字目
            titleCharTextures.Add(Game.Content.Load<Texture2D>("room1/title/1"));
            // Twelve glyph textures are added one by one, each with a colour of alpha 0 (fully
            // transparent) and position (0, 0). The three lists stay parallel, so a glyph added
            // without its colour and position would shift every later pairing.
            titleCharColors.Add(new Color(255, 255, 255, 0));
            titleCharPoss.Add(new Vector2(0, 0));
            //タイトルテキスト表示２文字目
            titleCharTextures.Add(Game.Content.Load<Texture2D>("room1/title/ma"));
            titleCharColors.Add(new Color(255, 255, 255, 0));
            titleCharPoss.Add(new Vector2(0, 0));
            //タイトルテキスト表示３文字目
            titleCharTextures.Add(Game.Content.Load<Texture2D>("room1/title/yo"));
            titleCharColors.Add(new Color(255, 255, 255, 0));
            titleCharPoss.Add(new Vector2(0, 0));
            //タイトルテキスト表示４文字目
            titleCharTextures.Add(Game.Content.Load<Texture2D>("room1/title/naka"));
            titleCharColors.Add(new Color(255, 255, 255, 0));
            titleCharPoss.Add(new Vector2(0, 0));
            //タイトルテキスト表示５文字目
            titleCharTextures.Add(Game.Content.Load<Texture2D>("room1/title/no"));
            titleCharColors.Add(new Color(255, 255, 255, 0));
            titleCharPoss.Add(new Vector2(0, 0));
            //タイトルテキスト表示６文字目
            titleCharTextures.Add(Game.Content.Load<Texture2D>("room1/title/o"));
            titleCharColors.Add(new Color(255, 255, 255, 0));
            titleCharPoss.Add(new Vector2(0, 0));
            //タイトルテキスト表示７文字目
            titleCharTextures.Add(Game.Content.Load<Texture2D>("room1/title/syoku"));
            titleCharColors.Add(new Color(255, 255, 255, 0));
            titleCharPoss.Add(new Vector2(0, 0));
            //タイトルテキスト表示８文字目
            titleCharTextures.Add(Game.Content.Load<Texture2D>("room1/title/zi"));
            titleCharColors.Add(new Color(255, 255, 255, 0));
            titleCharPoss.Add(new Vector2(0, 0));
            //タイトルテキスト表示９文字目
            titleCharTextures.Add(Game.Content.Load<Texture2D>("room1/title/ha"));
            titleCharColors.Add(new Color(255, 255, 255, 0));
            titleCharPoss.Add(new Vector2(0, 0));
            //タイトルテキスト表示１０文字目
            titleCharTextures.Add(Game.Content.Load<Texture2D>("room1/title/ika"));
            titleCharColors.Add(new Color(255, 255, 255, 0));
            titleCharPoss.Add(new Vector2(0, 0));
            //タイトルテキスト表示１１文字目
            titleCharTextures.Add(Game.Content.Load<Texture2D>("room1/title/ga"));
            titleCharColors.Add(new Color(255, 255, 255, 0));
            titleCharPoss.Add(new Vector2(0, 0));
            //タイトルテキスト表示１２文字目
            titleCharTextures.Add(Game.Content.Load<Texture2D>("room1/title/q"));
            titleCharColors.Add(new Color(255, 255, 255, 0));
            titleCharPoss.Add(new Vector2(0, 0));

            //タイトルテキスト表示
            titleStringTexture = Game.Content.Load<Texture2D>("room1/title/string");
            // The whole title string image also starts at (0, 0).
            titleStringPos = new Vector2(0, 0);

            // The base call runs last, so it sees the filled glyph lists and string texture.
            base._loadTitle();
        }
        protected override void _loadMenu()
        {
            // The menu is handed this stage; _checkEventInItem later reads its SelectedItem.
            currentMenu = new RoomMenu(this);
        }

        #region イベント

        // 主人公の向き（Figure3D.moveのrotationと同じ向き）
        private static float faceFront = (float)Math.PI;            // 襖の方（-z）
        private static float faceBack = 0;                          // 床の間の方（+z）
        private static float faceLeft = (float)(Math.PI * 3 / 2);   // 左の壁（-x）
        private static float faceRight = (float)(Math.PI / 2);      // 右の壁（+x）

        /// <summary>
        /// A balloon event that places the figure at its spot when it begins, so a chain of them
        /// walks the figure from spot to spot. It has the figure: when it ends, the room puts the
        /// figure back to its default and begins drawing it (the opening event included).
        /// </summary>
        private class EventRoom1 : EventSerialBalloonWalk
        {
            private GameStage_Room1 room1;
            private Vector3 position;
            private float rotation;

            public EventRoom1(GameStage_Room1 _room, Vector3 _position, float _rotation, List<Balloon> _balloons)
                : base(_room, _balloons)
            {
                room1 = _room;
                position = _position;
                rotation = _rotation;
                hasFigure = true;
            }

            public override void begin(double msecProgressTime)
            {
                // The figure is moved before base.begin runs, so the balloons open with the figure
                // already at its spot. The balloons' own screen positions were fixed when their
                // list was built.
                room1.currentFigure3D.setPosition(position, rotation);
                base.begin(msecProgressTime);
            }
        }

        // その地点の頭上（SpotsAndSaveの吹き出しと同じ位置の取り方）
        private Vector2 balloonPos(Vector3 pos)
        {
            // Screen point above a 3D spot: the figure's top projected at pos, shifted by
            // getPosDiff of the projected base point, then raised 10 pixels. It is computed when a
            // balloon is built, not when the balloon is shown.
            return currentFigure3D.getScreenPositionTop(pos) + getPosDiff(currentFigure3D.getScreenPosition(pos)) + new Vector2(0, -10);
        }

        // 心の声を順に
        private List<Balloon> thinks(Vector3 pos, params string[] texts)
        {
            // One cloud balloon per text, in order. Width is the longest line in characters and
            // height is the line count, so a text with lines of 2 and 3 characters gives width 3
            // and height 2. Every balloon in the list shares the same screen point.
            return texts.Select(text => (Balloon)new BalloonCloud(balloonPos(pos), text.Split('\n').Max(line => line.Length), text.Split('\n').Length, text, Game)).ToList();
        }

        // 入手などの説明
        private List<Balloon> exp(Vector3 pos, string text)
        {
            // A single explanation balloon of one line whose width is the whole text length in
            // characters, so any line break in the text would still count toward that width.
            return new List<Balloon> { new BalloonExp(balloonPos(pos), text.Length, 1, text, Game) };
        }

        /// <summary>
        /// Queues an EventRoom1, which first sets the figure to pos and rot and then plays the
        /// balloons.
        /// </summary>
        private void addEvent(Vector3 pos, float rot, List<Balloon> balloons)
        {
            currentEvents.Add(new EventRoom1(this, pos, rot, balloons));
        }

        /// <summary>
        /// Queues the balloons without moving the figure; this is used for follow-up lines and for
        /// remarks where the figure already stands.
        /// </summary>
        private void addEvent(List<Balloon> balloons)
        {
            currentEvents.Add(new EventSerialBalloonWalk(this, balloons));
        }

        /// <summary>
        /// One remark where the figure stands: the first one once, then the other.
        /// </summary>
        private void remark(ref bool isChecked, string first, string again)
        {
            // The text is chosen before the flag is set, so the first call shows first and every
            // later call shows again.
            addEvent(thinks(currentFigure3D.Position3D.toVector3(), isChecked ? again : first));
            isChecked = true;
        }

        private void remarkAt(Vector3 pos, float rot, ref bool isChecked, string first, string again)
        {
            // Same as remark, but the figure is first placed at pos facing rot, and the balloons
            // sit above pos.
            addEvent(pos, rot, thinks(pos, isChecked ? again : first));
            isChecked = true;
        }

        private void applyWalkRects()
        {
            // Two empty lists go to getWalkRects, and the same lists then go to setWalkRects. This
            // is called after each step that changes the floor: the switch, the moved tsubo, the
            // opened box and the opened door.
            List<Rectangle> rects = new List<Rectangle>();
            List<int> heights = new List<int>();
            getWalkRects(rects, heights);
            setWalkRects(rects, heights);
        }

        // 襖の棒：残りの本数と、外れた棒を取ったかどうか
        private void showSticks()
        {
            // The loop covers only 0 to 3, so at four bars no stick layer is touched. For each
            // count, the _take layer shows when the loose stick was picked up and the plain layer
            // when it was not. After the second card with the stick taken, only
            // background_stick2_take is visible.
            for (int n = 0; n <= 3; n++)
            {
                setVisible("background_stick" + n + "_take", eventP2_stickGet && eventP2_stickNum == n);
                setVisible("background_stick" + n, !eventP2_stickGet && eventP2_stickNum == n);
            }
        }

        // ちゃぶ台：水差しの有無と、ご飯・スイッチの状態
        private void showChabudai()
        {
            // The name is built from two parts: whether the container was taken, then whether the
            // food is still there, the switch was pressed, or neither. For example, taken, eaten
            // and switch not pressed gives chabudai_nomizusashi_nofood.
            string name = "chabudai" + (eventP2_mizusashiGet ? "_nomizusashi" : "_mizusashi")
                + (!eventP2_foodEat ? "_food" : eventP2_switchPush ? "_switch_put" : "_nofood");
            // No layer carries the name of the untouched state; the base chabudai image plays that
            // role.
            if (name.Equals("chabudai_mizusashi_food"))
            {
                name = "chabudai";
            }
            // Every variant is set each time, so exactly one of the six stays visible and the
            // previous one is always hidden.
            foreach (string chabudai in new string[] { "chabudai", "chabudai_mizusashi_nofood", "chabudai_mizusashi_switch_put",
                "chabudai_nomizusashi_food", "chabudai_nomizusashi_nofood", "chabudai_nomizusashi_switch_put" })
            {
                setVisible(chabudai, chabudai.Equals(name));
            }
        }

        // 水差しの中身
        private void setMizusashiWater(bool water)
        {
            // The item is renamed first, because the texture and description calls then find it by
            // its new name. Filling maps the empty name to the water name, and emptying maps it
            // back.
            string from = water ? mizusashiNowaterName : mizusashiWaterName;
            string to = water ? mizusashiWaterName : mizusashiNowaterName;
            haveWater = water;
            changeItemName(from, to);
            changeItemTexture(to, water ? "room1/item/mizusashi_water" : "room1/item/mizusashi");
            changeItemExp(to, water ? "水がたっぷり入っている。" : "空っぽの水差し。何か汲めそう。");
        }

        /// <summary>
        /// Queues three opening thoughts with the figure placed at initEventPos facing the tokonoma
        /// side, and returns true.
        /// </summary>
        protected override bool _setInitEvent()
        {
            addEvent(initEventPos, faceBack, thinks(initEventPos, "……ここは、どこ？", "いつの間にか知らない部屋にいる。", "とにかく、部屋を調べてみよう。"));
            return true;
        }

        /// <summary>
        /// One else-if chain keyed on where the figure stands. The first matching spot wins, so
        /// order matters wherever spots or guards overlap. Each branch queues events and updates
        /// flags; the method returns true when a branch ran and false when the figure stands at no
        /// known spot.
        /// </summary>
        protected override bool _checkEventInWalk()
        {
            // Only the P1 distinction is needed; P2 and P3 share every branch below.
            bool isP1 = currentPhase == phase_room1.P1_checkClosed;
            // In P1 both the door and stick spots lead to the same two-step scene. That scene is
            // the only place the phase leaves P1, so every other check in P1 only gives a remark.
            if (isP1 && (isInHusumaPos() || isInStickPos()))
            {
                // 襖を調べる：開かない。棒がつっかえている
                addEvent(P1_checkHusumaClosed_initPos, faceFront, thinks(P1_checkHusumaClosed_initPos, "ここから出られるかな…", "……開かない。"));
                addEvent(P1_checkHusumaClosed_husumaCheckPos, faceFront, thinks(P1_checkHusumaClosed_husumaCheckPos, "棒がつっかえている。", "何とかして外せないかな。"));
                eventP1_husumaCheck = true;
                // From now on, door and stick checks take the later branches below.
                currentPhase = phase_room1.P2_openHusuma;
            }
            else if (isInHusumaPos())
            {
                // Once _checkEventInTime has opened the door, this spot only remarks. Until then
                // the repeat text reports the bars left; after two cards, for example, it says
                // two.
                if (eventP2_husumaOpen)
                    addEvent(thinks(currentFigure3D.Position3D.toVector3(), "襖が開いている。外へ出られそう。"));
                else
                    remarkAt(checkEventInWalk_P2_husumaCheck_Pos, faceFront, ref eventP2_husumaCheck, "棒がつっかえていて開かない。", "棒はあと" + eventP2_stickNum + "本。");
            }
            else if (isInStickPos())
            {
                // Three stick states: already taken; all four bars still in because no card has
                // been used; or at least one bar fallen and not yet taken, which hands the stick
                // over once.
                if (eventP2_stickGet)
                    remarkAt(checkEventInWalk_P2_stickCheck_Pos, faceFront, ref eventP2_stickCheck_postGet, "残りの棒も、灯りをともせば外れそう。", "棒はあと" + eventP2_stickNum + "本。");
                else if (eventP2_stickNum == 4)
                    remarkAt(checkEventInWalk_P2_stickCheck_Pos, faceFront, ref eventP2_stickCheck_preGet, "棒がしっかりはまっている。", "びくともしない。");
                else
                {
                    // 灯りで外れた棒を拾う
                    eventP2_stickGet = true;
                    // Picking up the stick also makes showSticks swap to the _take layer for the
                    // current bar count.
                    haveStick = true;
                    addItem(stickName, "room1/item/stick", "襖から外れた長い棒。");
                    showSticks();
                    addEvent(checkEventInWalk_P2_stickGet_Pos, faceFront, thinks(checkEventInWalk_P2_stickGet_Pos, "外れた棒が落ちている。"));
                    addEvent(exp(checkEventInWalk_P2_stickGet_Pos, stickName + "を入手した"));
                }
            }
            else if (isInSakuraWallPos())
                checkWall(sakuraName, checkEventInWalk_P2_sakuraWallCheck_Pos, ref eventP1_sakuraWallCheck, ref eventP2_sakuraWallCheck_preUse, eventP2_sakuraWallUse, ref eventP2_sakuraWallCheck_postUse);
            else if (isInHimawariWallPos())
                checkWall(himawariName, checkEventInWalk_P2_himawariWallCheck_Pos, ref eventP1_himawariWallCheck, ref eventP2_himawariWallCheck_preUse, eventP2_himawariWallUse, ref eventP2_himawariWallCheck_postUse);
            else if (isInMomijiWallPos())
                checkWall(momiziName, checkEventInWalk_P2_momijiWallCheck_Pos, ref eventP1_momijiWallCheck, ref eventP2_momiziWallCheck_preUse, eventP2_momiziWallUse, ref eventP2_momiziWallCheck_postUse);
            else if (isInMatsuWallPos())
                checkWall(matsuName, checkEventInWalk_P2_matsuWallCheck_Pos, ref eventP1_matsuWallCheck, ref eventP2_matsuWallCheck_preUse, eventP2_matsuWallUse, ref eventP2_matsuWallCheck_postUse);
            else if (isInRightWallPos())
                remarkAt(checkEventInWalk_P2_rightWallCheck_Pos, faceRight, ref eventP2_rightWallCheck, "右の壁。何もない。", "ただの壁だ。");
            else if (!eventP2_mizusashiGet && isInMizusashiPos())
            {
                // The container can only be taken after P1. Once eventP2_mizusashiGet is set, this
                // branch's guard fails, and a check at the same spot falls through to the later
                // branches.
                if (isP1)
                    remark(ref eventP1_mizusashiCheck, "水差しがある。空っぽだ。", "空っぽの水差し。");
                else
                {
                    eventP2_mizusashiGet = true;
                    haveMizusashi = true;
                    // The container is added under the empty name, which is the name
                    // _checkEventInItem expects for drawing water.
                    addItem(mizusashiNowaterName, "room1/item/mizusashi", "空っぽの水差し。何か汲めそう。");
                    showChabudai();
                    addEvent(exp(currentFigure3D.Position3D.toVector3(), mizusashiNowaterName + "を入手した"));
                }
            }
            else if (!eventP2_foodEat && isInFoodPos())
            {
                // In P2 the food takes two checks: the first only remarks and sets
                // eventP2_foodCheck, the second eats.
                if (isP1)
                    remark(ref eventP1_foodCheck, "おいしそうなご飯がある。", "…勝手に食べていいのかな。");
                else if (!eventP2_foodCheck)
                {
                    eventP2_foodCheck = true;
                    addEvent(thinks(currentFigure3D.Position3D.toVector3(), "まだ温かいご飯。"));
                }
                else
                {
                    // ご飯を食べると、お皿の下から松が出てくる
                    eventP2_foodEat = true;
                    // Eating hands over the matsu card and reveals the floor layer; showChabudai
                    // then moves to the no-food chabudai variant.
                    haveMatsu = true;
                    addItem(matsuName, "room1/item/matsu", "松の絵の札。");
                    setVisible("background_floor_matsu", true);
                    showChabudai();
                    addEvent(checkEventInWalk_P2_foodEat_pos, faceLeft, thinks(checkEventInWalk_P2_foodEat_pos, "…いただきます。", "お皿の下に何かある。"));
                    addEvent(exp(checkEventInWalk_P2_foodEat_pos, matsuName + "を入手した"));
                }
            }
            else if (eventP2_foodEat && !eventP2_switchPush && isInSwitchPos())
            {
                // スイッチで床の間の戸が開く
                eventP2_switchPush = true;
                // The switch needs the food eaten and can be pressed once. It is the only place
                // the tokonoma hatch opens, and walk rects are reapplied afterwards.
                eventP2_tokonomaHutaOpen = true;
                setVisible("tokonoma_open", true);
                showChabudai();
                applyWalkRects();
                addEvent(checkEventInWalk_P2_switchPush_pos, faceBack, thinks(checkEventInWalk_P2_switchPush_pos, "ご飯の下にスイッチが…", "えいっ。"));
                addEvent(exp(checkEventInWalk_P2_switchPush_pos, "床の間の方で音がした"));
            }
            else if (eventP2_foodEat && isInFoodEatedPos())
                addEvent(thinks(currentFigure3D.Position3D.toVector3(), "ごちそうさまでした。"));
            else if (isInTeaPos())
                checkTea(isP1);
            else if (isInHakoTsuboPos())
                checkHakoTsubo(isP1);
            else if (eventP2_tsuboMove && isInTsuboMovePos())
                remark(ref eventP2_tsuboCheck_postMove, "どかした壺。まだ水が残っている。", "壺の水は汲めそう。");
            else if (isInTokonomaHutaPos())
                checkTokonomaHuta();
            else if (isInOutsidePos())
            {
                // Three outside texts: one for P1, one for P2 before the stick has reached the
                // branch, and one for after.
                if (isP1)
                    remark(ref eventP1_outsideCheck, "窓の外に桜の木が見える。", "外には出られない。");
                else if (!eventP2_outsideGet)
                    remark(ref eventP2_outsideCheck_preGet, "桜の枝…手が届かない。", "何か長いものがあれば…");
                else
                    remark(ref eventP2_outsideCheck_postGet, "外は真っ暗だ。", "外には出られない。");
            }
            else
            {
                // No spot matched, so the caller gets false and nothing is queued.
                return false;
            }
            return true;
        }

        // 四季の灯りの壁
        private void checkWall(string season, Vector3 checkPos, ref bool p1Check, ref bool preUse, bool use, ref bool postUse)
        {
            // Text comes in stages: P1 remarks per wall, then the shared intro once on the first
            // P2 look at any wall (eventP2_wallCheck is common to all four), then recess remarks
            // until the card is used, then lit-wall remarks. use is passed by value because it is
            // only read here, while the others are ref so their first-or-repeat state sticks.
            if (currentPhase == phase_room1.P1_checkClosed)
                remark(ref p1Check, season + "の絵の壁が、ぼんやり光っている。", season + "の壁…きれい。");
            else if (!eventP2_wallCheck)
            {
                eventP2_wallCheck = true;
                addEvent(checkPos, faceLeft, thinks(checkPos, "四つの壁に、四季の絵…", "どの壁にも、くぼみがある。"));
            }
            else if (!use)
                remarkAt(checkPos, faceLeft, ref preUse, season + "の形のくぼみがある。", "何かはめられそう。");
            else
                remarkAt(checkPos, faceLeft, ref postUse, season + "の壁が明るく光っている。", season + "の灯り。");
        }

        // お茶：何度か調べると、湯のみの下から鍵
        private void checkTea(bool isP1)
        {
            // All tea remarks share one spot; the key scene walks through its own three spots.
            Vector3 pos = checkEventInWalk_P2_teaCheck_preGet2_Pos;
            if (isP1)
                remark(ref eventP1_teaCheck, "棚にお茶が置いてある。", "湯気が立っている…");
            else if (eventP2_teaCheckNum < 2)
            {
                // The first two P2 checks each bump the counter and choose their text from it:
                // count 1 shows the first thought, count 2 the second.
                eventP2_teaCheckNum++;
                addEvent(pos, faceLeft, thinks(pos, eventP2_teaCheckNum == 1 ? "まだ温かいお茶。誰がいれたんだろう。" : "湯のみの底に何か見える…"));
            }
            else if (!eventP2_getKey)
            {
                // The third check brings the count to 3, hands over the key once and shows the
                // empty shelf; later checks only say the tea is gone.
                eventP2_teaCheckNum++;
                eventP2_getKey = true;
                haveKey = true;
                addItem(keyName, "room1/item/key", "古い小さな鍵。");
                setVisible("tokonoma_tana_notea", true);
                addEvent(checkEventInWalk_P2_teaCheck_keyGet_Pos1, faceLeft, thinks(checkEventInWalk_P2_teaCheck_keyGet_Pos1, "お茶を飲み干すと…"));
                addEvent(checkEventInWalk_P2_teaCheck_keyGet_Pos2, faceBack, thinks(checkEventInWalk_P2_teaCheck_keyGet_Pos2, "湯のみの底に、鍵がくっついていた。"));
                addEvent(checkEventInWalk_P2_teaCheck_keyGet_Pos3, faceBack, exp(checkEventInWalk_P2_teaCheck_keyGet_Pos3, keyName + "を入手した"));
            }
            else
                addEvent(pos, faceLeft, thinks(pos, "もうお茶はない。"));
        }

        // 箱の上の壺：水を汲むと軽くなって動かせる。その下の箱は鍵で開く
        private void checkHakoTsubo(bool isP1)
        {
            // Steps in order: P1 remark; unmoved and unfilled it is too heavy; filled but unmoved,
            // this check moves it; moved but locked, the box remarks; unlocked, the himawari card
            // is handed over once; after that, empty-box remarks.
            if (isP1)
                remark(ref eventP1_tsuboCheck, "大きな壺。水がいっぱい入っている。", "重そうな壺。");
            else if (!eventP2_tsuboMove && !eventP2_tsuboUseMizusashi)
                remarkAt(checkEventInWalk_P2_hako_Pos, faceBack, ref eventP2_tsuboCheck_preUse, "水がいっぱいで重い…", "重くて動かせない。");
            else if (!eventP2_tsuboMove)
            {
                // Moving hides the full tsubo, shows the bare box and the moved tsubo, swaps the
                // tokonoma base for its tsubo-moved variant, and reapplies walk rects.
                eventP2_tsuboMove = true;
                setVisible("tsubo_water_lave", false);
                setVisible("hako_notsubo", true);
                setVisible("tsubo_move", true);
                setVisible("tokonoma", false);
                setVisible("tokonoma_tsubo_move", true);
                applyWalkRects();
                addEvent(checkEventInItem_P2_tsubo_useMizusashi_Pos, faceBack, thinks(checkEventInItem_P2_tsubo_useMizusashi_Pos, "水を汲んだら軽くなった。", "よいしょ…壺をどかした。"));
            }
            else if (!eventP2_hakoUseKey)
                remarkAt(checkEventInWalk_P2_hako_Pos, faceBack, ref eventP2_hakoCheck_preUse, "壺の下に箱があった。", "鍵がかかっている。");
            else if (!eventP2_hakoGetHimawari)
            {
                // The card comes out of the open box once, and the box layer switches to the empty
                // variant.
                eventP2_hakoGetHimawari = true;
                haveHimawari = true;
                addItem(himawariName, "room1/item/himawari", "ひまわりの絵の札。");
                setVisible("hako_open", false);
                setVisible("hako_nohimawari", true);
                addEvent(checkEventInWalk_P2_hako_himawariGet_Pos, faceFront, exp(checkEventInWalk_P2_hako_himawariGet_Pos, himawariName + "を入手した"));
            }
            else
                remarkAt(checkEventInWalk_P2_hako_Pos, faceBack, ref eventP2_hakoCheck_postGet, "箱はもう空っぽ。", "何も入っていない。");
        }

        // 床の間の戸：スイッチで開き、水を二度注ぐと紅葉が浮かぶ
        private void checkTokonomaHuta()
        {
            Vector3 pos = checkEventInWalk_P2_tokonomaHuta_Pos;
            // Before the switch, the remark uses the P1 flag in any phase, so its first text shows
            // only once across both phases.
            if (!eventP2_tokonomaHutaOpen)
                remark(ref eventP1_tokonomaHutaCheck, "床の間の床に四角い切れ目がある。", "開きそうにない。");
            else if (!eventP2_tokonomaHuta_useMizusashi2)
                remarkAt(pos, faceBack, ref eventP2_tokonomaHutaCheck_preGet, "深い穴…底に何かある。", "手が届かない。水でも入れれば…");
            else if (!eventP2_tokonomaHutaGetMomizi)
            {
                // After the second pour the momiji card is handed over once, and the hatch layer
                // changes to the empty one.
                eventP2_tokonomaHutaGetMomizi = true;
                haveMomiji = true;
                addItem(momiziName, "room1/item/momiji", "紅葉の絵の札。");
                setVisible("tokonoma_momiji", false);
                setVisible("tokonoma_nomomiji", true);
                addEvent(pos, faceBack, exp(pos, momiziName + "を入手した"));
            }
            else
                remarkAt(pos, faceBack, ref eventP2_tokonomaHutaCheck_postGet, "もう何もない。", "水が張ってある。");
        }

        /// <summary>
        /// The door gives way by itself once the last bar has fallen.
        /// </summary>
        protected override bool _checkEventInTime()
        {
            // Fires once: the phase must be P2_openHusuma, all four bars must be gone and the door
            // not yet open. It moves the phase to P3, shows the open door, hides all three break
            // layers whether or not the stick was used on the door, and reapplies walk rects.
            if (currentPhase == phase_room1.P2_openHusuma && eventP2_stickNum == 0 && !eventP2_husumaOpen)
            {
                eventP2_husumaOpen = true;
                currentPhase = phase_room1.P3_openedHusuma;
                setVisible("background_husuma_open", true);
                setVisible("background_husuma_break", false);
                setVisible("husuma_break_husuma", false);
                setVisible("husuma_break_rankan", false);
                applyWalkRects();
                addEvent(checkEventInWalk_P2_openHusuma_Pos, faceFront, exp(checkEventInWalk_P2_openHusuma_Pos, "最後の棒が外れ、襖が開いた！"));
                addEvent(thinks(checkEventInWalk_P2_openHusuma_Pos, "やっと外に出られる…"));
                return true;
            }
            // Returns false on every other call, so the caller knows nothing was queued.
            return false;
        }

        /// <summary>
        /// The item chosen in the menu, used on what the figure faces.
        /// </summary>
        protected override bool _checkEventInItem()
        {
            // The menu selection is matched by item name. Each branch also needs the matching have
            // flag and the right spot, and the first match wins; false means the item has no use
            // here.
            string item = currentMenu.SelectedItem;
            // Each card fits only its own wall; useOnWall clears the have flag, so a card can be
            // pressed in once.
            if (item.Equals(sakuraName) && haveSakura && isInSakuraWallPos())
                useOnWall(sakuraName, checkEventInItem_P2_sakuraWallUse_Pos, ref eventP2_sakuraWallUse, ref haveSakura, "background_sakura");
            else if (item.Equals(himawariName) && haveHimawari && isInHimawariWallPos())
                useOnWall(himawariName, checkEventInItem_P2_himawariWallUse_Pos, ref eventP2_himawariWallUse, ref haveHimawari, "background_himawari");
            else if (item.Equals(momiziName) && haveMomiji && isInMomijiWallPos())
                useOnWall(momiziName, checkEventInItem_P2_momijiWallUse_Pos, ref eventP2_momiziWallUse, ref haveMomiji, "background_momiji");
            else if (item.Equals(matsuName) && haveMatsu && isInMatsuWallPos())
                useOnWall(matsuName, checkEventInItem_P2_matsuWallUse_Pos, ref eventP2_matsuWallUse, ref haveMatsu, "background_matsu");
            else if (item.Equals(stickName) && haveStick && !eventP2_husumaOpen && (isInHusumaPos() || isInStickPos()))
            {
                // 棒が残っているうちにこじ開けると、襖が破れるだけ
                setVisible("background_husuma_break", true);
                // Prying with the stick while bars remain changes no flag and only shows the
                // broken layers, so it can be repeated with the same result.
                setVisible("husuma_break_husuma", true);
                setVisible("husuma_break_rankan", true);
                addEvent(checkEventInWalk_P2_openHusuma_break_Pos, faceFront, thinks(checkEventInWalk_P2_openHusuma_break_Pos, "この棒でこじ開けて…えいっ！"));
                addEvent(exp(checkEventInWalk_P2_openHusuma_break_Pos, "バキッ…襖が破れてしまった"));
                addEvent(thinks(checkEventInWalk_P2_openHusuma_break_Pos, "棒がつっかえていて、まだ開かない…"));
            }
            else if (item.Equals(stickName) && haveStick && !eventP2_outsideGet && isInOutsidePos())
            {
                // The stick is kept after reaching the branch; only the sakura card is added.
                eventP2_outsideGet = true;
                haveSakura = true;
                addItem(sakuraName, "room1/item/sakura", "桜の絵の札。");
                setVisible("tokonoma_nosakura", true);
                addEvent(getBalloonInOutsideGetP2_1());
                addEvent(getBalloonInOutsideGetP2_2());
                addEvent(getBalloonInOutsideGetP2_3());
            }
            else if (item.Equals(mizusashiNowaterName) && haveMizusashi && !haveWater
                && (!eventP2_tsuboMove && isInHakoTsuboPos() || eventP2_tsuboMove && isInTsuboMovePos()))
            {
                // 壺の水を汲む。壺は軽くなる
                setMizusashiWater(true);
                // This branch matches only the empty name, so a full container cannot be refilled.
                // Its spot test reads as (not moved and at the tsubo on the box) or (moved and at
                // the moved tsubo), because && binds before ||. Only the first fill swaps the
                // tsubo layer and sets the flag that lets it be moved; later fills just refill.
                if (!eventP2_tsuboUseMizusashi)
                {
                    eventP2_tsuboUseMizusashi = true;
                    setVisible("tsubo_hako", false);
                    setVisible("tsubo_water_lave", true);
                }
                addEvent(checkEventInItem_P2_tsubo_useMizusashi_Pos, faceBack, exp(checkEventInItem_P2_tsubo_useMizusashi_Pos, "壺の水を汲んだ"));
            }
            else if (item.Equals(keyName) && haveKey && eventP2_tsuboMove && !eventP2_hakoUseKey && isInHakoTsuboPos())
            {
                // The key works only after the tsubo has moved. It is consumed, the box and
                // tokonoma layers switch to their open variants, and walk rects are reapplied.
                eventP2_hakoUseKey = true;
                haveKey = false;
                removeItem(keyName);
                setVisible("hako_notsubo", false);
                setVisible("hako_open", true);
                setVisible("tokonoma_tsubo_move", false);
                setVisible("tokonoma_hako_open", true);
                applyWalkRects();
                addEvent(checkEventInItem_P2_hako_useKey_Pos, faceBack, getBalloonInHako_useKeyP2_1());
                addEvent(getBalloonInHako_useKeyP2_2());
            }
            else if (item.Equals(mizusashiWaterName) && haveWater && eventP2_tokonomaHutaOpen && !eventP2_tokonomaHuta_useMizusashi2 && isInTokonomaHutaPos())
            {
                // The branch needs the water name, the open hatch and fewer than two pours. Each
                // pour empties the container, so the second pour needs a refill from the tsubo in
                // between.
                Vector3 pos = checkEventInWalk_P2_tokonomaHuta_UseMizusashi_Pos;
                setMizusashiWater(false);
                if (!eventP2_tokonomaHuta_useMizusashi1)
                {
                    // The first pour only changes the hatch to the water1 layer.
                    eventP2_tokonomaHuta_useMizusashi1 = true;
                    setVisible("tokonoma_open", false);
                    setVisible("tokonoma_water1", true);
                    addEvent(pos, faceLeft, getBalloonInTokonomaHuta_useMizusashi1P2_1());
                    addEvent(thinks(pos, "まだ足りないみたい…"));
                }
                else
                {
                    // The second pour shows the card in the hatch; checkTokonomaHuta hands it over
                    // on the next check.
                    eventP2_tokonomaHuta_useMizusashi2 = true;
                    setVisible("tokonoma_water1", false);
                    setVisible("tokonoma_momiji", true);
                    addEvent(pos, faceLeft, getBalloonInTokonomaHuta_useMizusashi2P2_1());
                    addEvent(getBalloonInTokonomaHuta_useMizusashi2P2_2());
                }
            }
            else
            {
                return false;
            }
            return true;
        }

        // 季節の札を壁のくぼみにはめると灯りがともり、襖の棒が一本外れる
        private void useOnWall(string item, Vector3 pos, ref bool use, ref bool have, string backgroundName)
        {
            // Effects in order: mark the wall used, drop the card from the inventory, lower the
            // bar count, light the wall, refresh the sticks. Each of the four cards is handed out
            // once and consumed once, so the count goes 4, 3, 2, 1, 0 and no lower, and at 0
            // _checkEventInTime opens the door. For example, the third card leaves one bar, and
            // showSticks shows background_stick1 or its _take layer.
            use = true;
            have = false;
            removeItem(item);
            eventP2_stickNum--;
            setVisible(backgroundName, true);
            showSticks();
            addEvent(pos, faceLeft, thinks(pos, item + "をくぼみにはめてみた。"));
            addEvent(exp(pos, "ガタン…襖の棒が一本外れた"));
        }

        #endregion
    }
}
