/*
 * Tests GameState's play time, its save slots and its config file. The Save, Load and Config
 * screens are run through Clock as a player would use them, and the results are read back through
 * a fresh GameState, which acts as the game's next start. All saves and settings land in the
 * fixture's own data folder, which every test in the collection shares.
 */
using System;
using System.Collections.Generic;
using MayonakaMayoiga;
using Microsoft.Xna.Framework.Input;
using Xunit;

[Collection("game")]
public class GameStateTests
{
    private readonly TestGame game;

    public GameStateTests(GameFixture fixture)
    {
        game = fixture.Game;
    }

    /// <summary>
    /// Fills in one title per slot from the slot descriptions; the times go into an array that is
    /// thrown away.
    /// </summary>
    private static string[] slotTitles(GameState state)
    {
        string[] titles = new string[GameState.FileNumber];
        state.getFileDes(titles, new TimeSpan[GameState.FileNumber]);
        return titles;
    }

    [Fact]
    public void PlayTimeCountsFromTheLastScreenChangeEvenForANewState()
    {
        // A throwaway state sets the last screen change at 100 s. The new state then counts 130 −
        // 100 = 30 s plus 135 − 130 = 5 s, for a total of 35 s.
        new GameState(game).addTotalTime(TimeSpan.FromSeconds(100));
        GameState state = new GameState(game);
        state.addTotalTime(TimeSpan.FromSeconds(130));
        state.addTotalTime(TimeSpan.FromSeconds(135));
        Assert.Equal(TimeSpan.FromSeconds(35), state.TotalTime);
    }

    [Fact]
    public void SavingFromTheRoomFillsASlotThatResumesTheRoomAsItWas()
    {
        // The same pattern as above: the mark is set at 1000 s, so the later call at 1065 s adds
        // 65 s, which slot 1 must report after the save.
        new GameState(game).addTotalTime(TimeSpan.FromSeconds(1000));
        game.NewGameState();
        GameState state = game.State;
        // The room is rebuilt from a fresh room's lines with Phase set to "1", so it starts
        // partway into the puzzle.
        Room1Probe room = Room1Probe.Open(game, Room1Probe.Open(game).LinesWith((Room1Probe.Phase, "1")));
        room.Figure.setPosition(new Microsoft.Xna.Framework.Vector3(82, 0, 60), 0);
        // Running the walk check at this spot changes the room's lines before they are stored, so
        // the saved stage differs from a fresh one.
        room.CheckWalk();
        state.addTotalTime(TimeSpan.FromSeconds(1065));

        // What Game1 does: the stage's lines are kept, the Save screen runs, the slot is written.
        state.saveStageData(room);
        string[] titles = slotTitles(state);
        Save saveScreen = new Save(game, titles, new TimeSpan[GameState.FileNumber], 0);
        saveScreen.Initialize();
        Clock clock = new Clock();
        // The 1100 ms run lets the screen's opening pass before any key is taken. Down then Enter
        // choose slot 1.
        clock.Run(saveScreen, 1100);
        clock.Press(saveScreen, Keys.Down);
        clock.Press(saveScreen, Keys.Enter);
        clock.RunUntilEnded(saveScreen, 3000);
        Assert.Equal("Save Ended Selected 1", saveScreen.EndedMsg);
        state.saveStageData(saveScreen);
        state.save(1);

        // A new GameState reads the slots back as a later start would: slot 1 must carry the
        // current stage name and 65 s of play.
        GameState later = new GameState(game);
        string[] laterTitles = new string[GameState.FileNumber];
        TimeSpan[] laterTimes = new TimeSpan[GameState.FileNumber];
        later.getFileDes(laterTitles, laterTimes);
        Assert.Equal(state.CurrentStageName, laterTitles[1]);
        Assert.Equal(TimeSpan.FromSeconds(65), laterTimes[1]);
        // Loading slot 1 and building its stage must write out exactly the lines the room had.
        later.load(1);
        List<string> resumed = new List<string>();
        later.getGameStage(game).save(resumed);
        Assert.Equal(room.Lines(), resumed);
    }

    [Fact]
    public void TheLoadScreenRefusesAnEmptySlotAndTakesOneWithData()
    {
        // Only slot 1 holds data. The first Enter lands on slot 0, and the screen must still be
        // open 2500 ms later.
        string[] titles = { GameState.SaveTitleStrNodata, "部屋", GameState.SaveTitleStrNodata };
        Load load = new Load(game, titles, new TimeSpan[3], 0);
        load.Initialize();
        Clock clock = new Clock();
        clock.Run(load, 1100);
        clock.Press(load, Keys.Enter);
        clock.Run(load, 2500);
        Assert.False(load.IsEnded);
        clock.Press(load, Keys.Down);
        clock.Press(load, Keys.Enter);
        clock.RunUntilEnded(load, 3000);
        Assert.Equal("Load Ended Selected 1", load.EndedMsg);

        // A second Load screen on the same titles checks that Back ends it with its cancel message
        // instead of a slot.
        Load cancelled = new Load(game, titles, new TimeSpan[3], 0);
        cancelled.Initialize();
        clock.Run(cancelled, 1100);
        clock.Press(cancelled, Keys.Back);
        clock.RunUntilEnded(cancelled, 3000);
        Assert.Equal("Load Ended Canseld", cancelled.EndedMsg);
    }

    [Fact]
    public void ConfigChangesSurviveARestart()
    {
        game.NewGameState();
        bool autoDash = game.State.IsAutoDush;
        Config config = new Config(game, true, null);
        config.Initialize();
        Clock clock = new Clock();
        // The 250 ms runs space out the presses. Right on the first row is expected to flip auto
        // dash, and Left two rows down to bring the music volume below 1.
        clock.Run(config, 1100);
        clock.Press(config, Keys.Right);
        clock.Run(config, 250);
        clock.Press(config, Keys.Down);
        clock.Run(config, 250);
        clock.Press(config, Keys.Down);
        clock.Run(config, 250);
        clock.Press(config, Keys.Left);
        clock.Press(config, Keys.Back);
        clock.RunUntilEnded(config, 3000);
        Assert.Equal("Config Ended Start", config.EndedMsg);
        // configSave writes the settings out, and a new GameState must read both changes back.
        game.State.configSave();

        GameState restarted = new GameState(game);
        Assert.Equal(!autoDash, restarted.IsAutoDush);
        Assert.Equal(game.State.MusicVolume, restarted.MusicVolume);
        Assert.True(restarted.MusicVolume < 1.0f);
    }
}
