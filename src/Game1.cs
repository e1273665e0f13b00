using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace MayonakaMayoiga
{
    /// <summary>
    /// This is the main type for your game.
    /// </summary>
    public class Game1 : Microsoft.Xna.Framework.Game
    {
        private GameProgress currentProgress;
        private GameState currentGameState;
        GraphicsDeviceManager graphics;
        SpriteBatch spriteBatch;
        private MouseState preMouseState;
        /// <summary>
        /// The pointer hides after 3000 ms without any change in position.
        /// </summary>
        private static double msecMouseDrawDur = 3 * 1000;
        WatchTimeRular timeRular;
        int selectedFileNumber = 0;
        double? msecMouseDrawTime = null;

        public Game1()
        {
            graphics = new GraphicsDeviceManager(this);
            // InputState and every screen's layout assume an 800x600 back buffer.
            graphics.PreferredBackBufferWidth = 800;
            graphics.PreferredBackBufferHeight = 600;
            Content.RootDirectory = "Content";

            // This runs after graphics is created, because setNewGameState reads
            // graphics.IsFullScreen.
            setNewGameState();

            timeRular = new WatchTimeRular(this);
            Services.AddService(typeof(ITimeRular), timeRular);
        }

        /// <summary>
        /// Allows the game to perform any initialization it needs to before starting to run.
        /// This is where it can query for any required services and load any non-graphic
        /// related content.  Calling base.Initialize will enumerate through any components
        /// and initialize them as well.
        /// </summary>
        protected override void Initialize()
        {
            IsMouseVisible = true;
            currentProgress = new OpCredit(this);
            Components.Add(currentProgress);
            // Begin is called after the component is added, matching the order used for each
            // switch in Update.
            currentProgress.Begin();
            
            base.Initialize();
        }

        /// <summary>
        /// LoadContent will be called once per game and is the place to load
        /// all of your content.
        /// </summary>
        protected override void LoadContent()
        {
            // Create a new SpriteBatch, which can be used to draw textures.
            spriteBatch = new SpriteBatch(GraphicsDevice);
        }

        /// <summary>
        /// UnloadContent will be called once per game and is the place to unload
        /// all content.
        /// </summary>
        protected override void UnloadContent()
        {
        }

        /// <summary>
        /// Allows the game to run logic such as updating the world,
        /// checking for collisions, gathering input, and playing audio.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Update(GameTime gameTime)
        {
            timeRular.Update();
            timeRular.beginMark(2, "Update_Game", Color.Red);
            // Allows the game to exit
            if (GamePad.GetState(PlayerIndex.One).Buttons.Back == ButtonState.Pressed ||
                Keyboard.GetState().IsKeyDown(Keys.Escape))
            {
                this.Exit();
            }
            // This seeds the timer on the first frame. A null value would make the comparison
            // below always false, so the pointer would never hide.
            if (!msecMouseDrawTime.HasValue)
                msecMouseDrawTime = gameTime.TotalGameTime.TotalMilliseconds;
            MouseState currentMouseState = Mouse.GetState();
            if (currentMouseState.X != preMouseState.X
                || currentMouseState.Y != preMouseState.Y)
            {
                msecMouseDrawTime = gameTime.TotalGameTime.TotalMilliseconds;
                if (!IsMouseVisible)
                    IsMouseVisible = true;
            }
            else if (gameTime.TotalGameTime.TotalMilliseconds - msecMouseDrawTime > msecMouseDrawDur)
            {
                if (IsMouseVisible)
                    IsMouseVisible = false;
            }
            // Only X and Y are compared, so button presses alone do not keep the pointer visible.
            preMouseState = currentMouseState;
            // The active screen signals a switch through IsEnded. Its EndedMsg string selects the
            // next screen below.
            if (currentProgress.IsEnded)
            {
                string nextStage = currentProgress.EndedMsg;
                // Stage data is read from the finished screen before it is removed and disposed.
                currentGameState.saveStageData(currentProgress);
                // Clearing the components stops the finished screen from getting further Update
                // and Draw calls.
                Components.Clear();
                currentProgress.Dispose();
                // TotalGameTime is the time since the game started, not the time since the last
                // switch.
                currentGameState.addTotalTime(gameTime.TotalGameTime);
                if (nextStage.Equals("Op Credit Ended"))
                {
                    currentProgress = new Start(this);
                }
                else if (nextStage.Equals("Start Ended NewGame"))
                {
                    // The state is replaced before asking it for a stage, so a new game starts
                    // from a fresh GameState.
                    setNewGameState();
                    currentProgress = currentGameState.getGameStage(this);
                }
                else if (nextStage.Equals("Start Ended Continue"))
                {
                    string[] fileDes = new string[GameState.FileNumber];
                    TimeSpan[] fileTimeSpan = new TimeSpan[GameState.FileNumber];
                    currentGameState.getFileDes(fileDes, fileTimeSpan);
                    currentProgress = new Load(this, fileDes, fileTimeSpan, selectedFileNumber);
                }
                else if (nextStage.Equals("Start Ended Config"))
                {
                    currentProgress = new Config(this, true, graphics);
                }
                else if (nextStage.StartsWith("Load Ended Selected"))
                {
                    // The "+ 1" skips one separator after the prefix, so "Load Ended Selected 2"
                    // gives "2". Anything after it that is not an integer makes int.Parse throw.
                    string numStr = nextStage.Substring("Load Ended Selected".Length + 1);
                    selectedFileNumber = int.Parse(numStr);
                    // The slot must be loaded first, because getGameStage builds the stage from
                    // the loaded state.
                    currentGameState.load(selectedFileNumber);
                    currentProgress = currentGameState.getGameStage(this);
                }
                else if (nextStage.Equals("Load Ended Canseld"))
                {
                    currentProgress = new Start(this);
                }
                else if (nextStage.StartsWith("Save Ended Selected"))
                {
                    // Same message format as the load case. The number picked here also becomes
                    // the default slot shown by later Load and Save screens.
                    string numStr = nextStage.Substring("Save Ended Selected".Length + 1);
                    selectedFileNumber = int.Parse(numStr);
                    currentGameState.save(selectedFileNumber);
                    currentProgress = currentGameState.getGameStage(this);
                }
                else if (nextStage.Equals("Save Ended Canseld"))
                {
                    // Cancelling a save returns to the current stage without changing the state.
                    currentProgress = currentGameState.getGameStage(this);
                }
                else if (nextStage.Equals("Config Ended Start"))
                {
                    currentProgress = new Start(this);
                    currentGameState.configSave();
                }
                else if (nextStage.Equals("Config Ended Menu"))
                {
                    currentProgress = currentGameState.getGameStage(this);
                    currentGameState.configSave();
                }
                else if (nextStage.Equals("Config Ended End"))
                {
                    // Settings are written before exiting so they are not lost.
                    currentGameState.configSave();
                    this.Exit();
                }
                else if (nextStage.Equals("GameStage Ended Save"))
                {
                    string[] fileDes = new string[GameState.FileNumber];
                    TimeSpan[] fileTimeSpan = new TimeSpan[GameState.FileNumber];
                    currentGameState.getFileDes(fileDes, fileTimeSpan);
                    currentProgress = new Save(this, fileDes, fileTimeSpan, selectedFileNumber);
                }
                else if (nextStage.Equals("GameStage Ended Config"))
                {
                    currentProgress = new Config(this, false, graphics);
                }
                else if (nextStage.Equals("GameStage Ended Next"))
                {
                    currentGameState.goNextStage();
                    currentProgress = currentGameState.getGameStage(this);
                }
                else if (nextStage.Equals("GameStage Ended Back"))
                {
                    currentGameState.goBackStage();
                    currentProgress = currentGameState.getGameStage(this);
                }
                else if (nextStage.Equals("GameStage Ended End"))
                {
                    currentProgress = new Advertisement(this);
                }
                else if (nextStage.Equals("Advertisement Ended"))
                {
                    currentProgress = new OpCredit(this);
                    setNewGameState();
                }
                else{
                    // An unrecognised message falls back to a plain GameProgress, so there is
                    // always an active component.
                    currentProgress = new GameProgress(this);
                }
                Components.Add(currentProgress);
                currentProgress.Begin();
                timeRular.addComponent(this);
            }
            base.Update(gameTime);
            timeRular.endMark(2, "Update_Game");
        }

        protected void setNewGameState()
        {
            currentGameState = new GameState(this);
            // ToggleFullScreen only flips the mode, so it is called only when the saved setting
            // and the current mode differ.
            if((currentGameState.IsFullScreen && !graphics.IsFullScreen)
                || ( !currentGameState.IsFullScreen && graphics.IsFullScreen))
            {
                graphics.ToggleFullScreen();
            }
            // GameServiceContainer.AddService throws if the type is already registered, so the
            // previous state is removed first. On the first call nothing is registered yet.
            Services.RemoveService(typeof(IGameState));
            Services.AddService(typeof(IGameState), currentGameState);
        }

        /// <summary>
        /// This is called when the game should draw itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Draw(GameTime gameTime)
        {
            timeRular.beginMark(3, "Draw_Game", Color.Green);
            GraphicsDevice.Clear(Color.CornflowerBlue);
            base.Draw(gameTime);
            timeRular.endMark(3, "Draw_Game");
        }
    }
}
