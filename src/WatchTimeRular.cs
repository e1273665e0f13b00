/*
 * Wraps the DebugSample manager, command UI, FPS counter and time ruler behind ITimeRular, all
 * controlled by the single watchTimeRular flag. When the flag is set, the constructor creates the
 * four components and registers them with the game, Update starts a time-ruler frame, and
 * beginMark and endMark forward to the ruler. With the flag false, as it is initialized, nothing
 * is created and every method returns without effect.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

using DebugSample;
namespace MayonakaMayoiga
{
    public class WatchTimeRular : ITimeRular
    {
        DebugSample.DebugManager manager;
        DebugSample.DebugCommandUI commandUI;
        DebugSample.FpsCounter fpsCounter;
        DebugSample.TimeRuler timeRuler;
        /// <summary>
        /// Because every method checks this flag before using the component fields, those fields
        /// stay null and are never touched while it is false.
        /// </summary>
        bool watchTimeRular = false;
        public WatchTimeRular(Microsoft.Xna.Framework.Game game)
        {
            if (watchTimeRular)
            {
                manager = new DebugManager(game);
                game.Components.Add(manager);

                commandUI = new DebugCommandUI(game);
                commandUI.DrawOrder = 100;
                game.Components.Add(commandUI);

                fpsCounter = new DebugSample.FpsCounter(game);
                game.Components.Add(fpsCounter);

                timeRuler = new DebugSample.TimeRuler(game);
                game.Components.Add(timeRuler);
            }
        }

        public void Update()
        {
            if (watchTimeRular)
            {
                // StartFrame begins a new frame of marks, so beginMark and endMark calls in the
                // same update are measured against that frame.
                timeRuler.StartFrame();
            }
        }

        public void addComponent(Game game)
        {
            if (watchTimeRular)
            {
                game.Components.Add(manager);
                game.Components.Add(commandUI);
                game.Components.Add(fpsCounter);
                game.Components.Add(timeRuler);
            }
        }

        public void beginMark(int index, String name, Color col)
        {
            if (watchTimeRular)
                timeRuler.BeginMark(index, name, col);
        }

        public void endMark(int index, String name)
        {
            if (watchTimeRular)
                timeRuler.EndMark(index, name);
        }
    }
}
