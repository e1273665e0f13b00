/*
 * Builds an event that shows a run of balloons with no background scene of its own. Both
 * constructors pass true as the base class's second argument. Each also sets isBackgroundEnd and
 * turns off the fade. The background update and draw hooks are overridden with empty bodies, so
 * only what the base class draws for the balloons appears.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace MayonakaMayoiga
{
    /// <summary>
    /// 複数の吹き出しを向かい合った位置に連続して表示する前方歩きEvent用クラス。
    /// </summary>
    public class EventSerialBalloonWalk : EventSerialBalloon
    {
        /// <summary>
        /// Does nothing itself, so the background and fade settings made by the other constructors
        /// are not applied here.
        /// </summary>
        protected EventSerialBalloonWalk(){}

        /// <summary>
        /// ゲーム中インスタンス生成コンストラクタ(連続表示数分表示する)
        /// </summary>
        /// <param name="_room">部屋に置く場合は部屋、フィールドに置くならnull</param>
        /// <param name="_balloons">吹き出しのリスト</param>
        public EventSerialBalloonWalk(GameStage_Room _room, List<Balloon> _balloons)
            : base(_room, true, _balloons)
        {
            // Both constructors set the same two settings after the base constructor has run.
            isBackgroundEnd = true;
            setFade(false);
        }

        /// <summary>
        /// ゲーム中インスタンス生成コンストラクタ(連続表示数分表示する-吹き出し待機時間リストで時間を制御する)
        /// </summary>
        /// <param name="_room">部屋に置く場合は部屋、フィールドに置くならnull</param>
        /// <param name="_balloons">吹き出しのリスト</param>
        /// <param name="_msecBalloonWaitDurs">吹き出し一つ一つの待機時間リスト。要素数は、吹き出しのリストの分を入力すること！</param>
        public EventSerialBalloonWalk(GameStage_Room _room, List<Balloon> _balloons, List<double> _msecBalloonWaitDurs)
            : base(_room, true, _balloons, _msecBalloonWaitDurs)
        {
            isBackgroundEnd = true;
            setFade(false);
        }

        /// <summary>
        /// Empty overrides mean this class adds no background update or drawing of its own.
        /// </summary>
        protected override void _updateBackground(double msecProgressTime, InputState iState) { }
        protected override void _drawBackground(SpriteBatch spriteBatch) { }
    }
}
