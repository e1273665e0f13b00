/*
 * Drives EventSerialBalloonWalk directly, with input built by Clock.Input and a millisecond count
 * passed in by hand, and checks when a chain of two balloons counts as ended: once by presses of
 * Enter, once by timed waits alone. Each test opens a fresh Room1Probe on the fixture's shared
 * game.
 */
using System.Collections.Generic;
using MayonakaMayoiga;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

[Collection("game")]
public class EventTests
{
    private readonly TestGame game;

    public EventTests(GameFixture fixture)
    {
        game = fixture.Game;
    }

    /// <summary>
    /// Two balloons of different kinds at the same spot, so the event has exactly two steps to get
    /// through.
    /// </summary>
    private List<Balloon> twoBalloons()
    {
        return new List<Balloon>
        {
            new BalloonTalk(new Vector2(100, 200), 5, 1, "こんにちは", game),
            new BalloonCloud(new Vector2(100, 200), 3, 2, "あいう\nえお", game),
        };
    }

    [Fact]
    public void EachBalloonClosesOnItsOwnPressOfEnter()
    {
        Room1Probe room = Room1Probe.Open(game);
        EventSerialBalloonWalk balloons = new EventSerialBalloonWalk(room, twoBalloons());
        balloons.begin(0);
        double now = 0;
        // Enter still held from the press that began the event does not count.
        balloons.Update(now += 16, Clock.Input(true));
        balloons.Update(now += 500, Clock.Input(true));
        // Each pass releases Enter for one 16 ms update, presses it again and holds it 500 ms. The
        // not-ended check runs before each pass, so the event must still be open until the second
        // balloon has had its press.
        for (int press = 0; press < 2; press++)
        {
            Assert.False(balloons.IsEnd);
            balloons.Update(now += 16, Clock.Input(false));
            balloons.Update(now += 16, Clock.Input(true));
            balloons.Update(now += 500, Clock.Input(true));
        }
        Assert.True(balloons.IsEnd);
        // Once the chain has ended, the room is expected to be back to walking in the background.
        Assert.True(balloons.IsBackgroundWalk);
    }

    [Fact]
    public void WithWaitsTheBalloonsGoOnByTimeAlone()
    {
        Room1Probe room = Room1Probe.Open(game);
        // With a wait of 1000 ms for each balloon, no Enter is ever sent.
        EventSerialBalloonWalk balloons = new EventSerialBalloonWalk(room, twoBalloons(), new List<double> { 1000, 1000 });
        balloons.begin(0);
        // Each waits 1000 ms, then fades out for 400 ms.
        foreach (double now in new double[] { 990, 1000, 1400, 2400 })
        {
            balloons.Update(now, Clock.Input(false));
        }
        // Traced from begin(0): the first balloon waits until 1000 and fades until 1400, and the
        // second waits until 2400 and fades until 2800. So at 2400 the chain is still open, and at
        // 2800 it is done.
        Assert.False(balloons.IsEnd);
        balloons.Update(2800, Clock.Input(false));
        Assert.True(balloons.IsEnd);
    }
}
