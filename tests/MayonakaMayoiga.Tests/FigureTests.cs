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
        Assert.InRange(screen.X, 0, GameProgress.width);
        Assert.InRange(screen.Y, 0, GameProgress.height);
        Assert.True((figure.get3DPosition(screen, 0) - point).Length() < 0.5f);
        Assert.True(figure.getScreenPositionTop(point).Y < screen.Y);
    }

    [Fact]
    public void TheFigureKeepsToTheFloorAndClimbsTheAlcoveStep()
    {
        Figure3D figure = Room1Probe.Open(game).Figure;
        figure.setPosition(new Vector3(12, 0, 70), 0);
        Assert.False(figure.canMove(-1, 0, false));
        Assert.True(figure.canMove(0, 1, false));

        figure.setPosition(new Vector3(100, 0, 190), 0);
        while (figure.Position3D.z < 205)
        {
            figure.move(0, -1, false);
        }
        Assert.True(figure.CanStop);
        Assert.Equal(13, figure.Position3D.y);
    }
}
