using System;
using System.Collections.Generic;
using System.Drawing;

using SdlDotNet.Graphics;

using Jalromex.Core;
using Jalromex.World;
using Jalromex.Maths;
using Jalromex.Debugging;

namespace Jalromex.Entities
{
    /// <summary>
    /// A type of world entity which is displaced in a certain velocity 
    /// every frame. This sets it apart from static entities, which
    /// are only moved by direct changes to their position vector.
    /// </summary>
    public class Dynamic : Entity
    {
        /// <summary>
        /// Records what blocked or touched a side during the last collision update.
        /// </summary>
        public enum CollisionType
        {
            None,
            Map,
            Object
        }

        /// <summary>
        /// Stop zeroes the blocked axis for the rest of the movement. Slide keeps retrying that
        /// axis on every later step. First returns at the first block.
        /// </summary>
        public enum CollisionTestType
        {
            Stop,
            Slide,
            First
        }

        #region Collision Variables

        // Keep track of which entities this entity is currently colliding with.
        List<Dynamic> mCollidedObjects = new List<Dynamic>();
        /// <summary>
        /// Filled by the eight touch probes, so the same entity can appear more than once.
        /// </summary>
        List<Dynamic> mTouchedObjects = new List<Dynamic>();

        // Reference to this entity's layer.
        protected GridLayer mLayer;
        
        // Reference to this entity's collision set if it has one; 
        // null otherwise.
        DynamicCollision mDynamicCollision = null;
        public List<Dynamic> CollidedWith { get { return mCollidedObjects; } }
        public List<Dynamic> Touching { get { return mTouchedObjects; } }

        public DynamicCollision ObjectCollision { get { return mDynamicCollision; } set { mDynamicCollision = value; } }

        // Collision details.
        CollisionFlags mCollisionFlags = CollisionFlags.None;
        public CollisionFlags CollisionFlags { get { return mCollisionFlags; } set { mCollisionFlags = value; } }

        CollisionFlags mCollidesWith = CollisionFlags.None;
        public CollisionFlags CollidesWith { get { return mCollidesWith; } set { mCollidesWith = value; } }

        // Check whether entity-world (tilemap) or entity-entity collision checks are made in this entity's updates.
        bool mWorldCollisionEnabled = true;
        public bool WorldCollisionEnabled { get { return mWorldCollisionEnabled; } set { mWorldCollisionEnabled = value;  } }

        bool mEntityCollisionEnabled = true;
        public bool EntityCollisionEnabled { get { return mEntityCollisionEnabled; } set { mEntityCollisionEnabled = value; } }

        /// <summary>
        /// Reads true if either kind of check is on. Setting it switches both kinds together.
        /// </summary>
        public bool CollisionEnabled { get { return EntityCollisionEnabled || WorldCollisionEnabled; } set { EntityCollisionEnabled = value; WorldCollisionEnabled = value; } }

        public virtual float Friction { get { return 0.85f; } }

        public GridLayer Layer 
        { 
            get 
            { 
                return mLayer; 
            } 
            set 
            { 
                mLayer = value; 
            } 
        }

        bool mIntersecting = false;
        public bool Intersecting { get { return mIntersecting; } set { mIntersecting = value; } }

        /// <summary>
        /// The constructor replaces this through SetCollision, so it ends up as width times height.
        /// A 32x32 sprite gives 1024.
        /// </summary>
        private int mArea = 32 * 21;
        /// <summary>
        /// An entity's collision box, which is built from an X offset from the
        /// center pivot element, a Y offset, and positive X and Y cell counts from
        /// the starting point. This CollisionRect() data is used for collision
        /// testing parallel to a grid; inverse calculations are made to retrive the
        /// actual overall collision rectangle between the center of the Entity and
        /// the extremities of the box.
        /// </summary>
        private bool mCollisionBoxModified = false;
        #endregion

        // Private fields for accessors
        protected Surface mSurface = null;
        
        /// <summary>
        /// These defaults are overwritten by the constructor from the init data.
        /// </summary>
        protected int mSpriteWidth = 32;
        protected int mSpriteHeight = 32;

        protected Vector2f mPush = new Vector2f(0.0f, 0.0f);
        protected Vector2f mVelocity = new Vector2f(0.0f, 0.0f);

        protected int xColSize = 24;
        protected int yColSize = 28;

        protected int xColOffset = -12;
        protected int yColOffset = -28;

        public CollisionType collisionL = CollisionType.None;
        public CollisionType collisionR = CollisionType.None;
        public CollisionType collisionU = CollisionType.None;
        public CollisionType collisionD = CollisionType.None;

        public CollisionType touchLU = CollisionType.None, touchLD = CollisionType.None;
        public CollisionType touchRU = CollisionType.None, touchRD = CollisionType.None;
        public CollisionType touchUL = CollisionType.None, touchUR = CollisionType.None;
        public CollisionType touchDL = CollisionType.None, touchDR = CollisionType.None;

        #region Constructors
        public Dynamic(int type, int id, EI_Dynamic initData)
            : base(type, id, initData)
        {
            // The collision box is centred on the position and ends at it, so the position is the
            // bottom-centre pivot. A 32x32 sprite gives offsets -16 and -32.
            mSpriteWidth = initData.mWidth;
            mSpriteHeight = initData.mHeight;

            // Supplying the startup bounds will set up collision data as well as update the
            // Entity's own Box data.
            SetCollision(-mSpriteWidth/2, -mSpriteHeight, mSpriteWidth, mSpriteHeight);
        }
        #endregion

        /// <summary>
        /// Sets or accumulates the push displacement that is applied to the entity
        /// in its next collision update.
        /// </summary>
        public virtual void SetPush(Vector2f pushVector)
        {
            // Both push setters are consumed once and zeroed by the next UpdateCollision.
            mPush = pushVector;
        }
        public virtual void ApplyPush(Vector2f pushVector)
        {
            mPush += pushVector;
        }

        public Vector2f Velocity { get { return mVelocity; } set { mVelocity = value; } }
        public float VelocityX { get { return mVelocity.X; } set { mVelocity.X = value; } }
        public float VelocityY { get { return mVelocity.Y; } set { mVelocity.Y = value; } }

        public int Area { get { return mArea; } }

        #region CollisionData

        /// <summary>
        /// Alters an entity's bounding rectangle, in which X and Y define the upper left
        /// corner, and width and height define the extent from this start point.
        /// </summary>
        public void SetCollision(System.Drawing.Rectangle rect)
        {
            SetCollision(rect.X, rect.Y, rect.Width, rect.Height);
        }
        public void SetCollision(int xOffset, int yOffset, int xsize, int ysize)
        {
            // Arms Decollide, which only runs once after the box changes.
            mCollisionBoxModified = true;
            xColSize = xsize;
            yColSize = ysize;

            mArea = xColSize * yColSize;

            xColOffset = xOffset;
            yColOffset = yOffset;
        }
        public Rectangle CollisionRect
        {
            get
            {

                // This uses the full size. The collision tests use size minus one so that Right
                // and Bottom are the last pixels inside the box. The int cast truncates toward
                // zero, including for negative positions.
                return new Rectangle(
                    (int)mPosition.X + xColOffset,
                    (int)mPosition.Y + yColOffset,
                    xColSize,
                    yColSize);
            }
        }
        #endregion

        /// <summary>
        /// Returns the current state of this movement's collision rect.
        /// </summary>
        public override System.Drawing.Rectangle Box()
        {
            return CollisionRect;
        }

        /// <summary>
        /// Returns the CollisionType of the left collision if this entity is facing left,
        /// and the right collision otherwise.
        /// </summary>
        public CollisionType GetCollisionFromFacing(Direction facing)
        {
            // Any facing other than LEFT reports the right side.
            return (facing == Direction.LEFT ? collisionL : collisionR);
        }

        #region Collision / Update

        /// <summary>
        /// Test a given movement for collisions in the frame, updating the position vector's
        /// state according to the results (any movement which would cause a collision
        /// is cancelled out).
        /// 
        /// The given layer is used for testing collisions with solids
        /// as read by the LevelTile's solid edges. The entity's object collision set is also
        /// used to test movement against other entities.
        /// </summary>
        public override void UpdateCollision(GridLayer Layer, float TimeInterval)
        {
            // Velocity is scaled as pixels per frame at 60 Hz. With TimeInterval 1/30 and velocity
            // 2, the step is 4 pixels before push is added. All side results and touched lists are
            // rebuilt from scratch on each call.
            bool processObjs = true;
            DynamicCollision objs = ObjectCollision;
            if (objs == null) processObjs = false;

            // Clear touched entity collisions only.
            mCollidedObjects.Clear();
            mTouchedObjects.Clear();

            // Gather movement scaled to time. The Push amount is used to displace the entity after its
            // other processes in movement are completed, because it needs to occur outside of the collision
            // step.
            Vector2f def = mVelocity * 60.0f * TimeInterval + mPush;

            // Reset PUSH accumulator.
            mPush.X = mPush.Y = 0.0f;

            // Reset all the boolean collision values.
            collisionL = collisionR = collisionU = collisionD = CollisionType.None;
            // The touch results are cleared together with the collision results so that every
            // value reflects only this frame.
            touchLU = touchRU = touchUL = touchDL = CollisionType.None;
            touchLD = touchRD = touchUR = touchDR = CollisionType.None;

            // Get the collision-testing region for offset 0, being xColSize - 1 and yColSize - 1 because we need
            // to test the right collision against a pixel BEFORE the next run of points on-grid. Moving right by 24
            // would place the box's right side on where a 24x28 box would be if it were drawn on the map (the 25th
            // pixel), and having a left side requires that pixel of territory to be free. This makes more sense if you
            // imagine that positions are floored and the right edge is ceiling'd (though this is conceptual; floats no
            // longer truncate when not accessed!).
            int XColExpand = xColSize - 1, YColExpand = yColSize - 1;
            
            // Do collision decollides to separate intersecting entities BEFORE entering push tests.
            if (CollisionEnabled)
            {
                // Decollide runs first so that the stepped test starts from a position that is not
                // inside a solid.
                Decollide(Layer, objs);
                // The position moves only through the result here. TestCollision itself only works
                // on a copy.
                mPosition = TestCollision(Layer, objs, ref def, CollisionTestType.Stop);
            }
            else mPosition += def;

            // Now test touches: Here, the collision rectangle is checked for obstructions ONE PIXEL more inside
            // than usual, so that entities which were not colliding in the latest frame could see they will
            // start colliding the next.
            int increment = 1;
            // Same reduced box as the movement test. Right + 1 is the first pixel outside, and
            // Left - 1 is the last pixel before the box.
            Rectangle collide = new Rectangle((int)mPosition.X + xColOffset, (int)mPosition.Y + yColOffset, XColExpand, YColExpand);
            // Integer halves, so a 23-pixel-wide box gives 11. Each side probe covers only one
            // half of that side.
            int halfWidth = collide.Width / 2, halfHeight = collide.Height / 2;

            // Each probe is a one-pixel strip just outside one half of a side. It tests the tile
            // edge that faces the entity, such as the Left edge when probing to the right.
            if (Layer.IsSolidWorld(new Rectangle(collide.Right + increment, collide.Top, 1, halfHeight), LevelTile.SolidEdges.Left))
                touchRU = CollisionType.Map;

            // The upper strips start at the middle column, so the UR probe covers the right half
            // and the UL probe covers the left half.
            if (Layer.IsSolidWorld(new Rectangle(halfWidth + collide.Left, collide.Top - increment, halfWidth, 1), LevelTile.SolidEdges.Bottom))
                touchUR = CollisionType.Map;

            if (Layer.IsSolidWorld(new Rectangle(collide.Right + increment, halfHeight + collide.Top, 1, halfHeight), LevelTile.SolidEdges.Left))
                touchRD = CollisionType.Map;

            if (Layer.IsSolidWorld(new Rectangle(halfWidth + collide.Left, collide.Bottom + increment, halfWidth, 1), LevelTile.SolidEdges.Top))
                touchDR = CollisionType.Map;

            if (Layer.IsSolidWorld(new Rectangle(collide.Left - increment, halfHeight + collide.Top, 1, halfHeight), LevelTile.SolidEdges.Right))
                touchLD = CollisionType.Map;

            if (Layer.IsSolidWorld(new Rectangle(collide.Left, collide.Bottom + increment, halfWidth, 1), LevelTile.SolidEdges.Top))
                touchDL = CollisionType.Map;

            if (Layer.IsSolidWorld(new Rectangle(collide.Left - increment, collide.Top, 1, halfHeight), LevelTile.SolidEdges.Right))
                touchLU = CollisionType.Map;

            if (Layer.IsSolidWorld(new Rectangle(collide.Left, collide.Top - increment, halfWidth, 1), LevelTile.SolidEdges.Bottom))
                touchUL = CollisionType.Map;

            // Process object collisions now if in use.
            if (processObjs)
            {
                // The object probes run after the map probes, so an entity found here overrides a
                // Map result with Object.
                Dynamic collided = null;
                
                // The space directly around the entity's collision rectangle.
                collide = new Rectangle((int)mPosition.X + xColOffset, (int)mPosition.Y + yColOffset, XColExpand, YColExpand);
                // Object touches are sampled at single corner points, not strips. An entity
                // touching only mid-side is not reported.
                collided = objs.GetAtPoint(collide.Right + 1, collide.Top, this, CollidesWith);
                if (collided != null) 
                { 
                    touchRU = CollisionType.Object;
                    mTouchedObjects.Add(collided);
                }

                collided = objs.GetAtPoint(collide.Right + 1, collide.Bottom, this, CollidesWith);
                if (collided != null)
                {
                    touchRD = CollisionType.Object;
                    mTouchedObjects.Add(collided);
                }

                collided = objs.GetAtPoint(collide.Left - 1, collide.Top, this, CollidesWith);
                if (collided != null)
                {
                    touchLU = CollisionType.Object;
                    mTouchedObjects.Add(collided);
                }

                collided = objs.GetAtPoint(collide.Left - 1, collide.Bottom, this, CollidesWith);
                if (collided != null)
                {
                    touchLD = CollisionType.Object;
                    mTouchedObjects.Add(collided);
                }

                collided = objs.GetAtPoint(collide.Left, collide.Top - 1, this, CollidesWith);
                if (collided != null)
                {
                    touchUL = CollisionType.Object;
                    mTouchedObjects.Add(collided);
                }                

                collided = objs.GetAtPoint(collide.Right, collide.Top - 1, this, CollidesWith);
                if (collided != null)
                {
                    touchUR = CollisionType.Object;
                    mTouchedObjects.Add(collided);
                }

                collided = objs.GetAtPoint(collide.Left, collide.Bottom + 1, this, CollidesWith);
                if (collided != null)
                {
                    touchDL = CollisionType.Object;
                    mTouchedObjects.Add(collided);
                }

                collided = objs.GetAtPoint(collide.Right, collide.Bottom + 1, this, CollidesWith);
                if (collided != null)
                {
                    touchDR = CollisionType.Object;
                    mTouchedObjects.Add(collided);
                }
            }  
         }

        /// <summary>
        /// Displaces the entity until it can only be colliding on one side to resolve collisions.
        /// The direction depends on the side colliding with; e.g. left colliding is decollided to the right,
        /// right colliding to the left, top to the bottom, etc, until only one or no sides remain collided.
        /// 
        /// This is only done after the collision box has been modified.
        /// </summary>
        public virtual void Decollide(GridLayer Layer, DynamicCollision Objects)
        {
            // Objects may be null, so entity checks also depend on it being present.
            bool worldCollisionFlag = WorldCollisionEnabled;
            bool worldObjectsFlag = (EntityCollisionEnabled && (Objects != null));

            int XColExpand = xColSize - 1, YColExpand = yColSize - 1;

            int decollided = 0;
            // Caps the loop at 32 passes. Each pass moves at most one pixel per axis.
            int maxDecollide = 32;
            
            // Store raw tile collison results
            bool topRight = false, topLeft = false, bottomRight = false, bottomLeft = false;

            // The flag is cleared before the loop, so a pass that bails out still counts as done
            // until the box changes again.
            if (!mCollisionBoxModified) return;
            mCollisionBoxModified = false;
            
            do
            {
                // Recalculate collision rectangle before every pass.
                decollided = 0;
                // All four corners are resampled every pass because the last move may have changed
                // which ones overlap.
                topRight = topLeft = bottomRight = bottomLeft = false;
                Rectangle decollision = new Rectangle(
                    (int)(mPosition.X + xColOffset),
                    (int)(mPosition.Y + yColOffset),
                    XColExpand,
                    YColExpand);

                if (worldCollisionFlag)
                {
                    // World overlap is sampled only at the four corners, against any solid edge.
                    topRight = Layer.IsSolidWorld(decollision.Right, decollision.Top, LevelTile.SolidEdges.All);
                    topLeft = Layer.IsSolidWorld(decollision.Left, decollision.Top, LevelTile.SolidEdges.All);
                    bottomRight = Layer.IsSolidWorld(decollision.Right, decollision.Bottom, LevelTile.SolidEdges.All);
                    bottomLeft = Layer.IsSolidWorld(decollision.Left, decollision.Bottom, LevelTile.SolidEdges.All);
                }
                if (worldObjectsFlag)
                {
                    // An NPC is recognized as colliding with this entity if:
                    //   * It is an NPC.
                    //   * It contains even one of this entity's collision rectangle's points.
                    topRight |= Objects.IsSolidPoint(
                        decollision.Right,
                        decollision.Top,
                        this, CollidesWith);
                    topLeft |= Objects.IsSolidPoint(
                        decollision.Left,
                        decollision.Top, 
                        this, CollidesWith);
                    bottomRight |= Objects.IsSolidPoint(
                        decollision.Right,
                        decollision.Bottom, 
                        this, CollidesWith);
                    bottomLeft |= Objects.IsSolidPoint(
                        decollision.Left,
                        decollision.Bottom, 
                        this, CollidesWith);
                }

                // Tally collisions
                if (topRight) decollided++;
                if (topLeft) decollided++;
                if (bottomRight) decollided++;
                if (bottomLeft) decollided++;

                // If there are no collisions to resolve, stop here!
                if (decollided == 0) break;

                // If there are collisions present, we must resolve them one at a time!
                // Here we need to determine whether the remaining collision is just one
                // or multiple. If it is just one on one side or another, we'll want to
                // displace a little bit in only that direction!
                if (decollided == 4)
                {
                    // If all four points are intersecting, we need to bail.
                    break;
                }
                else if (decollided == 3)
                {
                    // If three points are colliding, we can displace it to free itself of those
                    // by determining which point is the free one, then decollide away from the one.
                    int newX = 0, newY = 0;

                    // Right side collisions
                    if (!topRight) // Bottom & Left present
                    {
                        // With exactly three corners blocked, only one of these four branches
                        // matches. The entity steps diagonally toward the free corner: a free top
                        // right moves it right and up.
                        newX = 1;
                        newY = -1;
                    }

                    // Left side collisions
                    if (!topLeft) // Bottom & Right present
                    {
                        newX = -1;
                        newY = -1;
                    }

                    if (!bottomRight) // Left & Top
                    {
                        newX = 1;
                        newY = 1;
                    }
                    if (!bottomLeft) // Right & Top
                    {
                        newX = -1;
                        newY = 1;
                    }

                    // Move in a diagonal to decollide.
                    mPosition.X += newX;
                    mPosition.Y += newY;
                }
                else if (decollided == 2)
                {
                    // Here, there are 4 possible options of collisions to resolve, all stemming folowing from their
                    // implication: that the space TO DECOLLIDE BY is actually ON THE OTHER (observed latter by the above
                    // identifiers) SIDE. 
                    // For example, Left collisions imply that the only possibilities of the entity forming that state
                    // is by decolliding, which can be done exclusively from the Right.

                    // 4 x 2-in-a-row collisions.
                    if ((topRight && bottomRight))
                    {
                        // Two corners on the same side step one pixel straight away from that
                        // side.
                        mPosition.X -= 1;
                    }
                    else if ((topLeft && bottomLeft))
                    {
                        mPosition.X += 1;
                    }
                    else if ((bottomLeft && bottomRight))
                    {
                        mPosition.Y -= 1;
                    }
                    else if ((topLeft && topRight))
                    {
                        mPosition.Y += 1;
                    }
                    else
                    {
                        // Diagonally opposite corners give no single escape direction, so the loop
                        // stops.
                        break;
                    }

                }
                else if (decollided == 1)
                {
                    // Displace by the opposite vector of the collision place.
                    int x = 0, y = 0;
                    // A single blocked corner pushes the entity one pixel diagonally away from it.
                    if (topRight)
                    { x = -1; y = 1; }

                    if (topLeft)
                    { x = 1; y = 1; }

                    if (bottomRight)
                    { x = -1; y = -1; }

                    if (bottomLeft)
                    { x = 1; y = -1; }

                    mPosition.X += x;
                    mPosition.Y += y;
                }
                else break;

                // Guarantee no infinite loops
                maxDecollide--;
            } while (maxDecollide > 0 && decollided > 0);
        }

        /// <summary>
        /// Test an offset for collisions, stopping AT a solid (returns result before movement).
        /// </summary>
        public virtual Vector2f TestCollision(GridLayer Layer, DynamicCollision Objects, ref Vector2f Movement, CollisionTestType instruction)
        {
            // Walks the movement in steps of at most one pixel on the major axis and returns the
            // final position. It sets the side collision fields and mCollidedObjects but never
            // writes mPosition.
            bool processObjs = true;
            if (Objects == null || !EntityCollisionEnabled) processObjs = false;

            int xColExpand = xColSize - 1, yColExpand = yColSize - 1;

            CollisionType edges;

            Vector2f startPos = mPosition;
            Vector2f testPos = mPosition;

            Rectangle collisionBox = new Rectangle(
                (int)(mPosition.X + xColOffset),
                (int)(mPosition.Y + yColOffset),
                xColExpand,
                yColExpand);

            Rectangle meltedBox = collisionBox;

            // Tiles are read only when the leading edge crosses into a new tile row or column
            // compared with the last accepted step.
            Rectangle cachedTile = Layer.WorldToTile(meltedBox);
            Rectangle currTile = cachedTile;
            bool cease;

            // Since we move relative slopes, we must multiply the given movement vector
            // by its smoothing value and add it instead of traditional, constant speed
            // increments. When the X is major, we move it exactly 1 pixel. When the Y is
            // major, we move it SCALED by the same ratio (divide small over large).
            bool smoothX = Math.Abs(Movement.X) > Math.Abs(Movement.Y);
            // For Movement (3.5, 1.2), movelen is 4 and the ratio is about 0.343. That gives three
            // steps of (1, 0.343) and a last step of (0.5, 0.171), for a total of (3.5, 1.2).
            int movelen = (smoothX ? (int)Math.Abs(Movement.X) : (int)Math.Abs(Movement.Y));
            movelen += 1;

            float smooth = 0;
            // When the axes are equal in size, the code takes the Y-major path.
            if (smoothX) // X-Major
            {
                // The threshold avoids dividing by a near-zero major axis. With no movement at
                // all, both step sizes come out as 0.
                if (Math.Abs(Movement.X) > 0.0001f)
                {
                    smooth = Math.Abs(Movement.Y / Movement.X);
                }
                else smooth = 0;
            }
            else  // Y-Major or X/Y Equal
            {
                if (Math.Abs(Movement.Y) > 0.0001f)
                {
                    smooth = Math.Abs(Movement.X / Movement.Y);
                }
                else smooth = 0;
            }
            float smoothedX = Math.Sign(Movement.X);
            float smoothedY = Math.Sign(Movement.Y);
            if (smoothX) smoothedY *= smooth;
            else smoothedX *= smooth;

            while (movelen > 0)
            {
                if (movelen == 1)
                {
                    // Compensate any fraction with the smallest possible movement.
                    float trunc;
                    if (smoothX)
                    {
                        trunc = Movement.X - (float)Math.Truncate(Movement.X);
                    }
                    else
                    {
                        trunc = Movement.Y - (float)Math.Truncate(Movement.Y);
                    }

                    // The last step carries only the fractional remainder. With a whole-number
                    // movement it is zero, so it moves nothing.
                    smoothedX *= Math.Abs(trunc);
                    smoothedY *= Math.Abs(trunc);
                }


                // Our movement alternates between Y and X entirely 
                // because we prefer, in a collision, to avoid it from 
                // one angle, then check the other. If there's no collision
                // in both, the actual movement is straight diagonally.
                if (smoothX)
                {
                    testPos.X += smoothedX;
                    collisionBox.X = (int)testPos.X + xColOffset;
                    currTile = Layer.WorldToTile(collisionBox);

                    cease = false;
                    edges = CollisionType.None;

                    // Moving right tests the Left edge of the tiles ahead, and moving left tests
                    // the Right edge, across every row the box spans.
                    if (WorldCollisionEnabled && (((smoothedX > 0) && currTile.Right != cachedTile.Right) || (smoothedX < 0 && currTile.Left != cachedTile.Left)))
                    {
                        int checkColumn = (smoothedX > 0) ? Layer.WorldToTile(collisionBox.Right, 0).X : Layer.WorldToTile(collisionBox.Left - 1, 0).X;
                        int checkRowTop = Layer.WorldToTile(0, collisionBox.Top).Y;
                        int checkRowBottom = Layer.WorldToTile(0, collisionBox.Bottom).Y;

                        // The loop does not stop at the first hit. Any solid tile in the span
                        // blocks the move.
                        for (int i = checkRowTop; i <= checkRowBottom; i++)
                        {
                            if (((smoothedX > 0) && ((Layer.GetTile(checkColumn, i).mSolid & LevelTile.SolidEdges.Left) != 0))
                                || ((smoothedX < 0) && ((Layer.GetTile(checkColumn, i).mSolid & LevelTile.SolidEdges.Right) != 0)))
                            {
                                cease = true;
                                edges = CollisionType.Map;
                            }
                        }
                    }

                    if (processObjs)
                    {
                        // Entities are checked on every step, not only on tile changes. An entity
                        // hit overrides Map in the reported side.
                        Dynamic isSolidRect = Objects.IsSolidRect(collisionBox, this, CollidesWith);
                        if (isSolidRect != null)
                        {
                            mCollidedObjects.Add(isSolidRect);
                            cease = true;
                            edges = CollisionType.Object;
                        }
                    }

                    // Cancel movement if the next tile is solid on the colliding side. [Reject movement!]
                    if (cease)
                    {
                        // Blocked steps fall back to the position accepted at the end of the
                        // previous step.
                        testPos.X = startPos.X;
                        collisionBox.X = (int)testPos.X + xColOffset;

                        if (smoothedX < 0) collisionL = edges; else collisionR = edges;
                        // With Slide, the blocked axis keeps its step size, so every later step
                        // retries it.
                        if (instruction == CollisionTestType.Stop)
                        {
                            smoothedX = 0.0f;
                        }
                        if (instruction == CollisionTestType.First)
                        {
                            // X has already been reverted and Y has not moved yet, so this is the
                            // last accepted position.
                            return testPos;
                        }
                    }

                    // Horizontal test done, do vertical test.
                    testPos.Y += smoothedY;
                    collisionBox.Y = (int)testPos.Y + yColOffset;
                    currTile = Layer.WorldToTile(collisionBox);

                    cease = false;
                    edges = CollisionType.None;

                    if (WorldCollisionEnabled && (((smoothedY > 0) && currTile.Bottom != cachedTile.Bottom) || (smoothedY < 0 && currTile.Top != cachedTile.Top)))
                    {
                        int checkRow = (smoothedY > 0) ? Layer.WorldToTile(0, collisionBox.Bottom).Y : Layer.WorldToTile(0, collisionBox.Top - 1).Y;
                        int checkColumnLeft = Layer.WorldToTile(collisionBox.Left, 0).X;
                        int checkColumnRight = Layer.WorldToTile(collisionBox.Right, 0).X;

                        for (int i = checkColumnLeft; i <= checkColumnRight; i++)
                        {
                            if (((smoothedY > 0) && ((Layer.GetTile(i, checkRow).mSolid & LevelTile.SolidEdges.Top) != 0))
                                || ((smoothedY < 0) && ((Layer.GetTile(i, checkRow).mSolid & LevelTile.SolidEdges.Bottom) != 0)))
                            {
                                cease = true;
                                edges = CollisionType.Map;
                            }
                        }
                    }

                    if (processObjs)
                    {
                        Dynamic isSolidRect = Objects.IsSolidRect(collisionBox, this, CollidesWith);
                        if (isSolidRect != null)
                        {
                            mCollidedObjects.Add(isSolidRect);
                            cease = true;
                            edges = CollisionType.Object;
                        }
                    }

                    // Vertical
                    if (cease)
                    {
                        testPos.Y = startPos.Y;
                        collisionBox.Y = (int)testPos.Y + yColOffset;

                        if (smoothedY < 0) collisionU = edges; else collisionD = edges;

                        if (instruction == CollisionTestType.Stop)
                        {
                            smoothedY = 0.0f;
                        }
                        if (instruction == CollisionTestType.First)
                        {
                            return testPos;
                        }
                    }
                }
                else
                {
                    // Same procedure, flipped for vertical primary.
                    testPos.Y += smoothedY;
                    collisionBox.Y = (int)testPos.Y + yColOffset;
                    currTile = Layer.WorldToTile(collisionBox);

                    cease = false;
                    edges = CollisionType.None;

                    if (WorldCollisionEnabled && (((smoothedY > 0) && currTile.Bottom != cachedTile.Bottom) || (smoothedY < 0 && currTile.Top != cachedTile.Top)))
                    {
                        int checkRow = (smoothedY > 0) ? Layer.WorldToTile(0, collisionBox.Bottom).Y : Layer.WorldToTile(0, collisionBox.Top - 1).Y;
                        int checkColumnLeft = Layer.WorldToTile(collisionBox.Left, 0).X;
                        int checkColumnRight = Layer.WorldToTile(collisionBox.Right, 0).X;

                        for (int i = checkColumnLeft; i <= checkColumnRight; i++)
                        {
                            if (((smoothedY > 0) && ((Layer.GetTile(i, checkRow).mSolid & LevelTile.SolidEdges.Top) != 0))
                                || ((smoothedY < 0) && ((Layer.GetTile(i, checkRow).mSolid & LevelTile.SolidEdges.Bottom) != 0)))
                            {
                                cease = true;
                                edges = CollisionType.Map;
                            }
                        }
                    }

                    if (processObjs)
                    {
                        Dynamic isSolidRect = Objects.IsSolidRect(collisionBox, this, CollidesWith);
                        if (isSolidRect != null)
                        {
                            mCollidedObjects.Add(isSolidRect);
                            cease = true;
                            edges = CollisionType.Object;
                        }
                    }

                    // Vertical
                    if (cease)
                    {
                        testPos.Y = startPos.Y;
                        collisionBox.Y = (int)testPos.Y + yColOffset;

                        if (smoothedY < 0) collisionU = edges; else collisionD = edges;

                        if (instruction == CollisionTestType.Stop)
                        {
                            smoothedY = 0.0f;
                        }
                        if (instruction == CollisionTestType.First)
                        {
                            return testPos;
                        }
                    }

                    // Vertical test done, do horizontal test.
                    testPos.X += smoothedX;
                    collisionBox.X = (int)testPos.X + xColOffset;
                    currTile = Layer.WorldToTile(collisionBox);

                    cease = false;
                    edges = CollisionType.None;

                    if (WorldCollisionEnabled && (((smoothedX > 0) && currTile.Right != cachedTile.Right) || (smoothedX < 0 && currTile.Left != cachedTile.Left)))
                    {
                        int checkColumn = (smoothedX > 0) ? Layer.WorldToTile(collisionBox.Right, 0).X : Layer.WorldToTile(collisionBox.Left - 1, 0).X;
                        int checkRowTop = Layer.WorldToTile(0, collisionBox.Top).Y;
                        int checkRowBottom = Layer.WorldToTile(0, collisionBox.Bottom).Y;

                        for (int i = checkRowTop; i <= checkRowBottom; i++)
                        {
                            if (((smoothedX > 0) && ((Layer.GetTile(checkColumn, i).mSolid & LevelTile.SolidEdges.Left) != 0))
                                || ((smoothedX < 0) && ((Layer.GetTile(checkColumn, i).mSolid & LevelTile.SolidEdges.Right) != 0)))
                            {
                                cease = true;
                                edges = CollisionType.Map;
                            }
                        }
                    }

                    if (processObjs)
                    {
                        Dynamic isSolidRect = Objects.IsSolidRect(collisionBox, this, CollidesWith);
                        if (isSolidRect != null)
                        {
                            mCollidedObjects.Add(isSolidRect);
                            cease = true;
                            edges = CollisionType.Object;
                        }
                    }

                    // Cancel movement if the next tile is solid on the colliding side. [Reject movement!]
                    if (cease)
                    {
                        testPos.X = startPos.X;
                        collisionBox.X = (int)testPos.X + xColOffset;

                        if (smoothedX < 0) collisionL = edges; else collisionR = edges;

                        if (instruction == CollisionTestType.Stop)
                        {
                            smoothedX = 0.0f;
                        }
                        if (instruction == CollisionTestType.First)
                        {
                            return testPos;
                        }
                    }
                }

                // The accepted result becomes the baseline for the next step's reverts and
                // tile-crossing checks.
                startPos = testPos;
                meltedBox = collisionBox;
                cachedTile = currTile;

                movelen--;
            }

            return testPos;
        }
        #endregion
        #region Draw

        /// <summary>
        /// Renders this object, either a rect or its sprite if one is being rendered
        /// </summary>
        public override void Draw(int screenX, int screenY, float z, float zoom, System.Drawing.Color color)
        {
            if (mSurface != null)
            {
                Surface screen = Video.Screen;
                Rectangle src = new Rectangle(0, 0, mSpriteWidth, mSpriteHeight);
                Rectangle dest = Box();
                // The screen offset is added before zooming, so the offset is scaled too.
                dest.X += screenX;
                dest.Y += screenY;

                // Zoom
                dest.X = (int)(dest.X * zoom);
                dest.Y = (int)(dest.Y * zoom);
                dest.Width = (int)(dest.Width * zoom);
                dest.Height = (int)(dest.Height * zoom);

                screen.Blit(mSurface, dest, src);
            }
            else
            {
                // Without a surface, only the collision box outline is drawn.
                Rectangle dest = Box();
                dest.X += screenX;
                dest.Y += screenY;

                dest.X = (int)(dest.X * zoom);
                dest.Y = (int)(dest.Y * zoom);
                dest.Width = (int)(dest.Width * zoom);
                dest.Height = (int)(dest.Height * zoom);

                VectorRenderer.DrawRect(dest, Color.Azure);
            }
        }
        #endregion

        /// <summary>
        /// Removes this entity from its layer in deferred mode.
        /// </summary>
        public void Despawn()
        {
            // mLayer must have been assigned, because removal is requested through it.
            mLayer.RemoveEntityDeferred(this);
        }
    }

    /// <summary>
    /// Intialisation information for Dynamic entity types.
    /// </summary>
    public class EI_Dynamic : EntityInitialisation
    {
        /// <summary>
        /// These sizes become the initial collision box through the constructor.
        /// </summary>
        public int mWidth = 32;
        public int mHeight = 32;
    }
}
