/*
 * A rectangle with double-precision position and size, exposing its four edges and a test for
 * whether a point lies inside it.
 */
using Microsoft.Xna.Framework;

namespace MayonakaMayoiga
{
    public class DoubleRectangle
    {
        public double X;
        public double Y;
        public double Width;
        public double Height;

        public double Left
        {
            get { return X; }
        }

        public double Right
        {
            // Right and Bottom are computed on each read from the public fields, so they follow
            // any change to X, Y, Width or Height.
            get { return X + Width; }
        }

        public double Top
        {
            get { return Y; }
        }

        public double Bottom
        {
            get { return Y + Height; }
        }

        public DoubleRectangle()
        {
            X = 0;
            Y = 0;
            Width = 0;
            Height = 0;
        }

        public DoubleRectangle(double x,double y,double width,double height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        /// <summary>
        /// Edges are inclusive: for X=0 and Width=10, points at X 0 and X 10 both count. A negative
        /// width or height makes every point fail.
        /// </summary>
        public bool contains(Vector2 point)
        {
            if (this.X <= point.X && point.X <= this.X + this.Width &&
                this.Y <= point.Y && point.Y <= this.Y + this.Height)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
