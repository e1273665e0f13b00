using Microsoft.Xna.Framework.Graphics;

namespace MayonakaMayoiga
{
    /// <summary>
    /// 部屋で起きるEventの基底クラス。GameStage_Room reads its state to run the event chain:
    /// whether it fades in or out through black, keeps its own figure, and keeps the walking room
    /// drawn behind it.
    /// </summary>
    public abstract class Event
    {
        protected bool isEnd = false;
        protected bool isFadein = false;
        protected bool isFadeout = false;
        protected bool hasFigure = false;
        protected bool isBackgroundWalk = false;

        public bool IsEnd
        {
            get { return isEnd; }
        }
        public bool IsFadein
        {
            get { return isFadein; }
        }
        public bool IsFadeout
        {
            get { return isFadeout; }
        }
        public bool HasFigure
        {
            get { return hasFigure; }
        }
        public bool IsBackgroundWalk
        {
            get { return isBackgroundWalk; }
        }

        public virtual void begin(double msecProgressTime)
        {
            isEnd = false;
        }

        public virtual void finalize()
        {
        }

        public abstract void Update(double msecProgressTime, InputState iState);

        public abstract void Draw(SpriteBatch spriteBatch);
    }
}
