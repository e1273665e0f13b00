/*
 * Tests RoomMenu's cursor, its selection lock and its closing timeline by feeding it input
 * directly. It then runs the room's X, Back and Enter handling through Clock, and checks that
 * items added, removed, renamed or given a new texture survive a round trip through the stage
 * lines.
 */
using System.Collections.Generic;
using MayonakaMayoiga;
using Microsoft.Xna.Framework.Input;
using Xunit;

[Collection("game")]
public class MenuTests
{
    private readonly TestGame game;

    public MenuTests(GameFixture fixture)
    {
        game = fixture.Game;
    }

    [Fact]
    public void TheCursorMovesAndWrapsAndAChoiceIsHeldUntilUnlocked()
    {
        Room1Probe room = Room1Probe.Open(game);
        room.addItem("鍵", "room1/item/key", "古い鍵。");
        room.addItem("桜", "room1/item/sakura", "桜の札。");
        RoomMenu menu = room.Menu;

        menu.begin(0);
        // Right, starting from where begin leaves the cursor, lands on the first item added;
        // further down, Left wraps to the last one.
        menu.setInput(Clock.Input(right: true), 10);
        menu.setInput(Clock.Input(enter: true), 300);
        Assert.Equal("鍵", menu.SelectedItem);
        // Once a choice is made, more input leaves it as it is until unlockSelect releases it.
        menu.setInput(Clock.Input(right: true), 600);
        Assert.Equal("鍵", menu.SelectedItem);
        menu.unlockSelect();
        Assert.False(menu.IsSelected);

        menu.begin(1000);
        menu.setInput(Clock.Input(left: true), 1010);
        menu.setInput(Clock.Input(), 1300);
        menu.setInput(Clock.Input(enter: true), 1310);
        Assert.Equal("桜", menu.SelectedItem);

        // After end at 1400, the menu is still closing at 1500 and is closed by 1700.
        menu.end(1400);
        menu.Update(1500);
        Assert.True(menu.IsEnding);
        menu.Update(1700);
        Assert.True(menu.IsEnd);
    }

    [Fact]
    public void XOpensTheMenuBackClosesItAndSaveLeavesTheRoom()
    {
        // Reopened from its own lines, the room is expected to be walking after 1100 ms, unlike a
        // brand-new room, which starts on its opening lines.
        Room1Probe room = Room1Probe.Open(game, Room1Probe.Open(game).Lines());
        Clock clock = new Clock();
        clock.Run(room, 1100);
        clock.Press(room, Keys.X);
        Assert.Equal(Room1Probe.MenuMode, room.Mode);
        clock.Press(room, Keys.Back);
        // The 400 ms run gives the menu time to close before the mode is back to walking.
        clock.Run(room, 400);
        Assert.Equal(Room1Probe.WalkMode, room.Mode);

        clock.Press(room, Keys.X);
        // Enter right after the menu opens takes its first entry, which must end the room with the
        // save message.
        clock.Press(room, Keys.Enter);
        clock.RunUntilEnded(room, 2000);
        Assert.Equal("GameStage Ended Save", room.EndedMsg);
    }

    [Fact]
    public void TheItemsGoIntoTheStageDataAndComeBack()
    {
        Room1Probe room = Room1Probe.Open(game);
        room.addItem("鍵", "room1/item/key", "古い鍵。");
        room.addItem("桜", "room1/item/sakura", "桜の札。");
        room.addItem("松", "room1/item/matsu", "松の札。");
        // After the removal, the rename and the new texture, the lines must lack the removed item
        // and hold the new texture path, and a room reopened from them must write them out
        // unchanged.
        room.removeItem("桜");
        room.changeItemName("松", "紅葉");
        room.changeItemTexture("紅葉", "room1/item/momiji");
        List<string> lines = room.Lines();

        Room1Probe resumed = Room1Probe.Open(game, lines);
        Assert.Equal(lines, resumed.Lines());
        Assert.DoesNotContain("桜", lines);
        Assert.Contains("room1/item/momiji", lines);
    }
}
