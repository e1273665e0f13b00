/*
 * Shows a room event's balloons one at a time. begin starts the first balloon. Update advances the
 * current one and starts the next once its fade-out finishes. Draw paints the background hook and
 * then the current balloon. With msecBalloonWaitDurs set, each balloon ends on its own timer and
 * input is ignored; otherwise a fresh Enter or left click ends it. The event counts as ended only
 * when every balloon is done and isBackgroundEnd is also true.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;

namespace MayonakaMayoiga
{
    /// <summary>
    /// 吹き出しを一つずつ順に表示するEvent。Each balloon closes on Enter or a left click, or after
    /// its wait when a wait list is given; the event ends when the last balloon has gone and the
    /// background part has ended.
    /// </summary>
    public class EventSerialBalloon : Event
    {
        protected GameStage_Room room;
        protected List<Balloon> balloons;
        /// <summary>
        /// One wait per balloon, indexed like balloons; null makes the balloons wait for input
        /// instead.
        /// </summary>
        protected List<double> msecBalloonWaitDurs;
        protected int currentBalloonIndex;
        protected double msecBalloonBeginTime;
        protected bool isBackgroundEnd = false;

        // 前回の入力（押しっぱなしを一回と数えるため）
        protected bool canEnter = false;
        protected bool canMouseL = false;

        /// <summary>
        /// Leaves balloons null, so a subclass using it has to assign the list before begin.
        /// </summary>
        protected EventSerialBalloon() { }

        public EventSerialBalloon(GameStage_Room _room, bool _isBackgroundWalk, List<Balloon> _balloons)
        {
            room = _room;
            isBackgroundWalk = _isBackgroundWalk;
            balloons = _balloons;
        }

        public EventSerialBalloon(GameStage_Room _room, bool _isBackgroundWalk, List<Balloon> _balloons, List<double> _msecBalloonWaitDurs)
            : this(_room, _isBackgroundWalk, _balloons)
        {
            msecBalloonWaitDurs = _msecBalloonWaitDurs;
        }

        /// <summary>
        /// Sets both flags together, so the room fades through black both into and out of this
        /// event.
        /// </summary>
        public void setFade(bool isFade)
        {
            isFadein = isFade;
            isFadeout = isFade;
        }

        public override void begin(double msecProgressTime)
        {
            base.begin(msecProgressTime);
            // The press that started the event is still held, so input counts from its release.
            canEnter = false;
            canMouseL = false;
            // Rewinding the index lets the same event run again from its first balloon.
            currentBalloonIndex = 0;
            beginBalloon(msecProgressTime);
        }

        protected void beginBalloon(double msecProgressTime)
        {
            msecBalloonBeginTime = msecProgressTime;
            // The guard lets the index sit one past the last balloon without throwing; the start
            // time is still recorded.
            if (currentBalloonIndex < balloons.Count)
            {
                balloons[currentBalloonIndex].begin(msecProgressTime);
            }
        }

        public override void Update(double msecProgressTime, InputState iState)
        {
            // The background part runs every frame, even after the last balloon, so it can still
            // finish and let isEnd turn true.
            _updateBackground(msecProgressTime, iState);
            if (currentBalloonIndex < balloons.Count)
            {
                Balloon balloon = balloons[currentBalloonIndex];
                balloon.Update(msecProgressTime);
                if (msecBalloonWaitDurs != null)
                {
                    // With waits {2000, 1500} and the first balloon begun at 500, it ends at 2500;
                    // the second balloon's wait counts from when the first one's fade-out
                    // finishes.
                    if (msecProgressTime - msecBalloonBeginTime >= msecBalloonWaitDurs[currentBalloonIndex])
                    {
                        balloon.end(msecProgressTime);
                    }
                }
                else if (iState.doEnter && canEnter || iState.doMouseL && canMouseL)
                {
                    balloon.end(msecProgressTime);
                }
                if (balloon.IsEnd)
                {
                    // The next balloon begins on the same frame the old one reports IsEnd, so no
                    // frame is left without a balloon.
                    currentBalloonIndex++;
                    beginBalloon(msecProgressTime);
                }
            }
            isEnd = currentBalloonIndex >= balloons.Count && isBackgroundEnd;

            // These flags are computed after the checks above, so they describe this frame's input
            // for the next Update. A pointer outside the display leaves canMouseL false.
            canEnter = !iState.doEnter;
            canMouseL = iState.isMouseInDisplay && !iState.doMouseL;
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            _drawBackground(spriteBatch);
            if (currentBalloonIndex < balloons.Count)
            {
                balloons[currentBalloonIndex].Draw(spriteBatch);
            }
        }

        protected virtual void _updateBackground(double msecProgressTime, InputState iState) { }

        protected virtual void _drawBackground(SpriteBatch spriteBatch) { }
    }
}
