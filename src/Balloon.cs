/*
 * Holds one balloon's text, size and timing. Subclasses supply the textures, rectangles and
 * per-frame colours through three abstract hooks, and Draw paints these under the text. The
 * constructor wraps the text and sizes the box from character counts, then calls _setTexture. A
 * caller starts the balloon with begin and drives it each frame with Update. Update runs the
 * appearing hook until end is called and the disappearing hook after that. The caller then polls
 * IsEnd to learn when the fade-out has lasted msecBalloonDisAppDur.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MayonakaMayoiga
{
    /// <summary>
    /// 吹き出しの基底クラス。文字数から大きさを決め、出現・消滅のフェードはサブクラスが色に反映する。
    /// dialogPosition is the bottom-left corner of the text; the text is drawn dialogHeight above it,
    /// its lines broken where the text does and wrapped at the width.
    /// </summary>
    public abstract class Balloon
    {
        protected string type;
        protected double msecBalloonAppDur;
        protected double msecBalloonDisAppDur;
        /// <summary>
        /// The three lists are parallel: Draw reads all three at the same index, so each texture
        /// needs a rectangle and a colour at the same position.
        /// </summary>
        protected List<Texture2D> balloonTextures = new List<Texture2D>();
        protected List<Rectangle> balloonRects = new List<Rectangle>();
        protected List<Color> balloonColor = new List<Color>();
        protected Color dialogColor;
        protected Vector2 dialogPosition;
        protected float dialogWidth;
        protected float dialogHeight;
        protected string dialogStr;
        protected SpriteFont font;
        protected double msecBeginTime;
        /// <summary>
        /// Null means end has not been called yet; this picks which hook Update runs and keeps
        /// IsEnd false.
        /// </summary>
        protected double? msecDisAppbeginTime = null;
        protected double msecProgressTime;

        /// <summary>
        /// True once the balloon has faded out after end().
        /// </summary>
        public bool IsEnd
        {
            // With end called at 1000 and msecBalloonDisAppDur 300, this turns true once Update
            // has passed a time of 1300 or more.
            get { return msecDisAppbeginTime != null && msecProgressTime - msecDisAppbeginTime >= msecBalloonDisAppDur; }
        }

        /// <summary>
        /// Leaves font null, so Draw paints only the textures and skips the text.
        /// </summary>
        protected Balloon() { }

        public Balloon(Vector2 _dialogPosition, float _dialogWidthChar, float _dialogHeightChar, string _dialogStr, Game game)
        {
            font = game.Content.Load<SpriteFont>("room/roomFont");
            dialogPosition = _dialogPosition;
            // 幅（文字数）を超える行は折り返す
            int widthChar = (int)_dialogWidthChar;
            // A width of 5 and a line of 12 characters give (12+4)/5 = 3 pieces of 5, 5 and 2
            // characters. Math.Max keeps an empty line as one empty piece. A width under 1 after
            // truncation skips wrapping, which also avoids dividing by zero.
            dialogStr = widthChar <= 0 ? _dialogStr : string.Join("\n", _dialogStr.Split('\n').SelectMany(line =>
                Enumerable.Range(0, Math.Max(1, (line.Length + widthChar - 1) / widthChar))
                    .Select(i => line.Substring(i * widthChar, Math.Min(widthChar, line.Length - i * widthChar)))));
            // One full-width character per width unit, one line per height unit.
            dialogWidth = _dialogWidthChar * font.MeasureString("あ").X;
            dialogHeight = _dialogHeightChar * font.LineSpacing;
            // Runs the subclass hook inside the base constructor, so an override sees the fields
            // set above but not anything its own constructor body assigns afterwards.
            _setTexture(game);
        }

        protected abstract void _setTexture(Game game);
        protected abstract void _setBalloonApp(double msecProgressTime);
        protected abstract void _setBalloonDisApp(double msecProgressTime);

        public void begin(double _msecProgressTime)
        {
            // Clearing the end time lets a faded balloon be shown again, and the Update call sets
            // its first colours before the next Draw.
            msecBeginTime = _msecProgressTime;
            msecDisAppbeginTime = null;
            Update(_msecProgressTime);
        }

        /// <summary>
        /// Starts the fade-out; a second call keeps the first start time.
        /// </summary>
        public void end(double _msecProgressTime)
        {
            if (msecDisAppbeginTime == null)
            {
                msecDisAppbeginTime = _msecProgressTime;
            }
        }

        public void Update(double _msecProgressTime)
        {
            msecProgressTime = _msecProgressTime;
            if (msecDisAppbeginTime == null)
            {
                _setBalloonApp(msecProgressTime);
            }
            else
            {
                _setBalloonDisApp(msecProgressTime);
            }
        }

        public void Draw(SpriteBatch spriteBatch)
        {
            for (int i = 0; i < balloonTextures.Count; i++)
            {
                spriteBatch.Draw(balloonTextures[i], balloonRects[i], balloonColor[i]);
            }
            if (font != null && balloonColor.Count > 0)
            {
                // 文字は吹き出しと一緒にフェードする
                Color col = new Color(dialogColor.R, dialogColor.G, dialogColor.B, (byte)(dialogColor.A * balloonColor[0].A / 255));
                // Text is drawn from dialogHeight above dialogPosition, so the block of lines sits
                // above that corner.
                spriteBatch.DrawString(font, dialogStr, dialogPosition - new Vector2(0, dialogHeight), col);
            }
        }
    }
}
