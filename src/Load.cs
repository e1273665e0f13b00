/*
 * Load screen built on the shared save/load slot menu. It supplies the frame texture for the load
 * variant and refuses any slot whose title is the no-data marker. A successful choice plays a door
 * sound and sometimes a laugh. The confirm step always succeeds and the description update does
 * nothing, so choosing a slot only sends the base class into its selection display and fade-out.
 * That fade-out waits for both sounds to stop.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;

namespace MayonakaMayoiga
{
    public class Load : SaveAndLoad
    {
        private Cue doorCue;
        private Cue laughCue;

        protected Load(Game game) : base(game)
        {
            //SaveAndLoadからのインスタンスはLoadで生成
            gameProgressName = "Load";
        }
        /// <summary>
        /// LOADコンストラクタ
        /// </summary>
        /// <param name="game">Gameオブジェクト</param>
        /// <param name="fileDesStr">ファイル名</param>
        /// <param name="fileDesTime">ファイル所要時間</param>
        /// <param name="_selectedFileNumber">選択ファイル番号</param>
        public Load(Game game, string[] fileDesStr, TimeSpan[] fileDesTime, int _selectedFileNumber) : base(game, fileDesStr, fileDesTime, _selectedFileNumber)
        {
            // This is set after the base constructor has written its own name, so end messages
            // from this screen begin with Load.
            gameProgressName = "Load";

        }
        /// <summary>
        /// 初期化
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();
            //SE CUE導出
            doorCue = soundSE.GetCue("door");
            // Both cues are fetched once here and reused by soundSel and checkSEEnd, so Initialize
            // has to run before any slot can be chosen.
            laughCue = soundSE.GetCue("laugh");
        }
        /// <summary>
        /// コンテンツ読み込み
        /// </summary>
        protected override void LoadContent()
        {
            // This is assigned before base.LoadContent because the base draws it as the
            // full-screen slot frame and loads only the highlighted-slot texture itself.
            slotTexture = Game.Content.Load<Texture2D>("saveAndLoad/slot_load");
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
        /// 選択が確定するか
        /// </summary>
        /// <returns></returns>
        protected override bool canSelect()
        {
            //選んだファイルがデータなしだったら選択失敗
            if (fileDesStr[selectedFileNumber].Equals(GameState.SaveTitleStrNodata))
            {
                // The base then plays the boo sound and leaves the menu open for another choice.
                return false;
            }
            return true;
        }
        /// <summary>
        /// 決定時に呼ばれる関数
        /// </summary>
        protected override bool confirmSelect()
        {
            return true;
        }
        /// <summary>
        /// 決定が確定した際のファイルの状況変化
        /// </summary>
        protected override void setNewDes()
        {

        }
        protected override void soundSel()
        {
            doorCue.Play();

            //1/10の確率で笑い声を鳴らす
            Random rnd = new Random();
            // Next(10) returns 0 to 9, so the laugh plays on about one confirmed load in ten.
            if (rnd.Next(10) == 0)
            {
                laughCue.Play();
            }
        }
        /// <summary>
        /// SE終了
        /// </summary>
        /// <returns></returns>
        protected override bool checkSEEnd()
        {
            // The base calls End only once this returns true, so even after the fade time has
            // passed the screen stays until neither cue is playing.
            return !(doorCue.IsPlaying || laughCue.IsPlaying);
        }
    }
}
