/*
 * Holds one room sprite with an optional height-map texture, a screen position and one or more 3D
 * positions. It draws the sprite shifted by an offset, reports whether any of its 3D positions is
 * in front of a given one, and reads a height from the height map at a screen point. Update and
 * setAction do nothing here and are meant to be overridden; the protected constructor leaves every
 * field unset for subclasses to fill.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using System;
using System.Collections.Generic;



namespace MayonakaMayoiga
{
    public class RoomObject
    {
        /// <summary>
        /// Sentinel height returned by getHeight when a point has no usable height.
        /// </summary>
        static int noTexture = 99999;
        protected string name;
        protected Texture2D objectTexture;
        protected Texture2D heightTexture;
        protected Vector2 position2D;
        protected List<ObjectPosition3D> position3Ds;
        protected bool isBackground;

        public bool IsVisible;

        public string Name
        {
            get
            {
                return name;
            }
        }

        public List<ObjectPosition3D> Position3Ds
        {
            get
            {
                return position3Ds;
            }
        }

        public bool IsBackground
        {
            get
            {
                return isBackground;
            }
        }

        public bool IsPlaying = false;

        protected RoomObject()
        { }

        public RoomObject(string _name, Texture2D _objectTexture, Texture2D _heightTexture, Vector2 _position2D, ObjectPosition3D _position3D, bool _isBackground ,bool _isVisible)
        {
            name = _name;
            objectTexture = _objectTexture;
            heightTexture = _heightTexture;
            position2D = _position2D;
            position3Ds = new List<ObjectPosition3D>();
            position3Ds.Add(_position3D);
            isBackground = _isBackground;

            IsVisible = _isVisible;
        }

        public RoomObject(string _name, Texture2D _objectTexture, Texture2D _heightTexture, Vector2 _position2D, List<ObjectPosition3D> _position3Ds, bool _isBackground, bool _isVisible)
        {
            name = _name;
            objectTexture = _objectTexture;
            heightTexture = _heightTexture;
            position2D = _position2D;
            // The caller's list is stored by reference, so later changes to it show through
            // Position3Ds.
            position3Ds = _position3Ds;
            isBackground = _isBackground;

            IsVisible = _isVisible;
        }

        public virtual void Update(double msecProgressTime)
        {
        }

        public virtual void Draw(SpriteBatch spritebatch, Vector2 posDiff)
        {
            // The sprite is drawn untinted at its own position plus the caller's offset.
            spritebatch.Draw(objectTexture, position2D + posDiff, Color.White);
        }

        /// <summary>
        /// 正面にあるかどうかを判断する。
        /// </summary>
        /// <param name="pos1">自分のオブジェクト</param>
        public Boolean isFront(ObjectPosition3D pos1)
        {
            bool ret = false;
            // Once any stored position reports true, ret stays true; an empty list yields false.
            this.Position3Ds.ForEach(pos2 => ret = ret || pos2.isFront(pos1));
            return ret;
        }

        public virtual void setAction(string action, double msecBeginTime)
        {
            // Default: nothing
        }

        public static int NOTEXTURE { get { return noTexture; } }
        public int getHeight(int x, int y)
        {
            if (heightTexture == null)
                return NOTEXTURE;

            // Bounds come from the sprite's size; the height map is sampled at the same local
            // coordinates.
            if (position2D.X <= x && x < position2D.X + objectTexture.Width
                && position2D.Y <= y && y < position2D.Y + objectTexture.Height)
            {
                Rectangle rect = new Rectangle(x - (int)position2D.X, y - (int)position2D.Y, 1, 1);
                Color[] cols = new Color[1];
                heightTexture.GetData<Color>(0, rect, cols, 0, 1);
                // Pixels that are not fully opaque count as having no height.
                if (cols[0].A != 255)
                    return NOTEXTURE;

                // Red 128 maps to 0, and each step is 4, so red 130 gives 8 and red 100 gives
                // -112. Red 240 and above is forced to 0, so the largest height is 444, from red
                // 239.
                int height = (cols[0].R - 128) * 4;
                if (cols[0].R >= 240)
                    height = 0;

                return height;
            }
            else
            {
                return NOTEXTURE;
            }
        }
    }
}
