/*
 * Adapts the shared save/load slot screen for saving. It loads the save-slot texture and answers
 * yes to both selection checks, so any slot can be picked without a confirmation step. When asked
 * for a new description, it writes the current stage name and total play time into the selected
 * slot's entries.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using System.IO.IsolatedStorage;
using System.Xml.Serialization;

namespace MayonakaMayoiga
{
    public class Save : SaveAndLoad
    {
        protected Save(Game game) : base(game)
        {
            gameProgressName = "Save";
        }

        public Save(Game game, string[] fileDesStr, TimeSpan[] fileDesTime, int _selectedFileNumber) : base(game, fileDesStr, fileDesTime, _selectedFileNumber)
        {
            gameProgressName = "Save";
        }

        public override void Initialize()
        {
            base.Initialize();
        }

        protected override void LoadContent()
        {
            slotTexture = Game.Content.Load<Texture2D>("saveAndLoad/slot_save");
            base.LoadContent();
        }

        protected override void UnloadContent()
        {
            base.UnloadContent();
        }

        protected override bool canSelect()
        {
            return true;
        }
        protected override bool confirmSelect()
        {
            return true;
        }

        protected override void setNewDes()
        {
            fileDesStr[selectedFileNumber] = gameState.CurrentStageName;
            // Days are folded into the hour count, so 1 day 2 h 5 min 9 s becomes 26:05:09, and
            // milliseconds are dropped.
            fileDesTime[selectedFileNumber] = new TimeSpan(gameState.TotalTime.Days * 24 + gameState.TotalTime.Hours,
                gameState.TotalTime.Minutes, gameState.TotalTime.Seconds);
        }
        protected override void soundSel()
        {
            soundSE.PlayCue("sel");
        }
        protected override bool checkSEEnd()
        {
            return true;
        }
    }
}
