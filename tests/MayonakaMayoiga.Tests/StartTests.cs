/*
 * Tests the first two screens. The opening credit must pass on to the title by Game1's own Update,
 * and disposing the credit must stop its movie and release its sound. The title menu is chosen
 * twice, once after the intro and once with the intro skipped.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using MayonakaMayoiga;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Xunit;

[Collection("game")]
public class StartTests
{
    private readonly TestGame game;

    public StartTests(GameFixture fixture)
    {
        game = fixture.Game;
    }

    [Fact]
    public void TheOpeningCreditGoesOnToTheTitleByItself()
    {
        // The window's viewport must be exactly 800 by 600.
        Assert.Equal(new Rectangle(0, 0, 800, 600), game.GraphicsDevice.Viewport.Bounds);
        // Game1's own Update switches screens; the credit's movie runs on the player's clock.
        Stopwatch realTime = Stopwatch.StartNew();
        // The fed GameTime starts at 10000 ms and steps 16 ms a frame. The loop itself is bounded
        // by 30 s of real time.
        double now = 10000;
        while (!game.Components.OfType<Start>().Any() && realTime.Elapsed < TimeSpan.FromSeconds(30))
        {
            now += 16;
            game.Step(new GameTime(TimeSpan.FromMilliseconds(now), TimeSpan.FromMilliseconds(16)));
        }
        Assert.True(game.Components.OfType<Start>().Any());
    }

    [Fact]
    public void LeavingTheCreditStopsItsMovieAndReleasesItsSound()
    {
        OpCredit credit = new OpCredit(game);
        credit.Initialize();
        new Clock().Run(credit, 32);
        // What Game1 does with a screen it leaves.
        credit.Dispose();
        // videoPlayer and audio are private fields, so they are read by reflection, and the
        // player's State is read through its property.
        BindingFlags field = BindingFlags.NonPublic | BindingFlags.Instance;
        object player = typeof(OpCredit).GetField("videoPlayer", field).GetValue(credit);
        Assert.Equal(MediaState.Stopped, player.GetType().GetProperty("State").GetValue(player));
        Assert.True(((AudioEngine)typeof(GameProgress).GetField("audio", field).GetValue(credit)).IsDisposed);
    }

    [Fact]
    public void WaitingShowsTheMenuAndDownChoosesContinue()
    {
        Start start = new Start(game);
        start.Initialize();
        Clock clock = new Clock();
        // The 4600 ms run goes past the title intro's 4500 ms, so the menu is up. Down from the
        // first entry then picks Continue.
        clock.Run(start, 4600);
        clock.Press(start, Keys.Down);
        clock.Press(start, Keys.Enter);
        clock.RunUntilEnded(start, 3000);
        Assert.Equal("Start Ended Continue", start.EndedMsg);
    }

    [Fact]
    public void SkippingTheIntroShowsTheMenuAtOnceAndUpWrapsToConfig()
    {
        Start start = new Start(game);
        start.Initialize();
        Clock clock = new Clock();
        // Enter at 100 ms skips the intro, so the menu is taken at once. Up from the first entry
        // wraps to Config, and the whole run must finish before 3000 ms.
        clock.Run(start, 100);
        clock.Press(start, Keys.Enter);
        clock.Run(start, 300);
        clock.Press(start, Keys.Up);
        clock.Press(start, Keys.Enter);
        clock.RunUntilEnded(start, 3000);
        Assert.Equal("Start Ended Config", start.EndedMsg);
        Assert.True(clock.Now < 3000);
    }
}
