/*
 * Draws the figure as a lit box in 3D and places its screen anchors by projecting room
 * coordinates. _Initialize builds the box mesh once. _drawFigure renders it with the world, view
 * and projection matrices inherited from Figure3D. getScreenPosition maps a room point, scaled
 * down by ratio, to canvas pixels. _setScreenPosition uses it for the feet and for the top of the
 * head.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MayonakaMayoiga
{
    /// <summary>
    /// 3Dモデルで描画する視点主。Room points are projected through Figure3D's view and projection
    /// onto the room canvas that get3DPosition unprojects from.
    /// </summary>
    public class Figure3DXMotion : Figure3D
    {
        // 仮の体：主人公の大きさの箱（足元が原点）
        protected BasicEffect effect;
        protected VertexPositionNormalTexture[] vertices;
        protected short[] indices;

        public Figure3DXMotion(Game _game, GameStage_Room _room, Vector3 initPosition, float initRotation,
            List<Rectangle> _walkRects, List<int> _walkHeight, ObjectPosition3D[] _exits, ObjectPosition3D[] _entrances,
            Vector3 cameraPos, Vector3 cameraTarget, double filmSize, double f)
            : base(_game, _room, initPosition, initRotation, _walkRects, _walkHeight, _exits, _entrances, cameraPos, cameraTarget, filmSize, f)
        {
        }

        protected override void _Initialize()
        {
            effect = new BasicEffect(game.GraphicsDevice);
            effect.EnableDefaultLighting();
            // Half the figure's size in model units; figureSize is divided by ratio just as points
            // are before Viewport.Project.
            Vector3 half = figureSize / ratio / 2;
            List<VertexPositionNormalTexture> boxVertices = new List<VertexPositionNormalTexture>();
            List<short> boxIndices = new List<short>();
            foreach (Vector3 normal in new Vector3[] { Vector3.Up, Vector3.Down, Vector3.Left, Vector3.Right, Vector3.Forward, Vector3.Backward })
            {
                // Rotating the normal's components gives an axis perpendicular to it: Up (0,1,0)
                // gives u = (1,0,0). The cross product v then completes the face's two in-plane
                // axes.
                Vector3 u = new Vector3(normal.Y, normal.Z, normal.X);
                Vector3 v = Vector3.Cross(normal, u);
                short first = (short)boxVertices.Count;
                foreach (Vector2 corner in new Vector2[] { new Vector2(-1, -1), new Vector2(1, -1), new Vector2(1, 1), new Vector2(-1, 1) })
                {
                    // Each corner is the normal plus or minus u and v, scaled by half. Adding
                    // half.Y puts the Down face at y = 0 and the Up face at figure height, so the
                    // origin is at the feet.
                    Vector3 position = (normal + u * corner.X + v * corner.Y) * half + new Vector3(0, half.Y, 0);
                    boxVertices.Add(new VertexPositionNormalTexture(position, normal, Vector2.Zero));
                }
                // Two triangles per four-vertex face: six faces give 24 vertices, 36 indices and
                // 12 triangles.
                boxIndices.AddRange(new short[] { first, (short)(first + 1), (short)(first + 2), first, (short)(first + 2), (short)(first + 3) });
            }
            vertices = boxVertices.ToArray();
            indices = boxIndices.ToArray();
        }

        protected override void _setScreenPosition()
        {
            screenPosition = getScreenPosition(position3D.toVector3());
            screenPositionTop = getScreenPositionTop(position3D.toVector3());
        }

        public override Vector2 getScreenPosition(Vector3 pos3D)
        {
            Viewport viewport = new Viewport(0, 0, screenWidth, screenHeight);
            // World is identity here, so the point is placed only by the view and projection after
            // scaling by ratio. The projected depth is dropped.
            Vector3 screen = viewport.Project(pos3D / ratio, projection, view, Matrix.Identity);
            return new Vector2(screen.X, screen.Y);
        }

        public override Vector2 getScreenPositionTop(Vector3 pos3D)
        {
            // The head offset is added in room units before getScreenPosition scales by ratio.
            return getScreenPosition(pos3D + new Vector3(0, figureSize.Y, 0));
        }

        protected override void _drawFigure(SpriteBatch spriteBatch, Vector2 posDiff)
        {
            // With culling off, every face draws whatever its winding; this setting stays on the
            // device after the call.
            game.GraphicsDevice.RasterizerState = RasterizerState.CullNone;
            effect.World = world;
            effect.View = view;
            effect.Projection = projection;
            effect.CurrentTechnique.Passes[0].Apply();
            // Draws indices.Length / 3 = 12 triangles straight from the arrays built in
            // _Initialize.
            game.GraphicsDevice.DrawUserIndexedPrimitives(PrimitiveType.TriangleList, vertices, 0, vertices.Length, indices, 0, indices.Length / 3);
        }
    }
}
