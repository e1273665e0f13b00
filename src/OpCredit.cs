/*
 * Opening credit screen that plays a video once over a white background and then fades out to end
 * itself. Playback starts on the first draw, which also records the start time; until that happens
 * the update step does nothing. Once the player reports the video stopped, the update step starts
 * the fade from the current time. Enter or either mouse button cancels instead: this swaps the
 * picture for the end-credit texture and schedules the fade from the movie's elapsed time plus the
 * logo time. End is called once the fade duration has passed.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace MayonakaMayoiga
{
    public class OpCredit : GameProgress
    {
        //クレジット開始ロゴ表示時間
        static double msecLogoTime = 1000;

        //表示テクスチャ
        private Texture2D texture;

        //白テクスチャ
        private Texture2D whiteTexture;

        //エンドクレジット用テクスチャ
        private Texture2D endTexture;

        //動画動作
        private Video video;
        /// <summary>
        /// Created in LoadContent and disposed in UnloadContent; its Stopped state is what tells
        /// the update step that the video has finished.
        /// </summary>
        private VideoPlayer videoPlayer;

        //動画の総再生時間（ミリ秒）
        private double msecMovieDur;

        //動画の開始時刻。
        private double? msecMovieBeginTime;

        //動画の開始時刻の経過時間
        private double? msecProgressRealTime;

        //動画キャンセルフラグ
        private bool movieCanceled;
        /// <summary>
        /// オープニングクレジットコンストラクタ
        /// </summary>
        /// <param name="game">Gameオブジェクト</param>
        public OpCredit(Game game) : base(game)
        {
            gameProgressName = "OpCredit";
            movieCanceled = false;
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
            //エンドクレジットを読み込む
            endTexture = Game.Content.Load<Texture2D>("opCredit/credit_end");
            //白テクスチャを読む
            whiteTexture = Game.Content.Load<Texture2D>("white");
            //動画を読み込む
            video = Game.Content.Load<Video>("opCredit/opcredit-wmv");
            //動画の総再生時間を取得
            msecMovieDur = video.Duration.TotalMilliseconds;
            //動画プレイヤーを生成
            videoPlayer = new VideoPlayer();
            //動画プレイヤーは常時ループさせない
            videoPlayer.IsLooped = false;

            //基底クラスのコンテンツ読込
            base.LoadContent();
        }
        /// <summary>
        /// コンテンツ破棄
        /// </summary>
        protected override void UnloadContent()
        {
            //動画プレイヤーを破棄する（再生も止まる）
            videoPlayer.Dispose();
            //基底クラスの処理を呼ぶ
            base.UnloadContent();
        }
        /// <summary>
        /// アップデート
        /// </summary>
        protected override void _Update()
        {
            //動画を表示し始めたら
            if (msecMovieBeginTime != null)
            {
                //動画の経過時刻を取得
                msecProgressRealTime = msecProgressTime - msecMovieBeginTime;
                //フェードアウトをまだ設定していない
                if (msecFadeoutBeginTime == null)
                {
                    //しかもビデオプレイヤーが停止中だったら
                    if (videoPlayer.State == MediaState.Stopped)
                    {
                        // Playback ended without a cancel, so the fade begins now and the last
                        // frame stays on screen while it runs.
                        msecFadeoutBeginTime = msecProgressTime;
                    }
                }
                //フェードアウト開始を設定している&フェードアウト時間を超えている
                if (msecFadeoutBeginTime != null
                    && msecProgressTime - msecFadeoutBeginTime >= msecFadeoutDur)
                {
                    // msecFadeoutDur comes from the base class. For example, if the movie is
                    // cancelled after 4000 ms of playback, the fade start is stored as 5000 (4000
                    // plus the 1000 ms logo time). End then fires once msecProgressTime minus 5000
                    // reaches msecFadeoutDur.
                    End("Op Credit Ended");
                }
                //動画キャンセルのショートカットキーを押した
                if (movieCanceled == false && msecFadeoutBeginTime == null&&(iState.doEnter && canEnter || iState.doMouseL && canMouseL || iState.doMouseR && canMouseR))
                {
                    //フェードアウト開始を動画経過時刻＋ロゴ表示時間にする
                    msecFadeoutBeginTime = msecProgressRealTime + msecLogoTime;
                    //ビデオオープニングキャンセル
                    movieCanceled = true;
                }
            }
        }
        /// <summary>
        /// ドロー
        /// </summary>
        protected override void _Draw()
        {
            // The first draw starts playback and fixes the start time, so the movie clock runs
            // from the first frame actually drawn and the update step waits for this.
            if (msecMovieBeginTime == null)
            {
                //最初にドローされたら動画の再生を開始する
                msecMovieBeginTime = msecProgressTime;
                // This is zero at this point; later frames recompute it in the update step.
                msecProgressRealTime = msecProgressTime - msecMovieBeginTime;
                videoPlayer.Play(video);
            }
            // The white clear fills any part of the screen that the texture does not cover.
            Game.GraphicsDevice.Clear(Color.White);
            //テクスチャを切り替える
            if (movieCanceled)
            {
                // After a cancel, the end-credit image replaces the video frame for the rest of
                // this screen, including during the fade.
                texture = endTexture;
            }
            else
            {
                // Current video frame from the player, drawn at the top-left corner each frame
                // while not cancelled.
                texture = videoPlayer.GetTexture();
            }

            spriteBatch.Draw(texture, new Vector2(0, 0), Color.White);
        }
        /// <summary>
        /// Overridden empty so the credits appear at once without the base fade-in.
        /// </summary>
        protected override void drawFadein()
        {
            //フェードインを表示しない
        }
    }
}
