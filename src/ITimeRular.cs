using System;
using Microsoft.Xna.Framework;

namespace MayonakaMayoiga
{
    /// <summary>
    /// Frame timing marks, registered as a game service so every scene can mark its own spans.
    /// </summary>
    public interface ITimeRular
    {
        void Update();
        void addComponent(Game game);
        void beginMark(int index, String name, Color col);
        void endMark(int index, String name);
    }
}
