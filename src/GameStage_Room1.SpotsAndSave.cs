/*
 * Supplies the room-1 stage's event speech balloons, the blocked-spot tests, the walkable floor
 * layout and the saving and loading of its progress flags. The balloon builders place their text
 * either relative to the current figure or at a fixed screen point, and return the balloons as a
 * list in the order they were added. Each isIn test pairs a fixed floor rectangle with a footprint
 * taken from the figure's sizeX and leaves the decision to isCross. The static constructor fills
 * the shared item names, walk-rectangle tables and event positions once, and getWalkRects later
 * picks among those tables using the current event flags. _save and _load write and read the same
 * fixed sequence of lines, so their order must match exactly.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MayonakaMayoiga
{
    public partial class GameStage_Room1 : GameStage_Room
    {
        /// <summary>
        /// _save stores the phase as its integer value and _load casts that integer back, so
        /// inserting or reordering members changes the meaning of existing save data.
        /// </summary>
        private enum phase_room1
        {
            P1_checkClosed,     // P1のプレイヤーが襖を調べている
            P2_openHusuma,      // Xにやって来たP2のプレイヤーが襖を開けられる
            P3_openedHusuma,    // 襖を開けられた後
        }

        #region 拡張したイベントのメッセージの生成

        //  箱を鍵で開ける
        protected List<Balloon> getBalloonInHako_useKeyP2_1()
        {
            List<Balloon> list = new List<Balloon>();
            // The anchor is the on-screen top of the figure at the key-use spot, shifted by
            // getPosDiff of that spot's screen position, then 10 pixels up; both balloons below
            // share this anchor and are added in sequence.
            Vector2 basePos = currentFigure3D.getScreenPositionTop(checkEventInItem_P2_hako_useKey_Pos) + getPosDiff(currentFigure3D.getScreenPosition(checkEventInItem_P2_hako_useKey_Pos)) + new Vector2(0, -10);
            list.Add(new BalloonCloud(basePos, 10, 3, "うふふ。\n何かいいものが入っているでしょうか", Game));
            list.Add(new BalloonCloud(basePos, 5, 1, "・・・えい", Game));
            return list;
        }

        //  箱を鍵で開ける
        protected List<Balloon> getBalloonInHako_useKeyP2_2()
        {
            List<Balloon> list = new List<Balloon>();
            // This is a fixed screen point that does not depend on the figure, so the follow-up
            // line appears in the same place wherever the figure stands.
            Vector2 basePos = new Vector2(600, 200);
            list.Add(new BalloonCloud(basePos, 8, 2, "おっ。\nこれは・・・！？", Game));
            return list;
        }

        // 外にあるものを取る
        protected List<Balloon> getBalloonInOutsideGetP2_1()
        {
            List<Balloon> list = new List<Balloon>();
            // Uses the figure's current display top rather than a stored event position, raised by
            // 10 pixels.
            Vector2 basePos = currentFigure3D.DisplayPositionTop + new Vector2(0, -10);
            list.Add(new BalloonCloud(basePos, 11, 1, "これで届くかな・・・？", Game));
            return list;
        }

        // 外にあるものを取る
        protected List<Balloon> getBalloonInOutsideGetP2_2()
        {
            List<Balloon> list = new List<Balloon>();
            // A fixed screen point, independent of where the figure is.
            Vector2 basePos = new Vector2(300, 200);
            list.Add(new BalloonCloud(basePos, 3, 1, "えぃっ", Game));
            return list;
        }

        // 外にあるものを取る
        protected List<Balloon> getBalloonInOutsideGetP2_3()
        {
            List<Balloon> list = new List<Balloon>();
            // Offset 20 to the right as well as 10 up from the display top; unlike the other
            // builders in this file, it creates a BalloonExp rather than a BalloonCloud.
            Vector2 basePos = currentFigure3D.DisplayPositionTop + new Vector2(20, -10);
            list.Add(new BalloonExp(basePos, 6, 1, "桜を入手した", Game));
            return list;
        }

        protected List<Balloon> getBalloonInTokonomaHuta_useMizusashi1P2_1()
        {
            List<Balloon> list = new List<Balloon>();
            // Same anchoring scheme as the key-use balloon, but computed from the position of the
            // mizusashi use at the tokonoma lid.
            Vector2 basePos = currentFigure3D.getScreenPositionTop(checkEventInWalk_P2_tokonomaHuta_UseMizusashi_Pos) + getPosDiff(currentFigure3D.getScreenPosition(checkEventInWalk_P2_tokonomaHuta_UseMizusashi_Pos)) + new Vector2(0, -10);
            list.Add(new BalloonCloud(basePos, 9, 1, "・・・いいのかな？", Game));
            // A BalloonBlank follows the text as the second entry of the list.
            list.Add(new BalloonBlank(Game));
            return list;
        }

        protected List<Balloon> getBalloonInTokonomaHuta_useMizusashi2P2_1()
        {
            // The list holds only a BalloonBlank, with no text balloon.
            List<Balloon> list = new List<Balloon>
            {
                new BalloonBlank(Game)
            };
            return list;
        }

        protected List<Balloon> getBalloonInTokonomaHuta_useMizusashi2P2_2()
        {
            List<Balloon> list = new List<Balloon>();
            // A fixed screen point, not tied to the figure.
            Vector2 basePos = new Vector2(550, 500);
            list.Add(new BalloonCloud(basePos, 6, 2, "おっ。\nこれは・・？", Game));
            return list;
        }

        #endregion 拡張したイベントのメッセージの生成

        #region 入ってはいけないところを定義

        // 襖のところに入ろうとしている
        protected bool isInHusumaPos()
        {
            // The husuma strip uses the same last three numbers as the stick strip below; only the
            // first value differs, 100 here against 10 there.
            DoubleRectangle rect = new DoubleRectangle(100, -4, 90, 4);
            // The footprint passed to isCross is twice the figure's sizeX; isCross alone decides
            // how that size is compared with the rectangle.
            double jikiSize = currentFigure3D.Position3D.sizeX * 2;
            return isCross(rect, jikiSize);
        }

        protected bool isInStickPos()
        {
            // Its first and third values, 10 and 90, match those of the entrance walk rectangle
            // (10, -50, 90, 50) defined in the static constructor.
            DoubleRectangle rect = new DoubleRectangle(10, -4, 90, 4);
            double jikiSize = currentFigure3D.Position3D.sizeX * 2;
            return isCross(rect, jikiSize);
        }

        // 桜の照明の壁に入ろうとしている
        protected bool isInSakuraWallPos()
        {
            // The four lighting-wall tests all use a 3-by-31 shape at -2; their second values of
            // 155, 108, 61 and 14 are 47 apart.
            DoubleRectangle rect = new DoubleRectangle(-2, 155, 3, 31);
            double jikiSize = currentFigure3D.Position3D.sizeX * 2;
            return isCross(rect, jikiSize);
        }

        // ひまわりの照明の壁に入ろうとしている
        protected bool isInHimawariWallPos()
        {
            DoubleRectangle rect = new DoubleRectangle(-2, 108, 3, 31);
            double jikiSize = currentFigure3D.Position3D.sizeX * 2;
            return isCross(rect, jikiSize);
        }

        // 紅葉の照明の壁に入ろうとしている
        protected bool isInMomijiWallPos()
        {
            DoubleRectangle rect = new DoubleRectangle(-2, 61, 3, 31);
            double jikiSize = currentFigure3D.Position3D.sizeX * 2;
            return isCross(rect, jikiSize);
        }

        // 松の照明の壁に入ろうとしている
        protected bool isInMatsuWallPos()
        {
            DoubleRectangle rect = new DoubleRectangle(-2, 14, 3, 31);
            double jikiSize = currentFigure3D.Position3D.sizeX * 2;
            return isCross(rect, jikiSize);
        }

        // 水差しに入ろうとしている
        protected bool isInMizusashiPos()
        {
            DoubleRectangle rect = new DoubleRectangle(72, 97, 21, 21);
            // Uses 2.5 times sizeX instead of the 2 used by most tests here, so a larger footprint
            // reaches isCross for this spot.
            double jikiSize = currentFigure3D.Position3D.sizeX * 2.5;
            return isCross(rect, jikiSize);
        }

        // 食べ物に入ろうとしている
        protected bool isInFoodPos()
        {
            DoubleRectangle rect = new DoubleRectangle(101, 79, 38, 46);
            double jikiSize = currentFigure3D.Position3D.sizeX * 2;
            return isCross(rect, jikiSize);
        }

        protected bool isInFoodEatedPos()
        {
            // A tighter variant of the food rectangle (101, 79, 38, 46), with the same first value
            // but starting at 87 and measuring 36 by 37.
            DoubleRectangle rect = new DoubleRectangle(101, 87, 36, 37);
            double jikiSize = currentFigure3D.Position3D.sizeX * 2;
            return isCross(rect, jikiSize);
        }

        // スイッチに入ろうとしている
        protected bool isInSwitchPos()
        {
            DoubleRectangle rect = new DoubleRectangle(122, 68, 17, 17);
            // 5.5 times sizeX is the largest multiplier in this file, and it is applied to a small
            // 17-by-17 rectangle.
            double jikiSize = currentFigure3D.Position3D.sizeX * 5.5;
            return isCross(rect, jikiSize);
        }

        // お茶に入ろうとしている
        protected bool isInTeaPos()
        {
            DoubleRectangle rect = new DoubleRectangle(6, 210, 10, 21);
            double jikiSize = currentFigure3D.Position3D.sizeX * 2;
            return isCross(rect, jikiSize);
        }

        // 箱に入ろうとしている
        protected bool isInHakoTsuboPos()
        {
            // These numbers match the gap between the left-tokonoma walk rectangles (18, 230, 59,
            // 42), which ends at 77, and (133, 230, 67, 42), which starts at 133: 133 - 77 = 56
            // wide and 42 deep, so this test covers the area those walk rectangles leave out.
            DoubleRectangle rect = new DoubleRectangle(77, 230, 56, 42);
            double jikiSize = currentFigure3D.Position3D.sizeX * 2;
            return isCross(rect, jikiSize);
        }

        // つぼに入ろうとしている
        protected bool isInTsuboMovePos()
        {
            // This lies over the area that the tsubo_move and hako_open layouts cut out of the
            // right-hand rectangle (150, 200, 50, 61), which they split into (150, 200, 6, 40) and
            // (150, 240, 50, 21), leaving 156 to 200 by 200 to 240 uncovered.
            DoubleRectangle rect = new DoubleRectangle(156, 198, 43, 42);
            double jikiSize = currentFigure3D.Position3D.sizeX * 2;
            return isCross(rect, jikiSize);
        }

        // 床の間の襖に入ろうとしている
        protected bool isInTokonomaHutaPos()
        {
            // This overlaps the patch that the open right-tokonoma layout drops: (150, 261, 50,
            // 39) becomes (165, 261, 35, 16) plus (150, 277, 50, 23), so 150 to 165 by 261 to 277
            // is no longer among the walk rectangles.
            DoubleRectangle rect = new DoubleRectangle(145, 257, 24, 24);
            double jikiSize = currentFigure3D.Position3D.sizeX * 2;
            return isCross(rect, jikiSize);
        }

        // 外に出ようとしている
        protected bool isInOutsidePos()
        {
            // A narrow 8-by-81 strip at the left edge, starting at 209.
            DoubleRectangle rect = new DoubleRectangle(0, 209, 8, 81);
            double jikiSize = currentFigure3D.Position3D.sizeX * 2;
            return isCross(rect, jikiSize);
        }

        // 右側の壁に入ろうとしている
        protected bool isInRightWallPos()
        {
            DoubleRectangle rect = new DoubleRectangle(200, 170, 5, 20);
            double jikiSize = currentFigure3D.Position3D.sizeX * 2;
            return isCross(rect, jikiSize);
        }

        #endregion 入ってはいけないところを定義

        /// <summary>
        /// Appends to the caller's lists instead of replacing their contents, and each rectangle
        /// pairs with the height at the same index, so every AddRange on rects has a matching
        /// AddRange on heights in the same order.
        /// </summary>
        protected void getWalkRects(List<Rectangle> rects, List<int> heights)
        {
            rects.AddRange(walkRect_tatami);
            heights.AddRange(walkHeight_tatami);

            // The left tokonoma layout comes from the first flag that is false: first the unmoved
            // tsubo, then the unused key, otherwise the opened-box layout. For example, tsuboMove
            // false with hakoUseKey true still gives the original layout, because hakoUseKey is
            // only checked once tsuboMove is true.
            if (!eventP2_tsuboMove)
            {
                rects.AddRange(walkRect_tokonoma_left);
                heights.AddRange(walkHeight_tokonoma_left);
            }
            else if (!eventP2_hakoUseKey)
            {
                rects.AddRange(walkRect_tokonoma_left_tsubo_move);
                heights.AddRange(walkHeight_tokonoma_left_tsubo_move);
            }
            else
            {
                rects.AddRange(walkRect_tokonoma_left_hako_open);
                heights.AddRange(walkHeight_tokonoma_left_hako_open);
            }
            // The right tokonoma switches to its two-rectangle layout once the lid is open.
            if (eventP2_tokonomaHutaOpen)
            {
                rects.AddRange(walkRect_tokonoma_right_open);
                heights.AddRange(walkHeight_tokonoma_right_open);
            }
            else
            {
                rects.AddRange(walkRect_tokonoma_right);
                heights.AddRange(walkHeight_tokonoma_right);
            }
            // The entrance has no alternative layout, so until the husuma opens the walk area ends
            // at the tatami's front edge, where y is 0.
            if (eventP2_husumaOpen)
            {
                rects.AddRange(walkRect_entrance);
                heights.AddRange(walkHeight_entrance);
            }
        }

        /// <summary>
        /// Runs once, before the type is first used, and fills static tables that all instances
        /// share, so getWalkRects and the event code read the same arrays for every stage object.
        /// </summary>
        static GameStage_Room1()
        {
            mizusashiWaterName = "水の入った水差し";
            mizusashiNowaterName = "空っぽの水差し";
            sakuraName = "桜";
            himawariName = "ひまわり";
            momiziName = "紅葉";
            matsuName = "松";
            keyName = "鍵";
            stickName = "つっかえ棒";

            // The four rectangles form a ring around a gap. The left one ends at 57 (1 + 56), the
            // right starts at 155, the front ends at 49 and the back starts at 148, which leaves a
            // 98-by-99 opening in the middle.
            Rectangle[] acabudai = {
                new Rectangle(1, 0, 199, 49), //手前
                new Rectangle(1, 49, 56, 99),  // 左
                new Rectangle(155, 49, 45, 99), // 右
                new Rectangle(1, 148, 199, 52) // 奥
            };
            // Every ring rectangle sits at height 0, and each heights array needs exactly one
            // entry per rectangle in its partner array.
            int[] bcabudai = { 0, 0, 0, 0 };
            walkRect_tatami_around = acabudai;
            walkHeight_tatami_around = bcabudai;

            // Both helper calls get 20 as their last argument, and their results are concatenated
            // in step below, so their lengths must match for rectangles and heights to pair by
            // index.
            walkRect_cabudai = getCircleRect(new Vector3(106, 42, 99), 50, 20);
            walkHeight_cabudai = getCircleHeight(0, 20);

            // Concat keeps the ring entries first and the circle entries after them in both
            // arrays, so index i still pairs a rectangle with its height.
            walkRect_tatami = walkRect_tatami_around.Concat(walkRect_cabudai).ToArray();
            walkHeight_tatami = walkHeight_tatami_around.Concat(walkHeight_cabudai).ToArray();

            //入り口
            Rectangle[] aentrance = {
                new Rectangle(10, -50, 90, 50) // 入り口用襖
            };
            // This rectangle covers -50 to 0, in front of the tatami, and getWalkRects adds it
            // only once the husuma is open.
            int[] bentrance = { 0 };
            walkRect_entrance = aentrance;
            walkHeight_entrance = bentrance;

            // The raised tokonoma floor is at height 13 and starts at 200, where the tatami ring's
            // back rectangle ends (148 + 52).
            Rectangle[] atokonoma_left = {
                new Rectangle(10, 200, 140, 12),    // 左
                new Rectangle(18, 212, 132, 18),    // 手前
                new Rectangle(18, 230, 59, 42),     // 左
                new Rectangle(133, 230, 67, 42),    // 右
                new Rectangle(18, 272, 132, 28),    // 奥
                new Rectangle(150, 200, 50, 61)     // 右（右下）
            };
            int[] btokonoma_left = { 13, 13, 13, 13, 13, 13 };
            walkRect_tokonoma_left = atokonoma_left;
            walkHeight_tokonoma_left = btokonoma_left;

            // The first five rectangles are the same as in the base left layout; the last one is
            // split so that 156 to 200 by 200 to 240 is left out.
            Rectangle[] atokonoma_left_tsubo_move = {
                new Rectangle(10, 200, 140, 12),    // 左
                new Rectangle(18, 212, 132, 18),    // 手前
                new Rectangle(18, 230, 59, 42),     // 左
                new Rectangle(133, 230, 67, 42),    // 右
                new Rectangle(18, 272, 132, 28),    // 奥
                new Rectangle(150, 200, 6, 40),     // 右（右下）
                new Rectangle(150, 240, 50, 21) // 右下
            };
            int[] btokonoma_left_tsubo_move = { 13, 13, 13, 13, 13, 13, 13 };
            walkRect_tokonoma_left_tsubo_move = atokonoma_left_tsubo_move;
            walkHeight_tokonoma_left_tsubo_move = btokonoma_left_tsubo_move;

            // getWalkRects uses this layout only once both eventP2_tsuboMove and
            // eventP2_hakoUseKey are set.
            Rectangle[] atokonoma_left_hako_open = {
                new Rectangle(10, 200, 140, 12),    // 左
                new Rectangle(18, 212, 132, 18),    // 手前
                new Rectangle(18, 230, 59, 42),     // 左
                new Rectangle(133, 230, 67, 42),    // 右
                new Rectangle(18, 272, 132, 28),    // 奥
                new Rectangle(150, 200, 6, 40),     // 右（右下）
                new Rectangle(150, 240, 50, 21)     // 右下
            };
            int[] btokonoma_left_hako_open = { 13, 13, 13, 13, 13, 13, 13 };
            walkRect_tokonoma_left_hako_open = atokonoma_left_hako_open;
            walkHeight_tokonoma_left_hako_open = btokonoma_left_hako_open;

            // Used while eventP2_tokonomaHutaOpen is false.
            Rectangle[] atokonoma_right = {
                new Rectangle(150, 261, 50, 39) // 右と下
            };
            int[] btokonoma_right = { 13 };
            walkRect_tokonoma_right = atokonoma_right;
            walkHeight_tokonoma_right = btokonoma_right;

            // Replaces the single right-hand rectangle once the lid is open; the height array must
            // keep its two entries in step with these two rectangles.
            Rectangle[] atokonoma_right_open = {
                new Rectangle(165, 261, 35, 16),    // 右と下
                new Rectangle(150, 277, 50, 23)    // 右と下
            };
            int[] btokonoma_right_open = { 13, 13 };
            walkRect_tokonoma_right_open = atokonoma_right_open;
            walkHeight_tokonoma_right_open = btokonoma_right_open;

            initEventPos = new Vector3(28, 0, 70);

            // The husuma-check position reuses 158 and 25, the same values as the later P2
            // husuma-check and husuma-open positions below.
            P1_checkHusumaClosed_initPos = new Vector3(158, 0, 25);
            P1_checkHusumaClosed_husumaCheckPos = new Vector3(70, 0, 25);

            checkEventInWalk_P2_switchPush_pos = new Vector3(130, 0, 65);
            checkEventInWalk_P2_foodEat_pos = new Vector3(165, 12, 65);
            // The wall-check positions step by 50 on their third component (175, 125, 75, 25), one
            // for each lighting wall, and the item-use positions further down repeat the same four
            // values.
            checkEventInWalk_P2_rightWallCheck_Pos = new Vector3(180, 0, 175);
            checkEventInWalk_P2_sakuraWallCheck_Pos = new Vector3(30, 0, 175);
            checkEventInWalk_P2_himawariWallCheck_Pos = new Vector3(30, 0, 125);
            checkEventInWalk_P2_momijiWallCheck_Pos = new Vector3(30, 0, 75);
            checkEventInWalk_P2_matsuWallCheck_Pos = new Vector3(30, 0, 25);
            // The tea and key positions use 13 as their second component, the same value as the
            // tokonoma walk heights, and third components from 215 to 225, inside the tokonoma
            // span that starts at 200.
            checkEventInWalk_P2_teaCheck_preGet2_Pos = new Vector3(30, 13, 225);
            checkEventInWalk_P2_teaCheck_keyGet_Pos1 = new Vector3(30, 13, 218);
            checkEventInWalk_P2_teaCheck_keyGet_Pos2 = new Vector3(100, 13, 218);
            checkEventInWalk_P2_teaCheck_keyGet_Pos3 = new Vector3(70, 13, 218);
            checkEventInWalk_P2_hako_himawariGet_Pos = new Vector3(100, 00, 288);
            checkEventInWalk_P2_husumaCheck_Pos = new Vector3(158, 0, 25);
            checkEventInWalk_P2_stickCheck_Pos = new Vector3(70, 0, 25);
            checkEventInWalk_P2_stickGet_Pos = new Vector3(70, 0, 15);
            checkEventInWalk_P2_openHusuma_Pos = new Vector3(158, 0, 25);
            checkEventInWalk_P2_openHusuma_break_Pos = new Vector3(70, 0, 25);

            checkEventInItem_P2_sakuraWallUse_Pos = new Vector3(30, 0, 175);
            checkEventInItem_P2_himawariWallUse_Pos = new Vector3(30, 0, 125);
            checkEventInItem_P2_momijiWallUse_Pos = new Vector3(30, 0, 75);
            checkEventInItem_P2_matsuWallUse_Pos = new Vector3(30, 0, 25);
            checkEventInItem_P2_tsubo_useMizusashi_Pos = new Vector3(140, 13, 215);
            checkEventInItem_P2_hako_useKey_Pos = new Vector3(100, 13, 215);
        }

        /// <summary>
        /// Writes one line per value between a start marker and an end marker. Bools become True or
        /// False through string concatenation, which bool.Parse in _load accepts back. The order of
        /// these Add calls is the save format, so any new field must go in at the same position in
        /// both _save and _load.
        /// </summary>
        protected override void _save(List<string> stageData)
        {


            stageData.Add("Room1 START ----------");

            // The phase is written as an integer so that _load can cast it straight back to
            // phase_room1.
            stageData.Add("" + (Int32)currentPhase);
            stageData.Add("" + haveSakura);
            stageData.Add("" + haveHimawari);
            stageData.Add("" + haveMomiji);
            stageData.Add("" + haveMatsu);
            stageData.Add("" + haveStick);
            stageData.Add("" + haveKey);
            stageData.Add("" + haveMizusashi);
            stageData.Add("" + haveWater);

            stageData.Add("" + eventP1_husumaCheck);
            stageData.Add("" + eventP1_sakuraWallCheck);
            stageData.Add("" + eventP1_himawariWallCheck);
            stageData.Add("" + eventP1_momijiWallCheck);
            stageData.Add("" + eventP1_matsuWallCheck);
            stageData.Add("" + eventP1_mizusashiCheck);
            stageData.Add("" + eventP1_foodCheck);
            stageData.Add("" + eventP1_teaCheck);
            stageData.Add("" + eventP1_tsuboCheck);
            stageData.Add("" + eventP1_tokonomaHutaCheck);
            stageData.Add("" + eventP1_outsideCheck);

            stageData.Add("" + eventP2_husumaCheck);
            stageData.Add("" + eventP2_husumaOpen);
            stageData.Add("" + eventP2_stickCheck_preGet);
            stageData.Add("" + eventP2_stickGet);
            stageData.Add("" + eventP2_stickCheck_postGet);

            stageData.Add("" + eventP2_wallCheck);
            stageData.Add("" + eventP2_sakuraWallCheck_preUse);
            stageData.Add("" + eventP2_sakuraWallUse);
            stageData.Add("" + eventP2_sakuraWallCheck_postUse);
            stageData.Add("" + eventP2_himawariWallCheck_preUse);
            stageData.Add("" + eventP2_himawariWallUse);
            stageData.Add("" + eventP2_himawariWallCheck_postUse);
            stageData.Add("" + eventP2_momiziWallCheck_preUse);
            stageData.Add("" + eventP2_momiziWallUse);
            stageData.Add("" + eventP2_momiziWallCheck_postUse);
            stageData.Add("" + eventP2_matsuWallCheck_preUse);
            stageData.Add("" + eventP2_matsuWallUse);
            stageData.Add("" + eventP2_matsuWallCheck_postUse);

            // eventP2_stickNum, like eventP2_teaCheckNum further down, is an int and is read back
            // with Int32.Parse, not bool.Parse.
            stageData.Add("" + eventP2_stickNum);

            stageData.Add("" + eventP2_mizusashiGet);

            stageData.Add("" + eventP2_foodEat);
            stageData.Add("" + eventP2_foodCheck);

            stageData.Add("" + eventP2_switchPush);

            stageData.Add("" + eventP2_teaCheckNum);
            stageData.Add("" + eventP2_getKey);

            stageData.Add("" + eventP2_tsuboCheck_preUse);
            stageData.Add("" + eventP2_tsuboUseMizusashi);
            stageData.Add("" + eventP2_tsuboMove);
            stageData.Add("" + eventP2_tsuboCheck_postMove);

            stageData.Add("" + eventP2_hakoCheck_preUse);
            stageData.Add("" + eventP2_hakoUseKey);
            stageData.Add("" + eventP2_hakoGetHimawari);
            stageData.Add("" + eventP2_hakoCheck_postGet);

            stageData.Add("" + eventP2_rightWallCheck);

            stageData.Add("" + eventP2_outsideCheck_preGet);
            stageData.Add("" + eventP2_outsideGet);
            stageData.Add("" + eventP2_outsideCheck_postGet);

            stageData.Add("" + eventP2_tokonomaHutaOpen);
            stageData.Add("" + eventP2_tokonomaHuta_useMizusashi1);
            stageData.Add("" + eventP2_tokonomaHuta_useMizusashi2);
            stageData.Add("" + eventP2_tokonomaHutaCheck_preGet);
            stageData.Add("" + eventP2_tokonomaHutaGetMomizi);
            stageData.Add("" + eventP2_tokonomaHutaCheck_postGet);

            // The end marker is written here, but _load never checks it.
            stageData.Add("Room1 END ----------");
        }

        /// <summary>
        /// Reading starts at index 0, so stageData must begin with this room's start marker; if the
        /// first line is anything else, nothing is read and every field keeps its current value.
        /// </summary>
        protected override void _load(List<string> stageData)
        {

            Int32 i = 0;
            if (stageData[i].Equals("Room1 START ----------"))
            {
                i++;

                // The cast does not check the integer against the enum's members, so any integer
                // parses into currentPhase.
                currentPhase = (phase_room1)Int32.Parse(stageData[i]);
                i++;
                // Each Parse throws a FormatException on a line that is not a valid value, and a
                // list that is too short throws on indexing; either way, the fields assigned
                // before that point have already been overwritten.
                haveSakura = bool.Parse(stageData[i]);
                i++;
                haveHimawari = bool.Parse(stageData[i]);
                i++;
                haveMomiji = bool.Parse(stageData[i]);
                i++;
                haveMatsu = bool.Parse(stageData[i]);
                i++;
                haveStick = bool.Parse(stageData[i]);
                i++;
                haveKey = bool.Parse(stageData[i]);
                i++;
                haveMizusashi = bool.Parse(stageData[i]);
                i++;
                haveWater = bool.Parse(stageData[i]);
                i++;

                eventP1_husumaCheck = bool.Parse(stageData[i]);
                i++;
                eventP1_sakuraWallCheck = bool.Parse(stageData[i]);
                i++;
                eventP1_himawariWallCheck = bool.Parse(stageData[i]);
                i++;
                eventP1_momijiWallCheck = bool.Parse(stageData[i]);
                i++;
                eventP1_matsuWallCheck = bool.Parse(stageData[i]);
                i++;
                eventP1_mizusashiCheck = bool.Parse(stageData[i]);
                i++;
                eventP1_foodCheck = bool.Parse(stageData[i]);
                i++;
                eventP1_teaCheck = bool.Parse(stageData[i]);
                i++;
                eventP1_tsuboCheck = bool.Parse(stageData[i]);
                i++;
                eventP1_tokonomaHutaCheck = bool.Parse(stageData[i]);
                i++;
                eventP1_outsideCheck = bool.Parse(stageData[i]);
                i++;

                eventP2_husumaCheck = bool.Parse(stageData[i]);
                i++;
                eventP2_husumaOpen = bool.Parse(stageData[i]);
                i++;

                eventP2_stickCheck_preGet = bool.Parse(stageData[i]);
                i++;
                eventP2_stickGet = bool.Parse(stageData[i]);
                i++;
                eventP2_stickCheck_postGet = bool.Parse(stageData[i]);
                i++;

                eventP2_wallCheck = bool.Parse(stageData[i]);
                i++;
                eventP2_sakuraWallCheck_preUse = bool.Parse(stageData[i]);
                i++;
                eventP2_sakuraWallUse = bool.Parse(stageData[i]);
                i++;
                eventP2_sakuraWallCheck_postUse = bool.Parse(stageData[i]);
                i++;
                eventP2_himawariWallCheck_preUse = bool.Parse(stageData[i]);
                i++;
                eventP2_himawariWallUse = bool.Parse(stageData[i]);
                i++;
                eventP2_himawariWallCheck_postUse = bool.Parse(stageData[i]);
                i++;
                eventP2_momiziWallCheck_preUse = bool.Parse(stageData[i]);
                i++;
                eventP2_momiziWallUse = bool.Parse(stageData[i]);
                i++;
                eventP2_momiziWallCheck_postUse = bool.Parse(stageData[i]);
                i++;
                eventP2_matsuWallCheck_preUse = bool.Parse(stageData[i]);
                i++;
                eventP2_matsuWallUse = bool.Parse(stageData[i]);
                i++;
                eventP2_matsuWallCheck_postUse = bool.Parse(stageData[i]);
                i++;

                eventP2_stickNum = Int32.Parse(stageData[i]);
                i++;

                eventP2_mizusashiGet = bool.Parse(stageData[i]);
                i++;

                eventP2_foodEat = bool.Parse(stageData[i]);
                i++;
                eventP2_foodCheck = bool.Parse(stageData[i]);
                i++;

                eventP2_switchPush = bool.Parse(stageData[i]);
                i++;

                // This is the second integer field; reading it with bool.Parse would throw.
                eventP2_teaCheckNum = Int32.Parse(stageData[i]);
                i++;
                eventP2_getKey = bool.Parse(stageData[i]);
                i++;

                eventP2_tsuboCheck_preUse = bool.Parse(stageData[i]);
                i++;
                eventP2_tsuboUseMizusashi = bool.Parse(stageData[i]);
                i++;
                eventP2_tsuboMove = bool.Parse(stageData[i]);
                i++;
                eventP2_tsuboCheck_postMove = bool.Parse(stageData[i]);
                i++;

                eventP2_hakoCheck_preUse = bool.Parse(stageData[i]);
                i++;
                eventP2_hakoUseKey = bool.Parse(stageData[i]);
                i++;
                eventP2_hakoGetHimawari = bool.Parse(stageData[i]);
                i++;
                eventP2_hakoCheck_postGet = bool.Parse(stageData[i]);
                i++;

                eventP2_rightWallCheck = bool.Parse(stageData[i]);
                i++;

                eventP2_outsideCheck_preGet = bool.Parse(stageData[i]);
                i++;
                eventP2_outsideGet = bool.Parse(stageData[i]);
                i++;
                eventP2_outsideCheck_postGet = bool.Parse(stageData[i]);
                i++;

                eventP2_tokonomaHutaOpen = bool.Parse(stageData[i]);
                i++;
                eventP2_tokonomaHuta_useMizusashi1 = bool.Parse(stageData[i]);
                i++;
                eventP2_tokonomaHuta_useMizusashi2 = bool.Parse(stageData[i]);
                i++;
                eventP2_tokonomaHutaCheck_preGet = bool.Parse(stageData[i]);
                i++;
                eventP2_tokonomaHutaGetMomizi = bool.Parse(stageData[i]);
                i++;
                eventP2_tokonomaHutaCheck_postGet = bool.Parse(stageData[i]);
                i++;
            }
        }

        /// <summary>
        /// The end message is chosen by priority: isSave wins over isConfig, and the plain end
        /// message is used when neither is set.
        /// </summary>
        protected override void _End()
        {
            if (isSave)
            {
                End("GameStage Ended Save");
            }
            else if (isConfig)
            {
                End("GameStage Ended Config");
            }
            else
            {
                End("GameStage Ended End");
            }
        }
    }
}
