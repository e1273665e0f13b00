// Small replacements for pieces of Microsoft's XNA debug sample that no registry serves:
// the command window, the frame counter and the time ruler. They draw with DebugManager's
// font and white texture, and are only created when WatchTimeRular's switch is on.
using System.Collections.Generic;
using System.Diagnostics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace DebugSample
{
    /// <summary>
    /// Placeholder for the sample's command window: it takes no commands and draws nothing.
    /// </summary>
    public class DebugCommandUI : DrawableGameComponent
    {
        public DebugCommandUI(Game game) : base(game) { }
    }

    /// <summary>
    /// Counts the frames drawn in each second and draws the last count.
    /// </summary>
    public class FpsCounter : DrawableGameComponent
    {
        private readonly Stopwatch clock = Stopwatch.StartNew();
        private int frames;
        private int fps;

        public FpsCounter(Game game) : base(game) { }

        public override void Draw(GameTime gameTime)
        {
            frames++;
            if (clock.ElapsedMilliseconds >= 1000)
            {
                fps = frames;
                frames = 0;
                clock.Restart();
            }
            DebugManager manager = (DebugManager)Game.Services.GetService(typeof(DebugManager));
            manager.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
            manager.SpriteBatch.DrawString(manager.DebugFont, "FPS: " + fps, new Vector2(10, 10), Color.White);
            manager.SpriteBatch.End();
        }
    }

    /// <summary>
    /// Times each marked span of the current frame and draws it as a bar, one row per index,
    /// a full frame at 60 Hz being 400 pixels.
    /// </summary>
    public class TimeRuler : DrawableGameComponent
    {
        private class Mark
        {
            public string Name;
            public Color Color;
            public double Begin;
            public double End;
        }

        private readonly Stopwatch clock = new Stopwatch();
        private readonly Dictionary<int, Mark> marks = new Dictionary<int, Mark>();

        public TimeRuler(Game game) : base(game) { }

        public void StartFrame()
        {
            clock.Restart();
        }

        public void BeginMark(int index, string name, Color color)
        {
            marks[index] = new Mark { Name = name, Color = color, Begin = clock.Elapsed.TotalMilliseconds, End = -1 };
        }

        public void EndMark(int index, string name)
        {
            if (marks.TryGetValue(index, out Mark mark) && mark.Name == name)
                mark.End = clock.Elapsed.TotalMilliseconds;
        }

        public override void Draw(GameTime gameTime)
        {
            DebugManager manager = (DebugManager)Game.Services.GetService(typeof(DebugManager));
            double pixelsPerMsec = 400 / (1000.0 / 60);
            manager.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
            foreach (KeyValuePair<int, Mark> pair in marks)
            {
                Mark mark = pair.Value;
                double end = mark.End < 0 ? clock.Elapsed.TotalMilliseconds : mark.End;
                int y = 560 - pair.Key * 12;
                manager.SpriteBatch.Draw(manager.WhiteTexture, new Rectangle(200 + (int)(mark.Begin * pixelsPerMsec), y,
                    (int)((end - mark.Begin) * pixelsPerMsec) + 1, 10), mark.Color);
                manager.SpriteBatch.DrawString(manager.DebugFont, mark.Name, new Vector2(10, y - 4), mark.Color);
            }
            manager.SpriteBatch.End();
        }
    }
}
