/*
 * Plays Room 1 through Room1Probe: its opening lines, checks made while walking, an item used from
 * the menu, the husuma's opening with the way out, and a save made mid-puzzle. Most tests start
 * from walkingRoom, which rebuilds the room from a fresh room's lines with chosen values swapped
 * in at Room1Probe's places. This lets a test begin at any phase without playing up to it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MayonakaMayoiga;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

[Collection("game")]
public class Room1Tests
{
    private readonly TestGame game;

    public Room1Tests(GameFixture fixture)
    {
        game = fixture.Game;
    }

    /// <summary>
    /// The inner Open supplies the base lines, LinesWith overwrites the given places after the
    /// START marker, and the outer Open loads the result.
    /// </summary>
    private Room1Probe walkingRoom(params (int, string)[] values)
    {
        return Room1Probe.Open(game, Room1Probe.Open(game).LinesWith(values));
    }

    [Fact]
    public void ANewRoomOpensWithItsOpeningLinesThenWalks()
    {
        Room1Probe room = Room1Probe.Open(game);
        Assert.Equal(Room1Probe.EventMode, room.Mode);
        // A fresh room starts in an event, with the figure at (28, 0, 70).
        Assert.Equal(new Vector3(28, 0, 70), room.Figure.Position3D.toVector3());
        Clock clock = new Clock();
        clock.Run(room, 1100);
        // Each of the three Enters is followed by 500 ms. The mode must still be event before each
        // press and must be walking after the last.
        for (int i = 0; i < 3; i++)
        {
            Assert.Equal(Room1Probe.EventMode, room.Mode);
            clock.Press(room, Keys.Enter);
            clock.Run(room, 500);
        }
        Assert.Equal(Room1Probe.WalkMode, room.Mode);
    }

    [Fact]
    public void CheckingTheClosedHusumaOpensTheSecondPhaseAndNothingFacedIsNoEvent()
    {
        Room1Probe room = walkingRoom();
        // Facing 0 at (100, 0, 40), nothing is in front, so the check finds nothing and starts no
        // event.
        room.Figure.setPosition(new Vector3(100, 0, 40), 0);
        Assert.False(room.CheckWalk());
        Assert.Empty(room.Events);

        // Facing π at (158, 0, 25), the check must start two events and set Phase to "1".
        room.Figure.setPosition(new Vector3(158, 0, 25), (float)Math.PI);
        Assert.True(room.CheckWalk());
        Assert.Equal(2, room.Events.Count);
        Assert.Equal("1", room.Value(Room1Probe.Phase));
    }

    [Fact]
    public void TheStickChosenInTheMenuReachesTheSakuraOutside()
    {
        // The stick flag is set in the lines and the stick is added to the menu. The figure stands
        // at (20, 13, 250) facing 3π/2.
        Room1Probe room = walkingRoom((Room1Probe.Phase, "1"), (Room1Probe.HaveStick, "True"));
        room.addItem(Room1Probe.StickName, "room1/item/stick", "");
        room.Figure.setPosition(new Vector3(20, 13, 250), (float)(Math.PI * 3 / 2));
        Clock clock = new Clock();
        clock.Run(room, 1100);
        clock.Press(room, Keys.X);
        Assert.Equal(Room1Probe.MenuMode, room.Mode);
        // Right moves onto the stick and Enter uses it. After 400 ms the room is in an event,
        // OutsideGet and HaveSakura are True, and the sakura item is among the lines.
        clock.Press(room, Keys.Right);
        clock.Press(room, Keys.Enter);
        clock.Run(room, 400);
        Assert.Equal(Room1Probe.EventMode, room.Mode);
        Assert.Equal("True", room.Value(Room1Probe.OutsideGet));
        Assert.Equal("True", room.Value(Room1Probe.HaveSakura));
        Assert.Contains(Room1Probe.SakuraName, room.Lines());
    }

    [Fact]
    public void TheHusumaOpensWhenTheLastBarHasFallenAndTheFigureWalksOut()
    {
        // With StickNum at 0 in phase 1, the room is already in an event after 1100 ms: the husuma
        // is open and Phase is "2". Two Enters then close that event's balloons.
        Room1Probe room = walkingRoom((Room1Probe.Phase, "1"), (Room1Probe.StickNum, "0"));
        Clock clock = new Clock();
        clock.Run(room, 1100);
        Assert.Equal(Room1Probe.EventMode, room.Mode);
        Assert.Equal("True", room.Value(Room1Probe.HusumaOpen));
        Assert.Equal("2", room.Value(Room1Probe.Phase));
        for (int i = 0; i < 2; i++)
        {
            clock.Press(room, Keys.Enter);
            clock.Run(room, 500);
        }
        Assert.Equal(Room1Probe.WalkMode, room.Mode);

        // Holding Up for 1000 ms from (50, 0, 10) while facing π must take the figure out of the
        // room, after which the room ends with its End message.
        room.Figure.setPosition(new Vector3(50, 0, 10), (float)Math.PI);
        clock.Run(room, 1000, Keys.Up);
        Assert.True(room.Figure.IsOutOfRoom);
        clock.RunUntilEnded(room, 2000);
        Assert.Equal("GameStage Ended End", room.EndedMsg);
    }

    [Fact]
    public void ARoomSavedMidPuzzleResumesWithItsFlagsObjectsItemsAndFloor()
    {
        // The check at (82, 0, 60) in phase 1 must put MizusashiName among the lines and True on
        // the line after the chabudai_nomizusashi_food key.
        Room1Probe room = walkingRoom((Room1Probe.Phase, "1"));
        room.Figure.setPosition(new Vector3(82, 0, 60), 0);
        Assert.True(room.CheckWalk());
        List<string> lines = room.Lines();
        Assert.Contains(Room1Probe.MizusashiName, lines);
        Assert.Equal("True", lines[lines.IndexOf("chabudai_nomizusashi_food") + 1]);

        // Reopening from those lines and writing them out again must give the same list, flags,
        // objects, items and floor included.
        Assert.Equal(lines, Room1Probe.Open(game, lines).Lines());
    }
}
