using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using MayonakaMayoiga;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

/// <summary>
/// Game1 with its frame exposed, so a test runs its screens on a clock of its own.
/// </summary>
public class TestGame : Game1
{
    public void Step(GameTime gameTime)
    {
        Update(gameTime);
        if (BeginDraw())
        {
            Draw(gameTime);
            EndDraw();
        }
    }

    public GameState State
    {
        get { return (GameState)Services.GetService(typeof(IGameState)); }
    }

    public void NewGameState()
    {
        setNewGameState();
    }
}

/// <summary>
/// One window and graphics device for the whole run (under Xvfb); settings and saves go to a
/// folder of the run's own.
/// </summary>
public class GameFixture : IDisposable
{
    public TestGame Game;

    public GameFixture()
    {
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Path.GetTempPath(), "mayoiga-tests-" + Guid.NewGuid()));
        Game = new TestGame();
        Game.RunOneFrame();
        typeof(Keyboard).GetMethod("SetKeys", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { Clock.HeldKeys });
    }

    public void Dispose()
    {
        Game.Dispose();
    }
}

[CollectionDefinition("game")]
public class GameCollection : ICollectionFixture<GameFixture> { }

/// <summary>
/// Runs a screen frame by frame, 16 ms a frame, with the keys a test holds down.
/// </summary>
public class Clock
{
    public static readonly List<Keys> HeldKeys = new List<Keys>();
    public double Now = 0;

    public void Run(GameProgress screen, double msec, params Keys[] keys)
    {
        HeldKeys.Clear();
        HeldKeys.AddRange(keys);
        for (double end = Now + msec; Now < end;)
        {
            Now += 16;
            GameTime time = new GameTime(TimeSpan.FromMilliseconds(Now), TimeSpan.FromMilliseconds(16));
            screen.Update(time);
            screen.Draw(time);
            // Presenting each frame keeps the software renderer from piling frames up.
            screen.Game.GraphicsDevice.Present();
        }
        HeldKeys.Clear();
    }

    public void Press(GameProgress screen, Keys key)
    {
        Run(screen, 48, key);
        Run(screen, 48);
    }

    /// <summary>
    /// One frame's input for the parts that take an InputState of their own.
    /// </summary>
    public static InputState Input(bool enter = false, bool right = false, bool left = false)
    {
        InputState state = new InputState(new GamePadState(), new KeyboardState(), new MouseState(), false);
        state.doEnter = enter;
        state.doRight = right;
        state.doLeft = left;
        return state;
    }

    public void RunUntilEnded(GameProgress screen, double maxMsec)
    {
        for (double end = Now + maxMsec; !screen.IsEnded && Now < end;)
        {
            Run(screen, 16);
        }
    }
}
