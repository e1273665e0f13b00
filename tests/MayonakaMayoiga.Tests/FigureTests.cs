/*
 * Checks Figure3D in three ways on rooms opened through Room1Probe. The first is the round trip
 * from a floor point to the screen and back. The second is collision with Room 1's floor and its
 * alcove step. The third is the mouse walk's search for a way round a corner on a floor the test
 * builds itself.
 */
using System.Collections.Generic;
using MayonakaMayoiga;
using Microsoft.Xna.Framework;
using Xunit;

[Collection("game")]
public class FigureTests
{
    private readonly TestGame game;

    public FigureTests(GameFixture fixture)
    {
        game = fixture.Game;
    }

    [Fact]
    public void AFloorPointProjectedOntoTheCanvasUnprojectsBackToItself()
    {
        Figure3D figure = Room1Probe.Open(game).Figure;
        Vector3 point = new Vector3(100, 0, 150);
        Vector2 screen = figure.getScreenPosition(point);
        // The projected point must fall inside the GameProgress canvas. It is then mapped back at
        // height 0, and a round trip within half a unit counts as a match.
        Assert.InRange(screen.X, 0, GameProgress.width);
        Assert.InRange(screen.Y, 0, GameProgress.height);
        Assert.True((figure.get3DPosition(screen, 0) - point).Length() < 0.5f);
        // The top of the figure must come out above its foot point, with a smaller Y, because
        // screen Y grows downward.
        Assert.True(figure.getScreenPositionTop(point).Y < screen.Y);
    }

    [Fact]
    public void TheFigureKeepsToTheFloorAndClimbsTheAlcoveStep()
    {
        Figure3D figure = Room1Probe.Open(game).Figure;
        // At x 12 the figure is at the room's left edge: a step toward negative x is refused,
        // while a step along z is allowed.
        figure.setPosition(new Vector3(12, 0, 70), 0);
        Assert.False(figure.canMove(-1, 0, false));
        Assert.True(figure.canMove(0, 1, false));

        figure.setPosition(new Vector3(100, 0, 190), 0);
        // The loop relies on move(0, -1) raising z. Once z is past 205, the figure is expected to
        // stand on the alcove step at height 13, where it may stop.
        while (figure.Position3D.z < 205)
        {
            figure.move(0, -1, false);
        }
        Assert.True(figure.CanStop);
        Assert.Equal(13, figure.Position3D.y);
    }

    [Fact]
    public void AMouseWalkSlipsPastACornerOnlyWhenTheClickedSpotLiesBeyondIt()
    {
        Room1Probe room = Room1Probe.Open(game);
        // A floor with a small hole at x 100-104, z 108-112, beside the figure's way along x.
        List<Rectangle> floor = new List<Rectangle> {
            new Rectangle(0, 0, 300, 108), new Rectangle(0, 108, 100, 4),
            new Rectangle(104, 108, 196, 4), new Rectangle(0, 112, 300, 188) };
        // The four rectangles cover everything but the 4 by 4 hole, and all four are given floor
        // height 0.
        room.setWalkRects(floor, new List<int> { 0, 0, 0, 0 });
        room.Figure.setPosition(new Vector3(92, 0, 99), 0);
        // A straight step in +x is expected to be refused here, so the search below has an
        // obstacle to get round.
        Assert.False(room.Figure.canMove(1, 0, false));

        // A click at (172, 102), well beyond the hole along x, should give a way round it. A click
        // at (108, 99.6), just past the corner, should not.
        Assert.True(room.FindPosMouse(new Vector3(172, 0, 102)));
        Assert.False(room.FindPosMouse(new Vector3(108, 0, 99.6f)));
    }
}
