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
        protected Model model;

        public Figure3DXMotion(Game _game, GameStage_Room _room, Vector3 initPosition, float initRotation,
            List<Rectangle> _walkRects, List<int> _walkHeight, ObjectPosition3D[] _exits, ObjectPosition3D[] _entrances,
            Vector3 cameraPos, Vector3 cameraTarget, double filmSize, double f)
            : base(_game, _room, initPosition, initRotation, _walkRects, _walkHeight, _exits, _entrances, cameraPos, cameraTarget, filmSize, f)
        {
        }

        protected override void _Initialize()
        {
            model = game.Content.Load<Model>("room/figure");
        }

        protected override void _setScreenPosition()
        {
            screenPosition = getScreenPosition(position3D.toVector3());
            screenPositionTop = getScreenPositionTop(position3D.toVector3());
        }

        public override Vector2 getScreenPosition(Vector3 pos3D)
        {
            Viewport viewport = new Viewport(0, 0, screenWidth, screenHeight);
            Vector3 screen = viewport.Project(pos3D / ratio, projection, view, Matrix.Identity);
            return new Vector2(screen.X, screen.Y);
        }

        public override Vector2 getScreenPositionTop(Vector3 pos3D)
        {
            return getScreenPosition(pos3D + new Vector3(0, figureSize.Y, 0));
        }

        protected override void _drawFigure(SpriteBatch spriteBatch, Vector2 posDiff)
        {
            foreach (ModelMesh mesh in model.Meshes)
            {
                foreach (BasicEffect effect in mesh.Effects)
                {
                    effect.EnableDefaultLighting();
                    effect.World = world;
                    effect.View = view;
                    effect.Projection = projection;
                }
                mesh.Draw();
            }
        }
    }
}
