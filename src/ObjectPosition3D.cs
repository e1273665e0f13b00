/*
 * An axis-aligned box given by a corner (x, y, z) and a size along each axis. It can be copied and
 * tested for full containment of another box, either in 3D or on x and z only. It can also be
 * tested for overlap against the region from the origin to its far corner, and its corner can be
 * converted to a Vector3.
 */
using Microsoft.Xna.Framework;

namespace MayonakaMayoiga
{
    public class ObjectPosition3D
    {
        public double x;
        public double y;
        public double z;
        public double sizeX;
        public double sizeY;
        public double sizeZ;

        public ObjectPosition3D(double _x, double _y, double _z, double _sizeX, double _sizeY, double _sizeZ)
        {
            x = _x;
            y = _y;
            z = _z;
            sizeX = _sizeX;
            sizeY = _sizeY;
            sizeZ = _sizeZ;
        }

        /// <summary>
        /// Returns a new box with the same six values, so changing the copy leaves this box
        /// untouched.
        /// </summary>
        public ObjectPosition3D Crone()
        {
            return new ObjectPosition3D(x, y, z, sizeX, sizeY, sizeZ);
        }

        /// <summary>
        /// True when op lies entirely inside this box on all three axes, faces included; a box
        /// therefore contains itself.
        /// </summary>
        public bool contains(ObjectPosition3D op)
        {
            if (x <= op.x &&
                op.x + op.sizeX <= x + sizeX &&
                y <= op.y &&
                op.y + op.sizeY <= y + sizeY &&
                z <= op.z &&
                op.z + op.sizeZ <= z + sizeZ)
            {
                return true;
            }
            else
            {
                return false;
            }

        }

        /// <summary>
        /// Same test with y ignored, so op may sit at any height.
        /// </summary>
        public bool contains2D(ObjectPosition3D op)
        {
            if (x <= op.x &&
                op.x + op.sizeX <= x + sizeX &&
                z <= op.z &&
                op.z + op.sizeZ <= z + sizeZ)
            {
                return true;
            }
            else
            {
                return false;
            }

        }

        public bool isFront(ObjectPosition3D op)
        {
            // This box spans from the origin to its far corner. Example: x=2 with sizeX=3 gives
            // 0..5 on x, which an op starting at x=4 overlaps.
            var thisModified = new ObjectPosition3D(0, 0, 0, x + sizeX, y + sizeY, z + sizeZ);
            if (isIntersect(thisModified.x, thisModified.sizeX, op.x, op.sizeX) &&
                isIntersect(thisModified.y, thisModified.sizeY, op.y, op.sizeY) &&
                isIntersect(thisModified.z, thisModified.sizeZ, op.z, op.sizeZ))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Open overlap test of two intervals: touching ends do not count, and only the width of
        /// the interval that starts first is used. Example: x1=0, width1=5 and x2=5 gives false
        /// because 5 &lt; 5 fails. With equal starts, the second interval's width decides.
        /// </summary>
        protected bool isIntersect(double x1, double width1, double x2, double width2)
        {
            //1が先にあるとき
            if (x1 < x2)
            {
                if (x2 < x1 + width1)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                if (x1 < x2 + width2)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        public Vector3 toVector3()
        {
            // Only the corner is converted; the sizes are dropped and the doubles are narrowed to
            // float.
            return new Vector3((float)x, (float)y, (float)z);
        }


    }
}
