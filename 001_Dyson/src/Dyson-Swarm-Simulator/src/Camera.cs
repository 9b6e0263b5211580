using System;
using System.Drawing;
using SdlDotNet.Input;
using Jalromex.Maths;
using Tao.OpenGl;

namespace ProcGenGame
{
    class Camera
    {
        #region members

        /// <summary>
        /// Position of camera
        /// </summary>
        public Vector3f Position;

        /// <summary>
        /// Target for camera facing
        /// </summary>
        public Vector3f Target;

        /// <summary>
        /// The scale which we are currently zoomed at
        /// </summary>
        public float Scale
        {
            get { return mScale; }
        }

        /// <summary>
        /// Last target
        /// </summary>
        Vector3f mLastTarget = new Vector3f(0, 0, 0);

        /// <summary>
        /// Zoom level
        /// </summary>
        private float mZoom = 4.0f;
        /// <summary>
        /// The zoom level
        /// </summary>
        public float Zoom
        {
            // Maps the eased mZoom to world units per pixel as 0.05 + mZoom²/10, keeping mZoom's
            // sign. For example, mZoom 4 gives 1.65, 1 gives 0.15 and 18 gives 32.45.
            get { return 0.05f + ((float)((mZoom * mZoom) * Math.Sign(mZoom)) / 10); }
            // Setting only moves the goal. mZoom eases toward it in UpdateZoomAndPosition.
            set { mTargetZoom = value; }
        }

        /// <summary>
        /// The scale at which we are currently drawing
        /// </summary>
        private float mScale = 1.0f;

        /// <summary>
        /// The zoom level we are heading towards
        /// </summary>
        float mTargetZoom = 4.0f;

        /// <summary>
        /// The rectangle of what's on the screen
        /// </summary>
        RectangleF mScreenRect;
        /// <summary>
        /// Gets the current rectangle that is onscreen
        /// </summary>
        /// <returns></returns>
        public RectangleF GetScreenRect()
        {
            return mScreenRect;
        }

        /// <summary>
        /// How fast I want to spin up to speed
        /// </summary>
        float mSpinUpTimerSpeed = 3f;
        /// <summary>
        /// Timer to spin up
        /// </summary>
        float mSpinUpTimer = 1.0f;

        float mHalfMoveDist;

        /// <summary>
        /// Starts inverted, with left and top at 1e9 and right and bottom at -1e9, so the first
        /// Min/Max calls take the asteroid bounds. It is only ever widened here and never reset.
        /// </summary>
        RectangleF mTargetLimitRect = new RectangleF(1e9f, 1e9f, -1e9f * 2, -1e9f * 2);
        RectangleF mLimitRect = new RectangleF(1e9f, 1e9f, -1e9f * 2, -1e9f * 2);
        bool mFirstLimitAssign = true;

        #endregion
        #region methods
        /// <summary>
        /// Create a camera at an origin
        /// </summary>
        public Camera( ColonyGame game )
        {
            mGame = game;
            Position = Target = new Vector3f( 0, 0, 0 );
        }

        /// <summary>
        /// Calculate and get the projection and screen rect
        /// </summary>
        /// <returns></returns>
        RectangleF UpdateScreenRect()
        {
            float zoom = Zoom;
            // Two divided by the visible world span maps it to clip space. For example, 1000
            // pixels at zoom 1.65 gives about 0.00121. The negative height flips Y.
            float width = 1.0f / ( ( Game.Instance.ScreenWidth * zoom ) / 2.0f );
            float height = -1.0f / ( ( Game.Instance.ScreenHeight * zoom ) / 2.0f );

            mProjectionMatrix[0] = width;
            mProjectionMatrix[1] = 0;
            mProjectionMatrix[2] = 0;
            mProjectionMatrix[3] = 0;

            mProjectionMatrix[4] = 0;
            mProjectionMatrix[5] = height;
            mProjectionMatrix[6] = 0;
            mProjectionMatrix[7] = 0;

            mProjectionMatrix[8] = 0;
            mProjectionMatrix[9] = 0;
            mProjectionMatrix[10] = 0.01f;
            mProjectionMatrix[11] = 0;

            mProjectionMatrix[12] = 0;
            // Position is scaled by the same factors so the translation is in clip units.
            Vector3f v = Position;
            v.X *= width;
            v.Y *= height;
            mProjectionMatrix.LoadTranslation(v);

            mFrustum.GenerateFrom(mProjectionMatrix);

            //now get the rect
            RectangleF mRect = new RectangleF();
            float left = 0;
            float right = 0;
            float top = 0;
            float bottom = 0;

            mFrustum.GetXBounds(Position.Y, 0, ref left, ref right);
            mFrustum.GetYBounds(Position.X, 0, ref top, ref bottom);
            mRect.X = left;
            mRect.Width = right - left;
            mRect.Y = top;
            mRect.Height = bottom - top;

            mScreenRect = mRect;
            return mRect;
        }

        Matrix mProjectionMatrix = new Matrix();
        Frustum mFrustum = new Frustum(); 

        /// <summary>
        /// Whether a point is inside the view frustum
        /// </summary>
        /// <param name="v"></param>
        /// <returns></returns>
        public bool IsOnScreen(Vector3f v)
        {
            return mFrustum.Contains(v);
        }

        /// <summary>
        /// Update the camera
        /// </summary>
        /// <param name="time"></param>
        public void Update(float time)
        {
            //static camera based on deltatime rather than the game's 'timeconst' dt:
            float dt = time * 60f;
            //base the camera speed on it
            float cameraSpeed = 0.2f * dt;
            //if it's going too fast, put it on
            if (cameraSpeed > 1) cameraSpeed = 1f;

            Vector3f dif = Target - Position;
            float length = dif.Length;

            // The spin-up factor rises at 3 per second, held at 1 by the clamp below, and scales
            // the easing.
            if (mSpinUpTimer < 1f)
            {
                mSpinUpTimer += time * mSpinUpTimerSpeed;

            }

            if (mSpinUpTimer > 1f)
            {
                mSpinUpTimer = 1f;
            }

            float zoomStep = 0.5f;

            float maxZoom = mMaxZoom;

            if (Game.Mouse.WheelDown)
            {
                // Retargets toward the mouse before zooming so the zoom pulls toward the cursor.
                GetTarget();

                if (mTargetZoom < maxZoom)
                {
                    mTargetZoom += zoomStep;

                    if (mTargetZoom > maxZoom) mTargetZoom = maxZoom;
                }
            }

            if ( Game.Keys.KeyHeld( Key.PageDown ) && mTargetZoom < maxZoom )
            {
                // Zooms at 5 units per second, clamped to the range 1 to maxZoom.
                mTargetZoom += 5 * time;

                if (mTargetZoom > maxZoom) mTargetZoom = maxZoom;
            }

            if ( Game.Keys.KeyHeld( Key.PageUp ) && mTargetZoom > 1 )
            {
                mTargetZoom -= 5 * time;

                if ( mTargetZoom < 1 ) mTargetZoom = 1;
            }

            if ( Game.Mouse.WheelUp )
            {
                GetTarget();

                if (mTargetZoom > 1)
                {
                    mTargetZoom -= zoomStep;

                    if ( mTargetZoom < 1 ) mTargetZoom = 1;
                }
            }

            UpdateZoomAndPosition( cameraSpeed );
            //update the scale
            float zoom = Zoom;
            mScale = 1 / zoom;

            if (Game.Mouse.MButtonHeld || Game.Keys.KeyHeld( Key.Space ))
            {
                // Multiplying by zoom makes a drag move the view by the same number of pixels as
                // the mouse.
                Target.X += Game.Mouse.Movement.X * zoom;
                Target.Y += Game.Mouse.Movement.Y * zoom;
            }

            if (Game.Keys.KeyHeld(Key.RightArrow))
            {
                // This step is per call and is not scaled by time. The signs follow the negated
                // coordinates.
                Target.X -= zoom * 5;
            }
            if (Game.Keys.KeyHeld(Key.LeftArrow))
            {
                Target.X += zoom * 5;
            }

            if (Game.Keys.KeyHeld(Key.DownArrow))
            {
                Target.Y -= zoom * 5;
            }
            if (Game.Keys.KeyHeld(Key.UpArrow))
            {
                Target.Y += zoom * 5;
            }
            //calculate the screen rect
            UpdateScreenRect();
        }

        /// <summary>
        /// Update the zoom and position with a friction function
        /// </summary>
        /// <param name="fric"></param>
        public void UpdateZoomAndPosition( float fric )
        {
            // Each call closes the fraction fric × mSpinUpTimer of the gap. For example, at 0.2 a
            // gap of 10 becomes 8. Update clamps fric to at most 1.
            mZoom += ( mTargetZoom - mZoom ) * fric * mSpinUpTimer;
            Position += ( Target - Position ) * fric * mSpinUpTimer;
        }

        /// <summary>
        /// Get the current target
        /// </summary>
        private void GetTarget()
        {
            mLastTarget = Target;
            //calculate and set the target
            Target = GetMouseWorldPos();

            //negate it
            Target *= -1;
            //and push it on more
            Vector3f deltaPos = Target - mLastTarget;
            // Target ends 20% of the way from the last target to the mouse point. For example,
            // from 0 toward 100 it lands at 20.
            deltaPos *= 0.8f;
            Target -= deltaPos;

            //record half this height
            mHalfMoveDist = deltaPos.Length / 2;
        }

        float mMaxZoom = 18;

        /// <summary>
        /// Set the rendering view
        /// </summary>
        public void SetView()
        {
            Gl.glLoadMatrixf( mProjectionMatrix.Data );
        }

        /// <summary>
        /// Gets the world position of the mouse
        /// </summary>
        /// <returns></returns>
        public Vector3f GetMouseWorldPos()
        {
            float width = Game.Instance.ScreenWidth;
            float height = Game.Instance.ScreenHeight;
            //calculate the middle of the screen
            float wid2 = width / 2;
            float hei2 = height / 2;

            float x = wid2 - Game.Mouse.X;
            float y = hei2 - Game.Mouse.Y;
            //calculate the scaled positions
            float scale = Scale;
            // Scale is 1/Zoom, so this converts pixels to world units using the previous frame's
            // zoom.
            x /= scale;
            y /= scale;

            // Position holds the negated world point at the view centre, so the result is negated
            // back.
            return new Vector3f( -( Position.X + x ), -( Position.Y + y ), 0 );
        }

        /// <summary>
        /// Resets the maximum zoom level
        /// </summary>
        public void Delimit()
        {
            // Restores the default cap after LimitTo has lowered it.
            mMaxZoom = 18;
        }

        public ColonyGame mGame;

        public void LimitTo(Empire e, float time)
        {
            // An empire with no asteroids leaves the limits and the max zoom unchanged.
            if (e.Asteroids.Count == 0) return;

            float width;
            float height;

            foreach (Asteroid a in e.Asteroids)
            {
                // Each asteroid reserves a square reaching its send distance plus the view margin
                // and the largest asteroid radius.
                width = a.GetSendDistance() + Globals.Camera.ViewSupplement + Globals.Asteroids.MaxRadius;
                height = width;

                mTargetLimitRect.X = (float)Math.Min(mTargetLimitRect.Left, a.Position.X - width);
                mTargetLimitRect.Y = (float)Math.Min(mTargetLimitRect.Top, a.Position.Y - height);

                mTargetLimitRect.Width = (float)Math.Max(mTargetLimitRect.Right, a.Position.X + width) - mTargetLimitRect.X;
                mTargetLimitRect.Height = (float)Math.Max(mTargetLimitRect.Bottom, a.Position.Y + height) - mTargetLimitRect.Y;
            }

            // Snaps on the first call so the limit does not ease in from the inverted starting
            // rect.
            if (mFirstLimitAssign)
            {
                mFirstLimitAssign = false;
                mLimitRect = mTargetLimitRect;
            }

            float lDif = mTargetLimitRect.Left - mLimitRect.Left;
            float rDif = mTargetLimitRect.Right - mLimitRect.Right;
            float tDif = mTargetLimitRect.Top - mLimitRect.Top;
            float bDif = mTargetLimitRect.Bottom - mLimitRect.Bottom;

            // Clamped to 1 so the easing never overshoots the target rect. At 60 fps it moves
            // about 0.167 of the gap per frame.
            float moveSpeed = 10 * time;
            if (moveSpeed > 1) moveSpeed = 1;

            float l = mLimitRect.Left + lDif * moveSpeed;
            float t = mLimitRect.Top + tDif * moveSpeed;
            float r = mLimitRect.Right + rDif * moveSpeed;
            float b = mLimitRect.Bottom + bDif * moveSpeed;

            mLimitRect = new RectangleF(l, t, r - l, b - t);
            // These are now the gaps between the eased limit and the visible rect. A positive left
            // or top gap, or a negative right or bottom gap, means the view has crossed the limit.
            lDif = mLimitRect.Left - mScreenRect.Left;
            rDif = mLimitRect.Right - mScreenRect.Right;
            tDif = mLimitRect.Top - mScreenRect.Top;
            bDif = mLimitRect.Bottom - mScreenRect.Bottom;

            float wDif = mTargetLimitRect.Width / Game.Instance.ScreenWidth;
            float hDif = mTargetLimitRect.Height / Game.Instance.ScreenHeight;

            // Solves Zoom = 0.05 + mZoom²/10 for mZoom at the zoom where the limit rect just fills
            // the screen. For example, a width of 3250 on a 1000 pixel screen gives 3.25, then
            // sqrt(32) ≈ 5.66. The smaller axis result wins so both axes fit.
            mMaxZoom = Math.Min((float)Math.Sqrt(10 * (wDif - 0.05f)), (float)Math.Sqrt(10 * (hDif - 0.05f)));
            mTargetZoom = (float)Math.Min(mTargetZoom, mMaxZoom);
            // Pulls the actual zoom 40% of the remaining way down per call instead of snapping.
            if (mZoom > mMaxZoom)
            {
                mZoom += (mMaxZoom - mZoom) * 0.4f;
            }
           
            float speed = 1;
            // Target and Position shift together so the correction is immediate and the easing
            // does not pull the view back out.
            if (lDif > 0)
            {
                Target.X -= lDif * speed;
                Position.X -= lDif * speed;
            }
            if (rDif < 0)
            {
                Target.X -= rDif * speed;
                Position.X -= rDif * speed;
            }
            if (tDif > 0)
            {
                Target.Y -= tDif * speed;
                Position.Y -= tDif * speed;
            }
            if (bDif < 0)
            {
                Target.Y -= bDif * speed;
                Position.Y -= bDif * speed;
            }

            UpdateScreenRect();
        }
        #endregion
    }
}
