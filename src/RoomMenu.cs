/*
 * Runs the room's item menu: a panel of icons with Save in slot 0 and collected items after it, a
 * cursor, and the name and explanation of the entry under it. The room calls begin to open it,
 * then setInput, Update and Draw each frame. Once a choice is made, IsSelected and SelectedItem
 * hold it, and input is ignored until unlockSelect. end starts a 300 ms fade that Update turns
 * into IsEnd. Items are added and changed by name, and save and load turn them into lines of the
 * stage data.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MayonakaMayoiga
{
    /// <summary>
    /// 部屋のアイテムメニュー。The Save entry comes first, then the items in the order they were
    /// got. A choice is held until unlockSelect; end closes the menu with a short fade.
    /// </summary>
    public class RoomMenu
    {
        /// <summary>
        /// The name SelectedItem returns when slot 0 is chosen.
        /// </summary>
        public static string ITEM_SAVE = "セーブ";

        /// <summary>
        /// Marker lines that bracket the item block in the save data; load checks the start marker
        /// first.
        /// </summary>
        static protected string saveDataStart = "RoomMenu Items START ----------";
        static protected string saveDataEnd = "RoomMenu Items END ----------";
        static protected double msecFadeDur = 300;
        /// <summary>
        /// Minimum gap between two keyboard cursor moves, so a held key steps once every 200 ms.
        /// </summary>
        static protected int msecMenuWeightDur = 200;
        static protected Rectangle panelRect = new Rectangle(100, 380, 600, 200);
        static protected Vector2 iconAreaPos = new Vector2(120, 395);
        /// <summary>
        /// Icons are 60 px on a 70 px grid, eight per row, and entryRect turns an index into that
        /// grid.
        /// </summary>
        static protected int iconSize = 60;
        static protected int iconInterval = 70;
        static protected int iconsPerRow = 8;
        static protected Vector2 namePos = new Vector2(120, 470);
        static protected Vector2 expPos = new Vector2(120, 510);

        protected class Item
        {
            public string Name;
            public string TexturePath;
            public string Exp;
            public Texture2D Texture;
        }

        protected GameStage_Room room;
        protected List<Item> items = new List<Item>();
        protected Texture2D backgroundTexture;
        protected Texture2D cursorTexture;
        protected Texture2D saveTexture;
        protected SpriteFont font;

        protected int cursorPos = 0;
        protected bool isSelected = false;
        protected string selectedItem = null;
        protected bool isEnding = false;
        protected bool isEnd = false;
        protected double msecBeginTime = 0;
        protected double msecEndBeginTime = 0;
        protected double msecProgressTime = 0;
        /// <summary>
        /// Null until the first keyboard move after begin, so that first move is never delayed.
        /// </summary>
        protected double? msecMenuWeightBegin = null;
        protected bool canEnter = false;
        protected bool canMouseL = false;

        public bool IsSelected
        {
            get { return isSelected; }
        }
        public string SelectedItem
        {
            get { return selectedItem; }
        }
        public bool IsEnding
        {
            get { return isEnding; }
        }
        public bool IsEnd
        {
            get { return isEnd; }
        }

        public RoomMenu(GameStage_Room _room)
        {
            room = _room;
            backgroundTexture = room.Game.Content.Load<Texture2D>("room/menu/background");
            cursorTexture = room.Game.Content.Load<Texture2D>("room/menu/cursor");
            saveTexture = room.Game.Content.Load<Texture2D>("room/menu/save");
            font = room.Game.Content.Load<SpriteFont>("room/roomFont");
        }

        // 項目数（セーブ＋アイテム）
        protected int entryNumber
        {
            get { return items.Count + 1; }
        }

        protected string entryName(int index)
        {
            return index == 0 ? ITEM_SAVE : items[index - 1].Name;
        }

        protected Rectangle entryRect(int index)
        {
            // Entry 9 falls in row 1, column 1: (120 + 70, 395 + 70) = (190, 465), 60 px square.
            return new Rectangle((int)iconAreaPos.X + (index % iconsPerRow) * iconInterval,
                (int)iconAreaPos.Y + (index / iconsPerRow) * iconInterval, iconSize, iconSize);
        }

        public void begin(double _msecProgressTime)
        {
            msecBeginTime = _msecProgressTime;
            msecProgressTime = _msecProgressTime;
            // Reopening always puts the cursor back on Save and clears any earlier choice and
            // fade.
            cursorPos = 0;
            isSelected = false;
            selectedItem = null;
            isEnding = false;
            isEnd = false;
            msecMenuWeightBegin = null;
            // The press that opened the menu may still be held.
            canEnter = false;
            canMouseL = false;
        }

        public void end(double _msecProgressTime)
        {
            // isEnding blocks selection in setInput and makes Draw fade the panel out.
            isEnding = true;
            msecEndBeginTime = _msecProgressTime;
        }

        public void unlockSelect()
        {
            isSelected = false;
            selectedItem = null;
        }

        public void setInput(InputState iState, double _msecProgressTime)
        {
            if (!isSelected && !isEnding)
            {
                if (msecMenuWeightBegin == null || _msecProgressTime - msecMenuWeightBegin >= msecMenuWeightDur)
                {
                    int move = 0;
                    if (iState.doRight || iState.doDown) move = 1;
                    // Left or up is tested last, so pressing both directions moves back.
                    if (iState.doLeft || iState.doUp) move = -1;
                    if (move != 0)
                    {
                        room.playSE("move");
                        // Adding entryNumber keeps the sum non-negative before the modulo: with 4
                        // entries, moving back from 0 gives (0 - 1 + 4) % 4 = 3, the last item.
                        cursorPos = (cursorPos + move + entryNumber) % entryNumber;
                        msecMenuWeightBegin = _msecProgressTime;
                    }
                }
                int mouseEntry = -1;
                for (int i = 0; i < entryNumber; i++)
                {
                    // The last matching rectangle wins, but none overlap because the 70 px spacing
                    // exceeds the 60 px icons.
                    if (entryRect(i).Contains((int)iState.mousePos.X, (int)iState.mousePos.Y))
                    {
                        mouseEntry = i;
                    }
                }
                // Hovering moves the cursor only while isMouseOn and only when it lands on a
                // different entry, so the sound plays once per change.
                if (iState.isMouseOn && mouseEntry >= 0 && mouseEntry != cursorPos)
                {
                    room.playSE("move");
                    cursorPos = mouseEntry;
                }
                // Both inputs select cursorPos; a click counts only while the pointer is over some
                // entry.
                if (iState.doEnter && canEnter || iState.doMouseL && canMouseL && mouseEntry >= 0)
                {
                    isSelected = true;
                    selectedItem = entryName(cursorPos);
                }
            }
            // Computed after the checks, so a held Enter or button selects once; a pointer outside
            // the display leaves canMouseL false.
            canEnter = !iState.doEnter;
            canMouseL = iState.isMouseInDisplay && !iState.doMouseL;
        }

        public void Update(double _msecProgressTime)
        {
            msecProgressTime = _msecProgressTime;
            // After 300 ms of fade-out, isEnd turns true and isEnding clears.
            if (isEnding && msecProgressTime - msecEndBeginTime >= msecFadeDur)
            {
                isEnding = false;
                isEnd = true;
            }
        }

        public void Draw(SpriteBatch spriteBatch)
        {
            // The panel fades in over 300 ms from begin, reaching 0.5 at 150 ms. While ending, it
            // falls from 1 to 0 over the same time, clamped at 0.
            double alpha = Math.Min(1, (msecProgressTime - msecBeginTime) / msecFadeDur);
            if (isEnding)
            {
                alpha = Math.Max(0, 1 - (msecProgressTime - msecEndBeginTime) / msecFadeDur);
            }
            Color color = new Color(255, 255, 255, (int)(255 * alpha));
            spriteBatch.Draw(backgroundTexture, panelRect, color);
            for (int i = 0; i < entryNumber; i++)
            {
                // Slot 0 draws the save icon, and every other slot draws items[i - 1].
                spriteBatch.Draw(i == 0 ? saveTexture : items[i - 1].Texture, entryRect(i), color);
            }
            spriteBatch.Draw(cursorTexture, entryRect(cursorPos), color);
            Color textColor = new Color(0, 0, 0, (int)(255 * alpha));
            spriteBatch.DrawString(font, entryName(cursorPos), namePos, textColor);
            // Save has no explanation line.
            if (cursorPos > 0)
            {
                spriteBatch.DrawString(font, items[cursorPos - 1].Exp, expPos, textColor);
            }
        }

        public void addItem(String name, String texturePath, String exp)
        {
            Item item = new Item();
            item.Name = name;
            item.Exp = exp;
            items.Add(item);
            // The texture is loaded by matching on the name, so with a duplicate name every item
            // of that name gets this texture.
            changeItemTexture(name, texturePath);
        }

        public void removeItem(String name)
        {
            // Removes every item with this name, and does nothing if none match.
            items.RemoveAll(item => item.Name.Equals(name));
        }

        public void changeItemName(String name, String newName)
        {
            items.ForEach(item => { if (item.Name.Equals(name)) item.Name = newName; });
        }

        public void changeItemTexture(String name, String newTexPath)
        {
            items.ForEach(item =>
            {
                if (item.Name.Equals(name))
                {
                    item.TexturePath = newTexPath;
                    // ContentManager caches by asset name, so a path loaded before returns the
                    // same texture.
                    item.Texture = room.Game.Content.Load<Texture2D>(newTexPath);
                }
            });
        }

        public void changeItemExp(String name, String newExp)
        {
            items.ForEach(item => { if (item.Name.Equals(name)) item.Exp = newExp; });
        }

        /// <summary>
        /// Three lines per item (name, texture path, explanation) between the marker lines.
        /// </summary>
        public void save(List<string> data)
        {
            // Two items give 2 + 3 × 2 = 8 lines.
            data.Add(saveDataStart);
            items.ForEach(item =>
            {
                data.Add(item.Name);
                data.Add(item.TexturePath);
                data.Add(item.Exp);
            });
            data.Add(saveDataEnd);
        }

        /// <summary>
        /// Returns the index just past this block, as Figure3D.load does.
        /// </summary>
        public int load(List<string> data)
        {
            int index = 0;
            items.Clear();
            // If the first line is not the start marker, no items are read and the return value
            // counts only that one line as used.
            if (data[index].Equals(saveDataStart))
            {
                index++;
                // Reads name, path and explanation triples until the end marker, so a block with
                // two items returns 8.
                while (!data[index].Equals(saveDataEnd))
                {
                    // addItem reloads each texture from its saved path.
                    addItem(data[index], data[index + 1], data[index + 2]);
                    index += 3;
                }
            }
            index++;
            return index;
        }
    }
}
