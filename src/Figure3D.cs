/*
 * Moves a figure with a round footprint across a room whose walkable floor is a list of
 * rectangles, each with its own floor height. It also keeps world, view and projection matrices
 * for a camera built from a position, a target and lens values. move, canMove and countInter share
 * one test: they tile the footprint at the next spot with thin rectangles, cut away each part
 * lying over a walk rectangle, and judge the step by what is left and by which floor heights are
 * within climbing reach. move also turns the figure, switches between walk and run actions and
 * drives the footstep sounds that Update plays, pauses or replaces. Draw renders nothing until
 * begin has been called and Update has then seen more than 10 ms pass, and subclasses supply the
 * model, the screen position and action changes through virtual hooks. save and load write and
 * read the walk rectangles, position and rotation as text lines between marker lines.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;

namespace MayonakaMayoiga
{
    public class Figure3D
    {

		/// <summary>
		/// Size shared by all figures; X is also the footprint diameter in the collision test, so
		/// 22 gives a radius of 11 and 11 arc steps per quarter circle.
		/// </summary>
		protected static Vector3 figureSize = new Vector3(22.0f, 118.0f, 22.0f);

        protected Game game;
        protected GameStage_Room  room;
		protected ObjectPosition3D position3D;
		protected float rotation;
		protected Vector2 screenPosition;
		protected Vector2 screenPositionTop;
        public Vector2 DisplayPosition;
        public Vector2 DisplayPositionTop;
		/// <summary>
		/// Walkable floor rectangles in the X–Z plane; walkHeight[i] is the floor height of
		/// walkRects[i], so both lists must keep the same length and order. They are held by
		/// reference to the lists passed in.
		/// </summary>
		protected List<Rectangle> walkRects;
		protected List<int> walkHeight;
		/// <summary>
		/// Regions in which IsOutOfRoom reports true.
		/// </summary>
		protected ObjectPosition3D[] exits;
		protected ObjectPosition3D[] entrances;

		protected bool isMoving = false;
		protected bool isRunning = false;
        /// <summary>
        /// Distance moved per move call while walking; runWidth replaces it when running.
        /// </summary>
        protected double stepWidth = 1.0;
        protected double runWidth = 1.9;
        /// <summary>
        /// Set only by move: true when the whole footprint of the last step lay over walk
        /// rectangles and one of them was within climbHeight, the only case in which move changes
        /// y.
        /// </summary>
        private bool canStop = true;
		/// <summary>
		/// Largest height difference a step may bridge, exclusive: from y 0 a floor at 24 is
		/// reachable, one at 25 is not.
		/// </summary>
		protected static int climbHeight = 25;

		/// <summary>
		/// These defaults are kept by the constructor without width and height; get3DPosition
		/// builds its viewport from them.
		/// </summary>
		protected int screenWidth = GameProgress.width;
		protected int screenHeight = GameProgress.height;
		protected bool isInitialized = false;

		/// <summary>
		/// Scene units per matrix unit: positions are divided by 100 before they go into the world
		/// and camera matrices, so x 250 becomes 2.5, and get3DPosition multiplies back.
		/// </summary>
		protected static float ratio = 100;
		protected Matrix world;
		protected Matrix view;
		protected Matrix projection;
		protected RenderTarget2D target;

		/// <summary>
		/// Lens values for the field of view; the constructors take parameters of the same names,
		/// which hide these statics inside them.
		/// </summary>
		protected static double filmSize = 0.024;
		protected static double f = 0.05625;

		protected string currentAction = "default";
		protected string currentFace = "neutral";
		protected List<string> currentTools = new List<string>();

		protected bool isActionEnd = false;

		/// <summary>
		/// Time handed to begin; while it is null Update never turns drawing on.
		/// </summary>
		protected double? msecBeginTime = null;
		protected bool isBeginDraw = false;

		/// <summary>
		/// Footstep cues taken from the room; Update swaps in fresh ones after stopping them.
		/// </summary>
		protected Cue footStep_walk;
		protected Cue footStep_run;

        public ObjectPosition3D Position3D
        {
            // Position changes go through move, setPosition and load; this getter returns the
            // result of Crone() on the stored position.
            get { return this.position3D.Crone();}
        }
        public float Rotation
        {
            get { return this.rotation; }
        }
        public Vector2 ScreenPosition
        {
            get { return this.screenPosition; }
        }
        public Vector2 ScreenPositionTop
        {
            get { return this.screenPositionTop; }
        }

        public double StepWidth
        {
            set { stepWidth = value; }
            get { return stepWidth; }
        }

        public double RunWidth
        {
            set { runWidth = value; }
            get { return runWidth; }
        }

        public bool CanStop
        {
            get { return canStop; }
        }

        public bool IsOutOfRoom
        {
            // True as soon as any exit or any entrance contains the current position, so standing
            // in an entrance counts too; a null array is skipped, and with both null the result is
            // false.
            get
            {
                if (exits != null) 
                {
                    for(int i = 0; i < exits.Length; i++) 
                    { 
                        if(exits[i].contains(position3D)) return true;
                    }
                }

                if (entrances != null)
                {
                    for (int i = 0; i < entrances.Length; i++)
                    {
                        if (entrances[i].contains(position3D)) return true;
                    }
                }

                return false;
            }
        }

		public bool IsActionEnd 
		{
			get{ return this.isActionEnd; }
		}

        /// <summary>
        /// Leaves every field the other constructors set at its default value, including the
        /// footstep cues that stop and Update read.
        /// </summary>
        protected Figure3D() { }
		/// <summary>
		/// Builds the figure with an explicit render size; initRotation goes through ToRadians for
		/// the first world matrix, and screenWidth and screenHeight take width and height.
		/// </summary>
		public Figure3D(Game _game, GameStage_Room _room, Vector3 initPosition, float initRotation,
			List<Rectangle> _walkRects, List<int> _walkHeight, ObjectPosition3D[] _exits, ObjectPosition3D[] _entrances,
                Vector3 cameraPos, Vector3 cameraTarget, double filmSize, double f, int width, int height)
        {
            game = _game;
            room = _room;
			position3D = new ObjectPosition3D(initPosition.X, initPosition.Y, initPosition.Z,
				figureSize.X, figureSize.Y, figureSize.Z);
			rotation = initRotation;

			isMoving = false;

			screenPosition = new Vector2(0, 0);

			walkRects = _walkRects;
			walkHeight = _walkHeight;

			exits = _exits;
			entrances = _entrances;
            
			// Example: a position of (250, 0, -300) becomes a translation of (2.5, 0, -3).
			// Initialize and Update each rebuild world from scratch.
			world = Matrix.CreateTranslation((float)position3D.x / ratio, (float)position3D.y / ratio, (float)position3D.z / ratio);
			world *= Matrix.CreateRotationY(MathHelper.ToRadians(rotation));

            // The camera looks from cameraPos to cameraTarget, both scaled down by ratio, with +Y
            // as up.
            view = Matrix.CreateLookAt(cameraPos / ratio, cameraTarget / ratio, new Vector3(0.0f, 1, 0.0f));
            // Field of view is 2·atan(filmSize / 2f); with 0.024 and 0.05625 that is
            // 2·atan(0.2133) ≈ 0.420 rad, about 24°. Near and far planes at 1 and 100 matrix units
            // are 100 and 10000 scene units.
            projection = Matrix.CreatePerspectiveFieldOfView( (float)(Math.Atan((float)(filmSize / (2 * f))) * 2), (float)width / (float)height, 1.0f, 100.0f);
            screenWidth = width;
            screenHeight = height;

            // Off-screen target of the full render size with its own 24-bit depth buffer; Draw
            // renders the figure into it and then draws it as one sprite.
            target = new RenderTarget2D(game.GraphicsDevice, width, height, false, game.GraphicsDevice.PresentationParameters.BackBufferFormat, DepthFormat.Depth24);

            footStep_walk = room.getSECue("footstep_walk_in");
            footStep_run = room.getSECue("footstep_run_in");
        }

		/// <summary>
		/// Same as the constructor above but takes the render size from GameProgress.width and
		/// height, and leaves screenWidth and screenHeight at their field defaults, which read
		/// those same values.
		/// </summary>
		public Figure3D(Game _game, GameStage_Room _room, Vector3 initPosition, float initRotation,
			List<Rectangle> _walkRects, List<int> _walkHeight, ObjectPosition3D[] _exits, ObjectPosition3D[] _entrances,
			Vector3 cameraPos, Vector3 cameraTarget, double filmSize, double f)
        {
            game = _game;
            room = _room;
			position3D = new ObjectPosition3D(initPosition.X, initPosition.Y, initPosition.Z,
				figureSize.X, figureSize.Y, figureSize.Z);
			rotation = initRotation;

			isMoving = false;

			screenPosition = new Vector2(0, 0);

			walkRects = _walkRects;
			walkHeight = _walkHeight;

			exits = _exits;
			entrances = _entrances;

            world = Matrix.CreateTranslation((float)position3D.x / ratio, (float)position3D.y / ratio, (float)position3D.z / ratio);
            world *= Matrix.CreateRotationY(MathHelper.ToRadians(rotation));

			view = Matrix.CreateLookAt(cameraPos / ratio, cameraTarget / ratio, new Vector3(0.0f, 1, 0.0f));
			projection = Matrix.CreatePerspectiveFieldOfView( (float)(Math.Atan((float)(filmSize / (2 * f))) * 2), (float)GameProgress.width / (float)GameProgress.height, 1.0f, 100.0f);

			target = new RenderTarget2D(game.GraphicsDevice, GameProgress.width, GameProgress.height, false, game.GraphicsDevice.PresentationParameters.BackBufferFormat, DepthFormat.Depth24);

            footStep_walk = room.getSECue("footstep_walk_in");
            footStep_run = room.getSECue("footstep_run_in");
        }

		public void Initialize() {
			// A zero-length step runs the collision test at the standing spot, so when that spot
			// is fully over reachable floor y is settled there; stop then pauses footsteps. The
			// action held before is restored because move and stop both overwrite it, and
			// direction (0, 0) leaves rotation as it is.
			string t_action = currentAction;
			move(0, 0, false);
			stop();
			currentAction = t_action;

			// Rotation comes before translation here and in Update, so the figure turns about its
			// own origin and is then placed.
			world = Matrix.CreateRotationY(rotation);
			world *= Matrix.CreateTranslation((float)position3D.x / ratio, (float)position3D.y / ratio, (float)position3D.z / ratio);

			// Subclass hook first, then the screen position; isInitialized is set only after both.
			_Initialize();
			this._setScreenPosition();

            isInitialized = true;
        }

		protected virtual void _Initialize() { }

		/// <summary>
		/// Holds off drawing until Update sees more than 10 ms pass after this time; the render
		/// target carries its own depth buffer of its own size.
		/// </summary>
		public void begin(double msecProgressTime)
		{
			this.msecBeginTime = msecProgressTime;
			this.isBeginDraw = false;
		}

		public void setDefault() {
			// Each setter is called only when the value differs, so overrides of setAction or
			// setFace are not re-run for a figure already in its default state; tools are cleared
			// every time.
			if (!currentAction.Equals("default")) {
				setAction("default");
			}
			if (!currentFace.Equals("neutral")) {
				setFace("neutral");
			}
			removeAllTools();
		}

		public void stop() {
			// Footsteps are paused, not stopped; Update then sees isMoving false, stops each cue
			// still reported as playing and fetches a new one. A cue already paused or not playing
			// is left alone.
			isMoving = false;

            if (footStep_walk.IsPlaying && !footStep_walk.IsPaused) footStep_walk.Pause();
            if (footStep_run.IsPlaying && !footStep_run.IsPaused) footStep_run.Pause();

			if (!currentAction.Equals("default")) {
				setAction("default");
			}
		}

		public void move(float directionX, float directionZ, bool isRun) {

			isMoving = true;
			isRunning = isRun;

			// Step target: X grows with directionX but Z shrinks as directionZ grows. From (100,
			// y, 200) with direction (1, 0) a walk reaches x 101 and a run 101.9. The direction is
			// not normalised, so its length scales the step.
			double moveX = this.position3D.x + directionX * this.stepWidth;
            double moveZ = this.position3D.z - directionZ * this.stepWidth;

            if (isRun) {
                moveX = this.position3D.x + directionX * this.runWidth;
                moveZ = this.position3D.z - directionZ * this.runWidth;
            }

			// isMovable: some overlapped walk rectangle lies within climbHeight of the current y.
			// collideY is a running highest such floor, starting far below any height so the first
			// match wins. moveY is the floor under the centre point, 0 when none contains it.
			bool isMovable = false;
			double moveY = 0;
			double collideY = -99999;

			// Tiles the footprint at the target spot with 4 × 11 = 44 thin rectangles, one per arc
			// step of π/22. lastY never changes inside a quarter, so each rectangle runs from the
			// centre row to the arc. With origin (100, 200), lastX 111 and arc point (110.89,
			// 201.57) give Rectangle(110, 200, 1, 2).
			List<Rectangle> myRects = new List<Rectangle>();
			Vector2 origin = new Vector2((float)moveX, (float)moveZ);
			double radius = figureSize.X / 2;
			int roundSegment = (int)(figureSize.X / 2);
			double roundSegmentRad = Math.PI / 2 / roundSegment;
			for (int i = 0; i < 4; i++) {
				double rad = (Math.PI/2)*i+roundSegmentRad;
				float lastX = (int)(origin.X + radius * Math.Cos((Math.PI / 2) * i));
				float lastY = origin.Y;
				for (int j = 0; j < roundSegment; j++)
				{
					Vector2 nextPos = new Vector2();
					nextPos.X = (float)(origin.X + radius * Math.Cos(rad));
					nextPos.Y = (float)(origin.Y + radius * Math.Sin(rad));

					Vector2 rectPos = new Vector2();
					Vector2 rectSize = new Vector2();

					rectPos.X = (int)Math.Min(nextPos.X, lastX);
					rectPos.Y = (int)Math.Min(nextPos.Y, lastY);
					rectSize.X = (int)Math.Max(nextPos.X, lastX);
					rectSize.Y = (int)Math.Max(nextPos.Y, lastY);
					// Rounds the upper edge up when the cast cut off a fraction, so the rectangle
					// reaches the arc point rather than stopping short of it.
					if (rectSize.X < Math.Max(nextPos.X, lastX)) rectSize.X += 1;
					if (rectSize.Y < Math.Max(nextPos.Y, lastY)) rectSize.Y += 1;
					int width = (int)(rectSize.X - rectPos.X);
					int height = (int)(rectSize.Y - rectPos.Y);
					//四捨五入すると点になってしまうので1つだけ支援。
					if (width == 0) width = 1;
					if (height == 0) height = 1;

					myRects.Add(new Rectangle((int)(rectPos.X), (int)(rectPos.Y), width, height));

					rad += roundSegmentRad;

					lastX = nextPos.X;
				}
			}

			//Collisionぶつ切り
			for (int r = 0; r < walkRects.Count(); r++) {
				// For each walk rectangle in turn every remaining footprint piece is split: the
				// part inside the walk rectangle is dropped and the parts outside go on to the
				// next walk rectangle. After the last one, myRects holds what no walk rectangle
				// covered.
				List<Rectangle> newRects = new List<Rectangle>();
				for (int i = 0; i < myRects.Count(); i++)
				{
					Rectangle nowRect = myRects[i];

					//横切りはじめ
					Rectangle leftRect = new Rectangle();
					// Horizontal cut: leftRect becomes the piece within the walk rectangle's X
					// range, and pieces beside it are queued. Edges that only touch, such as
					// nowRect.Right equal to its Left, fall to the last branch and the piece is
					// kept whole.
					if (walkRects[r].Left <= nowRect.Left  && nowRect.Right <= walkRects[r].Right)
					{
						leftRect = nowRect;
					}
					else if (nowRect.Left < walkRects[r].Left && walkRects[r].Right < nowRect.Right)
					{
						leftRect = new Rectangle(walkRects[r].X, walkRects[r].Y, walkRects[r].Width, walkRects[r].Height);

						newRects.Add(new Rectangle(walkRects[r].Right, nowRect.Top,
							nowRect.Right - walkRects[r].Right, nowRect.Height));

						newRects.Add(new Rectangle(nowRect.Left, nowRect.Top,
							walkRects[r].Left - nowRect.Left, nowRect.Height));
					}
					else if (nowRect.Left < walkRects[r].Right && walkRects[r].Right < nowRect.Right)
					{
						leftRect = new Rectangle(nowRect.Left, nowRect.Top,
							walkRects[r].Right - nowRect.Left, nowRect.Height);

						newRects.Add(new Rectangle(walkRects[r].Right, nowRect.Top,
							nowRect.Right - walkRects[r].Right, nowRect.Height));
					}
					else if (nowRect.Left < walkRects[r].Left && walkRects[r].Left < nowRect.Right)
					{
						leftRect = new Rectangle(walkRects[r].Left, nowRect.Top,
							nowRect.Right - walkRects[r].Left, nowRect.Height);

						newRects.Add(new Rectangle(nowRect.Left, nowRect.Top,
							walkRects[r].Left - nowRect.Left, nowRect.Height));
					}
					else
					{//カスったりしてねえから、newRectに追加して次のループへ
						newRects.Add(nowRect);
						continue;
					}
					//横おわり
					//縦切りはじめ
					bool canClimb = false;
					// Vertical cut of leftRect: pieces above and below the walk rectangle's Z
					// range are queued, the overlapping piece is not, and canClimb records that an
					// overlap happened. With no Z overlap leftRect goes back whole.
					if (walkRects[r].Top <= leftRect.Top && leftRect.Bottom <= walkRects[r].Bottom)
					{
						canClimb = true;
					}
					else if (leftRect.Top < walkRects[r].Top && walkRects[r].Bottom < leftRect.Bottom)
					{
						canClimb = true;
						newRects.Add(new Rectangle(leftRect.Left, leftRect.Top,
							leftRect.Width, walkRects[r].Top - leftRect.Top));

						newRects.Add(new Rectangle(leftRect.Left, walkRects[r].Bottom,
							leftRect.Width, leftRect.Bottom - walkRects[r].Bottom));
					}
					else if (leftRect.Top < walkRects[r].Top && walkRects[r].Top < leftRect.Bottom)
					{
						canClimb = true;
						newRects.Add(new Rectangle(leftRect.Left, leftRect.Top,
							leftRect.Width, walkRects[r].Top - leftRect.Top));
					}
					else if (leftRect.Top < walkRects[r].Bottom && walkRects[r].Bottom < leftRect.Bottom)
					{
						canClimb = true;
						newRects.Add(new Rectangle(leftRect.Left, walkRects[r].Bottom,
							leftRect.Width, leftRect.Bottom - walkRects[r].Bottom));
					}
					else
					{
						newRects.Add(leftRect);
						continue;
					}
					//縦おわり
					if (canClimb){

						// The covered piece is already gone from the remainder whatever its
						// height; height only decides isMovable. From y 10, floors at 0 and 20
						// both qualify and collideY ends at 20, while one at 40 does not.
						if (Math.Abs(position3D.y - walkHeight[r]) < climbHeight
							&& collideY <= walkHeight[r])
						{
							collideY = walkHeight[r];
							isMovable = true;
						}

						// Contains uses the truncated centre, so (101.9, 200.4) tests as (101,
						// 200); when several walk rectangles contain it, the last one in the list
						// sets moveY.
						if (walkRects[r].Contains((int)(moveX), (int)(moveZ))) {
							moveY = walkHeight[r];
						}
					}
				}
				myRects = newRects;
			}
            // A reachable floor under the centre wins over the highest reachable floor found
            // above; with none under the centre moveY is 0, so this applies whenever y is within
            // 25 of 0.
            if (Math.Abs(position3D.y - moveY) < climbHeight)
            {
                collideY = moveY;
            }

            // Stopping needs both an empty remainder, meaning the whole footprint lies over walk
            // rectangles, and at least one reachable floor among them.
            bool isStop = myRects.Count() == 0;
			if (isMovable && isStop) {
                this.canStop = true;
			}
			else canStop = false;

            // X and Z are taken whatever canStop says; only y waits for canStop and keeps its old
            // value otherwise.
            position3D.x = moveX;
            position3D.z = moveZ;
			if (canStop) position3D.y = collideY;

            if (directionX != 0 || directionZ != 0)
            {
                // Facing in radians from the direction: (0, 1) gives atan2(0, 1) = 0, so π; (1, 0)
                // gives π/2, so π/2. A zero direction keeps the old facing.
                rotation = -(float)Math.Atan2(directionX, directionZ) + (float)Math.PI;
            }

			// Switches only when the action differs, so setAction overrides are not re-run on
			// every step.
			if (!isRunning && !currentAction.Equals("walk")) {
				setAction("walk");
			} else if (isRunning && !currentAction.Equals("run")) {
				setAction("run");
			}

			// Lets the subclass refresh its screen position after the step.
			_setScreenPosition();
		}

		/// <summary>
		/// Runs the same footprint test as move for the same inputs and returns the value move
		/// would store in canStop, but changes no state of the figure.
		/// </summary>
		public bool canMove(float directionX, float directionZ, bool isRun)
		{
			double moveX = this.position3D.x + directionX * this.stepWidth;
			double moveZ = this.position3D.z - directionZ * this.stepWidth;

            if (isRun)
            {
				moveX = this.position3D.x + directionX * this.runWidth;
				moveZ = this.position3D.z - directionZ * this.runWidth;
			}

			bool isMovable = false;
			double moveY = 0;
			double collideY = -99999;

			List<Rectangle> myRects = new List<Rectangle>();
			Vector2 origin = new Vector2((float)moveX, (float)moveZ);
			double radius = figureSize.X / 2;
			int roundSegment = (int)(figureSize.X / 2);
			double roundSegmentRad = Math.PI / 2 / roundSegment;
			for (int i = 0; i < 4; i++) {
				double rad = (Math.PI/2)*i+roundSegmentRad;
				float lastX = (int)(origin.X + radius * Math.Cos((Math.PI / 2) * i));
				float lastY = origin.Y;
				for (int j = 0; j < roundSegment; j++)
				{
					Vector2 nextPos = new Vector2();
					nextPos.X = (float)(origin.X + radius * Math.Cos(rad));
					nextPos.Y = (float)(origin.Y + radius * Math.Sin(rad));

					Vector2 rectPos = new Vector2();
					Vector2 rectSize = new Vector2();

					rectPos.X = (int)Math.Min(nextPos.X, lastX);
					rectPos.Y = (int)Math.Min(nextPos.Y, lastY);
					rectSize.X = (int)Math.Max(nextPos.X, lastX);
					rectSize.Y = (int)Math.Max(nextPos.Y, lastY);
					if (rectSize.X < Math.Max(nextPos.X, lastX)) rectSize.X += 1;
					if (rectSize.Y < Math.Max(nextPos.Y, lastY)) rectSize.Y += 1;
					int width = (int)(rectSize.X - rectPos.X);
					int height = (int)(rectSize.Y - rectPos.Y);
					//四捨五入すると点になってしまうので1つだけ支援。
					if (width == 0) width = 1;
					if (height == 0) height = 1;

					myRects.Add(new Rectangle((int)(rectPos.X), (int)(rectPos.Y), width, height));

					rad += roundSegmentRad;

					lastX = nextPos.X;
				}
			}

			//Collisionぶつ切り
			for (int r = 0; r < walkRects.Count(); r++) {
				List<Rectangle> newRects = new List<Rectangle>();
				for (int i = 0; i < myRects.Count(); i++)
				{
					Rectangle nowRect = myRects[i];

					//横切りはじめ
					Rectangle leftRect = new Rectangle();
					if (walkRects[r].Left <= nowRect.Left  && nowRect.Right <= walkRects[r].Right)
					{
						leftRect = nowRect;
					}
					else if (nowRect.Left < walkRects[r].Left && walkRects[r].Right < nowRect.Right)
					{
						leftRect = new Rectangle(walkRects[r].X, walkRects[r].Y, walkRects[r].Width, walkRects[r].Height);

						newRects.Add(new Rectangle(walkRects[r].Right, nowRect.Top,
							nowRect.Right - walkRects[r].Right, nowRect.Height));

						newRects.Add(new Rectangle(nowRect.Left, nowRect.Top,
							walkRects[r].Left - nowRect.Left, nowRect.Height));
					}
					else if (nowRect.Left < walkRects[r].Right && walkRects[r].Right < nowRect.Right)
					{
						leftRect = new Rectangle(nowRect.Left, nowRect.Top,
							walkRects[r].Right - nowRect.Left, nowRect.Height);

						newRects.Add(new Rectangle(walkRects[r].Right, nowRect.Top,
							nowRect.Right - walkRects[r].Right, nowRect.Height));
					}
					else if (nowRect.Left < walkRects[r].Left && walkRects[r].Left < nowRect.Right)
					{
						leftRect = new Rectangle(walkRects[r].Left, nowRect.Top,
							nowRect.Right - walkRects[r].Left, nowRect.Height);

						newRects.Add(new Rectangle(nowRect.Left, nowRect.Top,
							walkRects[r].Left - nowRect.Left, nowRect.Height));
					}
					else
					{//カスったりしてねえから、newRectに追加して次のループへ
						newRects.Add(nowRect);
						continue;
					}
					//横おわり
					//縦切りはじめ
					bool canClimb = false;
					if (walkRects[r].Top <= leftRect.Top && leftRect.Bottom <= walkRects[r].Bottom)
					{
						canClimb = true;
					}
					else if (leftRect.Top < walkRects[r].Top && walkRects[r].Bottom < leftRect.Bottom)
					{
						canClimb = true;
						newRects.Add(new Rectangle(leftRect.Left, leftRect.Top,
							leftRect.Width, walkRects[r].Top - leftRect.Top));

						newRects.Add(new Rectangle(leftRect.Left, walkRects[r].Bottom,
							leftRect.Width, leftRect.Bottom - walkRects[r].Bottom));
					}
					else if (leftRect.Top < walkRects[r].Top && walkRects[r].Top < leftRect.Bottom)
					{
						canClimb = true;
						newRects.Add(new Rectangle(leftRect.Left, leftRect.Top,
							leftRect.Width, walkRects[r].Top - leftRect.Top));
					}
					else if (leftRect.Top < walkRects[r].Bottom && walkRects[r].Bottom < leftRect.Bottom)
					{
						canClimb = true;
						newRects.Add(new Rectangle(leftRect.Left, walkRects[r].Bottom,
							leftRect.Width, leftRect.Bottom - walkRects[r].Bottom));
					}
					else
					{
						newRects.Add(leftRect);
						continue;
					}
					//縦おわり
					if (canClimb){

						if (Math.Abs(position3D.y - walkHeight[r]) < climbHeight
							&& collideY <= walkHeight[r])
						{
							collideY = walkHeight[r];
							isMovable = true;
						}

						if (walkRects[r].Contains((int)(moveX), (int)(moveZ))) {
							moveY = walkHeight[r];
						}
					}
				}
				myRects = newRects;
			}
            if (Math.Abs(position3D.y - moveY) < climbHeight)
            {
                collideY = moveY;
            }

            bool isStop = myRects.Count() == 0;
			return isMovable && isStop;
		}

		/// <summary>
		/// Does what move does apart from the position: turns the figure, sets isMoving and
		/// isRunning so Update plays footsteps, and picks walk or run, while x, y, z and canStop
		/// stay as they are.
		/// </summary>
		public void notMove(float directionX, float directionZ, bool isRun) {

			isMoving = true;
			isRunning = isRun;

			if (directionX != 0 || directionZ != 0)
			{
				rotation = -(float)Math.Atan2(directionX, directionZ) + (float)Math.PI;
			}

			if (!isRunning && !currentAction.Equals("walk"))
			{
				setAction("walk");
			}
			else if (isRunning && !currentAction.Equals("run"))
			{
				setAction("run");
			}

			_setScreenPosition();
		}

		/// <summary>
		/// Runs the same footprint test and returns the area of the footprint pieces that no walk
		/// rectangle covered, 0 when fully covered. If no overlapped walk rectangle is within
		/// climbHeight it returns 99999 instead, whatever the area. No state of the figure changes.
		/// </summary>
		public int countInter(float directionX, float directionZ, bool isRun)
		{

			int tempInter = 0;

			double moveX = this.position3D.x + directionX * this.stepWidth;
			double moveZ = this.position3D.z - directionZ * this.stepWidth;

			if (isRun)
			{
				moveX = this.position3D.x + directionX * this.runWidth;
				moveZ = this.position3D.z - directionZ * this.runWidth;
			}

			bool isMovable = false;
			double moveY = 0;
			double collideY = -99999;

			List<Rectangle> myRects = new List<Rectangle>();
			Vector2 origin = new Vector2((float)moveX, (float)moveZ);
			double radius = figureSize.X / 2;
			int roundSegment = (int)(figureSize.X / 2);
			double roundSegmentRad = Math.PI / 2 / roundSegment;
			for (int i = 0; i < 4; i++)
			{
				double rad = (Math.PI / 2) * i + roundSegmentRad;
				float lastX = (int)(origin.X + radius * Math.Cos((Math.PI / 2) * i));
				float lastY = origin.Y;
				for (int j = 0; j < roundSegment; j++)
				{
					Vector2 nextPos = new Vector2();
					nextPos.X = (float)(origin.X + radius * Math.Cos(rad));
					nextPos.Y = (float)(origin.Y + radius * Math.Sin(rad));

					Vector2 rectPos = new Vector2();
					Vector2 rectSize = new Vector2();

					rectPos.X = (int)Math.Min(nextPos.X, lastX);
					rectPos.Y = (int)Math.Min(nextPos.Y, lastY);
					rectSize.X = (int)Math.Max(nextPos.X, lastX);
					rectSize.Y = (int)Math.Max(nextPos.Y, lastY);
					if (rectSize.X < Math.Max(nextPos.X, lastX)) rectSize.X += 1;
					if (rectSize.Y < Math.Max(nextPos.Y, lastY)) rectSize.Y += 1;
					int width = (int)(rectSize.X - rectPos.X);
					int height = (int)(rectSize.Y - rectPos.Y);
					//四捨五入すると点になってしまうので1つだけ支援。
					if (width == 0) width = 1;
					if (height == 0) height = 1;

					myRects.Add(new Rectangle((int)(rectPos.X), (int)(rectPos.Y), width, height));

					rad += roundSegmentRad;

					lastX = nextPos.X;
				}
			}

			//Collisionぶつ切り
			for (int r = 0; r < walkRects.Count(); r++)
			{
				List<Rectangle> newRects = new List<Rectangle>();
				for (int i = 0; i < myRects.Count(); i++)
				{
					Rectangle nowRect = myRects[i];

					//横切りはじめ
					Rectangle leftRect = new Rectangle();
					if (walkRects[r].Left <= nowRect.Left && nowRect.Right <= walkRects[r].Right)
					{
						leftRect = nowRect;
					}
					else if (nowRect.Left < walkRects[r].Left && walkRects[r].Right < nowRect.Right)
					{
						leftRect = new Rectangle(walkRects[r].X, walkRects[r].Y, walkRects[r].Width, walkRects[r].Height);

						newRects.Add(new Rectangle(walkRects[r].Right, nowRect.Top,
							nowRect.Right - walkRects[r].Right, nowRect.Height));

						newRects.Add(new Rectangle(nowRect.Left, nowRect.Top,
							walkRects[r].Left - nowRect.Left, nowRect.Height));
					}
					else if (nowRect.Left < walkRects[r].Right && walkRects[r].Right < nowRect.Right)
					{
						leftRect = new Rectangle(nowRect.Left, nowRect.Top,
							walkRects[r].Right - nowRect.Left, nowRect.Height);

						newRects.Add(new Rectangle(walkRects[r].Right, nowRect.Top,
							nowRect.Right - walkRects[r].Right, nowRect.Height));
					}
					else if (nowRect.Left < walkRects[r].Left && walkRects[r].Left < nowRect.Right)
					{
						leftRect = new Rectangle(walkRects[r].Left, nowRect.Top,
							nowRect.Right - walkRects[r].Left, nowRect.Height);

						newRects.Add(new Rectangle(nowRect.Left, nowRect.Top,
							walkRects[r].Left - nowRect.Left, nowRect.Height));
					}
					else
					{//カスったりしてねえから、newRectに追加して次のループへ
						newRects.Add(nowRect);
						continue;
					}
					//横おわり
					//縦切りはじめ
					bool canClimb = false;
					if (walkRects[r].Top <= leftRect.Top && leftRect.Bottom <= walkRects[r].Bottom)
					{
						canClimb = true;
					}
					else if (leftRect.Top < walkRects[r].Top && walkRects[r].Bottom < leftRect.Bottom)
					{
						canClimb = true;
						newRects.Add(new Rectangle(leftRect.Left, leftRect.Top,
							leftRect.Width, walkRects[r].Top - leftRect.Top));

						newRects.Add(new Rectangle(leftRect.Left, walkRects[r].Bottom,
							leftRect.Width, leftRect.Bottom - walkRects[r].Bottom));
					}
					else if (leftRect.Top < walkRects[r].Top && walkRects[r].Top < leftRect.Bottom)
					{
						canClimb = true;
						newRects.Add(new Rectangle(leftRect.Left, leftRect.Top,
							leftRect.Width, walkRects[r].Top - leftRect.Top));
					}
					else if (leftRect.Top < walkRects[r].Bottom && walkRects[r].Bottom < leftRect.Bottom)
					{
						canClimb = true;
						newRects.Add(new Rectangle(leftRect.Left, walkRects[r].Bottom,
							leftRect.Width, leftRect.Bottom - walkRects[r].Bottom));
					}
					else
					{
						newRects.Add(leftRect);
						continue;
					}
					//縦おわり
					if (canClimb)
					{

						if (Math.Abs(position3D.y - walkHeight[r]) < climbHeight
							&& collideY <= walkHeight[r])
						{
							collideY = walkHeight[r];
							isMovable = true;
						}

						if (walkRects[r].Contains((int)(moveX), (int)(moveZ)))
						{
							moveY = walkHeight[r];
						}
					}
				}
				myRects = newRects;
			}
			if (Math.Abs(position3D.y - moveY) < climbHeight)
			{
				collideY = moveY;
			}

			// Adds up the leftover pieces' areas; pieces of 1×2 and 2×3 give 8.
			for (int i = 0; i < myRects.Count(); i++)
			{
				tempInter += myRects[i].Width * myRects[i].Height;
			}

			if (!isMovable) tempInter = 99999;

			return tempInter;
		}

		/// <summary>
		/// Sets the position with no collision test, so a spot off the walk rectangles is taken as
		/// given; canStop keeps its last value and rot is stored as is.
		/// </summary>
		public void setPosition(Vector3 pos, float rot)
		{
			position3D.x = pos.X;
			position3D.y = pos.Y;
			position3D.z = pos.Z;
			rotation = rot;

		    _setScreenPosition();
        }

		/// <summary>
		/// Stores the lists themselves, which must match index for index; the next move, canMove or
		/// countInter uses them.
		/// </summary>
		public void setWalkRect(List<Rectangle> _walkRects, List<int> _walkHeight) {
			walkRects = _walkRects;
			walkHeight = _walkHeight;
		}

		protected virtual void _setScreenPosition() {
		}

		/// <summary>
		/// Base versions return Vector2.Zero whatever the point; subclasses override them.
		/// </summary>
		public virtual Vector2 getScreenPosition(Vector3 pos3D)
		{
			return Vector2.Zero;
		}

		public virtual Vector2 getScreenPositionTop(Vector3 pos3D)
		{
			return Vector2.Zero;
		}

		/// <summary>
		/// Base version only records the name, which move, stop and setDefault compare against.
		/// </summary>
		public virtual void setAction(string name) {
			currentAction = name;
		}

		public virtual void setFace(string name) {
			currentFace = name;
		}

		/// <summary>
		/// Duplicates are allowed; removeTool takes them out one at a time.
		/// </summary>
		public virtual void addTool(string name) {
			currentTools.Add(name);
		}

		/// <summary>
		/// Removes only the first match; an unknown name is ignored.
		/// </summary>
		public virtual void removeTool(string name) {
			int index = currentTools.IndexOf(name);
			if (index < 0) {
				return;
			}
			currentTools.RemoveAt(index);
		}

		public virtual void removeAllTools() {
			currentTools.Clear();
		}

		public virtual void Update(double msecProgressTime) {
			// Rebuilds world every frame from rotation, fed to CreateRotationY as radians, and the
			// position scaled by ratio.
			world = Matrix.CreateRotationY(rotation);
			world *= Matrix.CreateTranslation((float)position3D.x / ratio, (float)position3D.y / ratio, (float)position3D.z / ratio);

			// While moving, the cue for the current gait plays or resumes and the other one is
			// paused, so switching from walk to run pauses the walk cue for later resuming.
			if (isMoving)
			{
				if (!this.isRunning)
				{
					if (!this.footStep_walk.IsPlaying) this.footStep_walk.Play();
					if (this.footStep_walk.IsPaused) this.footStep_walk.Resume();
					if (this.footStep_run.IsPlaying && !this.footStep_run.IsPaused) this.footStep_run.Pause();
				}
				else
				{
					if (!this.footStep_run.IsPlaying) this.footStep_run.Play();
					if (this.footStep_run.IsPaused) this.footStep_run.Resume();
					if (this.footStep_walk.IsPlaying && !this.footStep_walk.IsPaused) this.footStep_walk.Pause();
				}
			}
			else
			{
				// After stop, cues still reported as playing are stopped and replaced by fresh
				// ones from the room, because an XACT Cue cannot be played again once stopped; the
				// new ones start on the next moving Update.
				if (this.footStep_walk.IsPlaying)
				{
					this.footStep_walk.Stop(AudioStopOptions.AsAuthored); 
					this.footStep_walk = room.getSECue("footstep_walk_in");
				}
				if (this.footStep_run.IsPlaying) {
					this.footStep_run.Stop(AudioStopOptions.AsAuthored); 
					this.footStep_run = room.getSECue("footstep_run_in");
				}
			}

			// A null msecBeginTime makes the difference null and GetValueOrDefault gives 0, so
			// nothing happens before begin. After begin(1000), Update(1005) leaves drawing off and
			// Update(1011) turns it on; it stays on until begin is called again.
			if ((msecProgressTime - this.msecBeginTime).GetValueOrDefault() > 10.0
				&& this.msecBeginTime != null)
				this.isBeginDraw = true;
		} //Update

		protected virtual void _drawFigure(SpriteBatch spriteBatch, Vector2 posDiff) { }

		public virtual void Draw(SpriteBatch spriteBatch, Vector2 posDiff)
		{

			// Depth testing and opaque blending are set for the model, which is drawn into the
			// target cleared to transparent so only the figure shows in the sprite. Setting the
			// render target back to null before spriteBatch.Draw sends the sprite to the back
			// buffer at posDiff.
			if (this.isBeginDraw)
			{
				room.Game.GraphicsDevice.DepthStencilState = DepthStencilState.Default;
				room.Game.GraphicsDevice.BlendState = BlendState.Opaque;
				room.Game.GraphicsDevice.SamplerStates[0] = SamplerState.LinearWrap;

				setStencilBuffer();

				game.GraphicsDevice.SetRenderTarget(target);
				game.GraphicsDevice.Clear(Color.Transparent);

				_drawFigure(spriteBatch, posDiff);

				game.GraphicsDevice.SetRenderTarget(null);

				spriteBatch.Draw(target, posDiff, Color.White);
			}
		} //Draw

		/// <summary>
		/// The render target is made with a depth buffer of its own size (Depth24), so the device
		/// needs no separate depth buffer to match it.
		/// </summary>
		protected void setStencilBuffer() {
		}

		/// <summary>
		/// Writes a marker line, five lines per walk rectangle (X, Y, Width, Height, floor height),
		/// an end marker, then a marker, x, y, z, rotation and an end marker; load expects the same
		/// marker texts and order.
		/// </summary>
		public void save(List<string> data) {

			data.Add("Figure WalkRect, Height START ----------");

			for(int i=0;i<walkRects.Count();i++) {
				data.Add(walkRects[i].X.ToString());
				data.Add(walkRects[i].Y.ToString());
				data.Add(walkRects[i].Width.ToString());
				data.Add(walkRects[i].Height.ToString());
				data.Add(walkHeight[i].ToString());
			}
			data.Add("Figure WalkRect, Height END ----------");

			data.Add("Figure position3D, rotation START ----------");

			data.Add(position3D.x.ToString());
			data.Add(position3D.y.ToString());
			data.Add(position3D.z.ToString());
			data.Add(rotation.ToString());

			data.Add("Figure position3D, rotation END ----------");
		}

		/// <summary>
		/// Reads the layout save writes, starting at index 0, and returns how many lines it used:
		/// with two walk rectangles that is 1 + 10 + 1 + 1 + 4 + 1 = 18. The walk lists are
		/// replaced by new ones, so lists passed in earlier are no longer shared.
		/// </summary>
		public int load(List<string> data) {

			int index = 0;
			walkRects = new List<Rectangle>();
			walkHeight = new List<int>();

			if(data[index].Equals("Figure WalkRect, Height START ----------")) {
				index++;

				while(!data[index].Equals("Figure WalkRect, Height END ----------")) {
					walkRects.Add(new Rectangle(int.Parse(data[index]),
						int.Parse(data[index+1]), int.Parse(data[index+2]),
						int.Parse(data[index + 3])));
					walkHeight.Add(int.Parse(data[index + 4]));
					index += 5;
				}
			}
			// Steps past the walk end marker; when the start marker was absent this skips one line
			// instead.
			index++;

			if (data[index].Equals("Figure position3D, rotation START ----------"))
			{
				index++;
				position3D.x = double.Parse(data[index]);
				index++;
				position3D.y = double.Parse(data[index]);
				index++;
				position3D.z = double.Parse(data[index]);
				index++;
				rotation = float.Parse(data[index]);
				index++;
			}
			// Skips the position end marker, leaving index just after the block.
			index++;

			return index;
		}

		/// <summary>
		/// Finds the scene point at the given height that shows at a screen position: the screen
		/// point is unprojected at depth 0 and 1 to get a ray in matrix units, then followed until
		/// Y equals height / ratio. For height 0 and a ray starting at Y 2 and falling by 4,
		/// zFactor is 0.5. X and Z are scaled back by ratio and Y is height itself; a ray with no Y
		/// change gives the near point.
		/// </summary>
		public Vector3 get3DPosition(Vector2 screenPos, int height) {
			Viewport viewport = new Viewport();
			viewport.X = 0;
			viewport.Y = 0;
			viewport.Width = screenWidth;
			viewport.Height = screenHeight;
			viewport.MinDepth = 0;
			viewport.MaxDepth = 1;

			Vector3 nearPoint = new Vector3(screenPos.X, screenPos.Y, 0);
			Vector3 farPoint = new Vector3(screenPos.X, screenPos.Y, 1);

			Vector3 nearPoint3D = viewport.Unproject(nearPoint, projection, view, Matrix.Identity);
			Vector3 farPoint3D = viewport.Unproject(farPoint, projection, view, Matrix.Identity);
			Vector3 direction = farPoint3D - nearPoint3D;

			double zFactor = 0;
			if (direction.Y != 0) zFactor = (height / ratio - nearPoint3D.Y) / direction.Y;

			Vector3 answer = new Vector3((float)(nearPoint3D.X + zFactor * direction.X) * ratio, height,
				(float)(nearPoint3D.Z + zFactor * direction.Z) * ratio);

			return answer;
		}
    }
}
