/*
 * Keeps a smoothed 2D view. Each frame, Update reads wheel, keyboard and middle-mouse input to
 * move Target and mTargetZoom, or follows an entity chosen through SetFocus. UpdateZoomAndPosition
 * then eases mZoom and Position toward those targets with a ramped speed, and UpdateScreenRect
 * rebuilds the projection matrix, frustum and visible world rectangle. Position and Target hold
 * the negated world coordinates of the view centre, which GetMouseWorldPos and the focus code undo
 * by multiplying by -1. LimitTo can clamp zoom and push the view back inside a box around an
 * empire's asteroids, and SetView loads whichever matrix Update or LimitTo last built.
 */
using System;
using Tao.OpenGl;
using System.Drawing;
using Jalromex.Core;
using Jalromex.Maths;

namespace Dyson
{
    class Camera
    {
        /// <summary>
        /// Current eased view centre, negated like Target; UpdateZoomAndPosition moves it toward
        /// Target every update.
        /// </summary>
        public Vector3f Position;
        public Vector3f Target; //Negative

        /// <summary>
        /// Last movement step, stored in world units divided by zoomMod; it bounds how large the
        /// next step may become.
        /// </summary>
        float mSpeed;
        float mHalfMoveDist;
        /// <summary>
        /// How much the movement step may grow per update, multiplied by the friction fraction.
        /// </summary>
        float mAcceleration = 180;

        Vector3f mLastTarget = new Vector3f();

        /// <summary>
        /// Eased internal zoom value; Zoom squares it, and Update keeps mTargetZoom between 1 and
        /// mMaxZoom.
        /// </summary>
        float mZoom = 4.0f;
        float mScale = 1;

		float mTargetZoom = 4;
		/// <summary>
		/// mZoomSpeed is the last zoom step, and mZoomAcceleration times friction is how much that
		/// step may grow per update.
		/// </summary>
		float mZoomSpeed = 0;
		float mZoomAcceleration = 0.5f;

        public float Scale
        {
            get { return mScale; }
        }

		public float Zoom
		{
			// Maps the internal value to world units per screen pixel as 0.05 + mZoom²/10, so
			// mZoom 1 gives 0.15, 4 gives 1.65 and 18 gives 32.45. The setter changes only the
			// target, so the new zoom is eased in over later updates.
			get { return .05f + (mZoom * mZoom * Math.Sign(mZoom)) / 10; }
			set { mTargetZoom = value; }
		}

        private GameEntity FocusEntity
        {
            get { return mCurrentFocusEntity; }
        }

        RectangleF mScreenRect;

        public RectangleF GetScreenRect()
        {
            return mScreenRect;
        }

        public ColonyGame mGame;

        /// <summary>
        /// Inverted sentinel rectangles (left 1e9, right -1e9) so the first Min/Max pass in LimitTo
        /// replaces them with the real asteroid bounds.
        /// </summary>
        RectangleF mTargetLimitRect = new RectangleF(1000000000, 1000000000, -2000000000, -2000000000);
        RectangleF mLimitRect = new RectangleF(1000000000, 1000000000, -2000000000, -2000000000);
        /// <summary>
        /// Lets the first LimitTo call copy the target box straight into mLimitRect instead of
        /// easing from the sentinel.
        /// </summary>
        private bool mFirstLimitAssign = true;

        public Camera(ColonyGame game)
        {
            mGame = game;
            Position = Target = new Vector3f(0, 0, 0);
        }

        Matrix mProjectionMatrix = new Matrix();
        Frustum mFrustum = new Frustum();

        /// <summary>
        /// Builds a matrix that scales ScreenWidth*Zoom by ScreenHeight*Zoom world units into clip
        /// space, then reads the visible world rectangle back from the frustum at z 0.
        /// </summary>
        private RectangleF UpdateScreenRect()
        {
            float zoom = Zoom;

            // Example: a width of 1920 at Zoom 2 gives xMod = 1/1920, so 3840 world units span the
            // screen. yMod is negative so that larger world Y is drawn lower, matching how
            // GetMouseWorldPos maps mouse Y.
            float xMod = 1 / ((Game.Instance.ScreenWidth * zoom) / 2);
            float yMod = -1 / ((Game.Instance.ScreenHeight * zoom) / 2);

            mProjectionMatrix[0] =          xMod;   mProjectionMatrix[1] =  0;      mProjectionMatrix[2] =  0;      mProjectionMatrix[3] = 0;
            mProjectionMatrix[4] =          0;      mProjectionMatrix[5] =  yMod;   mProjectionMatrix[6] =  0;      mProjectionMatrix[7] = 0;
            mProjectionMatrix[8] =          0;      mProjectionMatrix[9] =  0;      mProjectionMatrix[10] = 0.01f;  mProjectionMatrix[11] = 0;
            mProjectionMatrix[12] =         0;

            // Position scaled by the same factors, so the translation is in the same clip units as
            // the scaled coordinates.
            Vector3f offset = Position;
            offset.X *= xMod;
            offset.Y *= yMod;

            mProjectionMatrix.LoadTranslation(offset);
            mFrustum.GenerateFrom(mProjectionMatrix);

            RectangleF returnRect = new RectangleF();

            float left = 0, right = 0, top = 0, bottom = 0;

            mFrustum.GetXBounds(Position.Y , 0, ref left,  ref right);
            mFrustum.GetYBounds(Position.X, 0, ref top,  ref bottom);

            returnRect.X = left;
            returnRect.Width = right - left;

            returnRect.Y = top;
            returnRect.Height = bottom - top;

            // Cached for GetScreenRect and for the edge pushes in LimitTo.
            mScreenRect = returnRect;
            return returnRect;
        }

        /// <summary>
        /// Uses the frustum from the last UpdateScreenRect, so it reflects the view as of the last
        /// Update or LimitTo call.
        /// </summary>
        public bool IsOnScreen(Vector3f v)
        {
            return mFrustum.Contains(v);
        }

		/// <summary>
		/// Order matters: input sets the targets first, focus following may then override Target,
		/// and only after that are the easing and the screen rectangle updated, so SetView and
		/// IsOnScreen see this frame's view.
		/// </summary>
		public void Update(float time)
        {
            if (mNewFocusTimer > 0)
            {
                mNewFocusTimer -= time;
            }

            // Normalises friction to a 60-per-second step: time 1/60 gives 0.1 of the remaining
            // gap per update, and the cap at 1 stops a long frame from overshooting.
            float timeMult = time * 60;

            float friction = 0.10f * timeMult;
            if (friction > 1)
            { friction = 1; }

            Vector3f difference = Target - Position;

            float length = difference.Length;

            float scrollSpeed = 0.5f;

            float maximumZoom = mMaxZoom;
            bool locked = false;

            // Wheel down zooms out by 0.5, up to mMaxZoom. It first pulls Target a fifth of the
            // way toward the point under the mouse, so zooming drifts toward the cursor.
            if (Game.Mouse.WheelDown)
            {
                locked = true;
                GetTarget();
                if (mTargetZoom < maximumZoom)
                {
                    mTargetZoom += scrollSpeed;
                    if (mTargetZoom > maximumZoom)
                    {
                        mTargetZoom = maximumZoom;
                    }
                }
            }

            // Held keys change the target by 5 zoom units per second, clamped to the range 1 to
            // mMaxZoom. Every input branch sets locked.
            if (Game.Instance.TestKeyHeld(KeyConfig.Keys.ZoomOut1) || Game.Instance.TestKeyHeld(KeyConfig.Keys.ZoomOut2))
            {
                locked = true;
                if (mTargetZoom < maximumZoom)
                {
                    mTargetZoom += 5 * time;
                    if (mTargetZoom > maximumZoom)
                    {
                        mTargetZoom = maximumZoom;
                    }
                }
            }

            if (Game.Instance.TestKeyHeld(KeyConfig.Keys.ZoomIn1) || Game.Instance.TestKeyHeld(KeyConfig.Keys.ZoomIn2))
            {
                locked = true;
                if (mTargetZoom > 1)
                {
                    mTargetZoom -= 5 * time;
                    if (mTargetZoom < 1)
                    {
                        mTargetZoom = 1;
                    }
                }
            }

            if (Game.Mouse.WheelUp)
            {
                locked = true;
                GetTarget();
                if (mTargetZoom > 1)
                {
                    mTargetZoom -= scrollSpeed;
                    if (mTargetZoom < 1)
                    {
                        mTargetZoom = 1;
                    }
                }
            }

            // Read before UpdateZoomAndPosition changes mZoom, so pan speeds and Scale use this
            // frame's starting zoom.
            float zoom = Zoom;

            mScale = 1 / zoom;
            
            if (Game.Mouse.MButtonHeld || Game.Instance.TestKeyHeld(KeyConfig.Keys.Pan))
            {
                locked = true;

                // Mouse movement in pixels times Zoom gives world units, so dragging shifts the
                // view by the distance the cursor travelled on screen.
                Target.X += Game.Mouse.Movement.X * zoom;
                Target.Y += Game.Mouse.Movement.Y * zoom;
            }

            if (Game.Instance.TestKeyHeld(KeyConfig.Keys.Right1) || Game.Instance.TestKeyHeld(KeyConfig.Keys.Right2))
            {
                locked = true;
                // Because Target is negated, lowering Target.X moves the view centre right. Each
                // held key moves it by five screen pixels' worth of world units per update.
                Target.X -= zoom * 5;
            }

            if (Game.Instance.TestKeyHeld(KeyConfig.Keys.Left1) || Game.Instance.TestKeyHeld(KeyConfig.Keys.Left2))
            {
                locked = true;
                Target.X += zoom * 5;
            }

            if (Game.Instance.TestKeyHeld(KeyConfig.Keys.Down1) || Game.Instance.TestKeyHeld(KeyConfig.Keys.Down2))
            {
                locked = true;
                Target.Y -= zoom * 5;
            }

            if (Game.Instance.TestKeyHeld(KeyConfig.Keys.Up1) || Game.Instance.TestKeyHeld(KeyConfig.Keys.Up2))
            {
                locked = true;
                Target.Y += zoom * 5;
            }

            //Focus on current entity

            if (mCurrentFocusEntity != null && !mCurrentFocusEntity.Active)
            {
                // An entity that is no longer active is dropped, so the camera stops following it.
                mCurrentFocusEntity = null;
            }

            // Any user input drops the focus and starts a random cooldown of 10 to 60 time units,
            // during which SetFocus is ignored.
            if (locked)
            {
                mCurrentFocusEntity = null;
                mNewFocusTimer = mNewFocusTimeoutMin + (float)(Game.GameRandom.NextDouble() * (mNewFocusTimeoutMax - mNewFocusTimeoutMin));
            }

            if (!locked && mCurrentFocusEntity != null)
            {
                // Follows the entity plus its offset, negated to match Target's convention, with
                // friction cut to 0.01 per frame for a slower glide.
                Target = mCurrentFocusEntity.Position + mFocusOffset;
                Target *= -1;

				friction = 0.01f * timeMult;
				if (friction > 1)
				{ friction = 1; }
            }

            UpdateZoomAndPosition(friction, time);

            UpdateScreenRect();
        }

        /// <summary>
        /// Eases mZoom and then Position toward their targets. Each moves fric of its remaining
        /// gap, but the step may grow by only a fixed amount over the last step, giving a ramp-up
        /// instead of a jump.
        /// </summary>
        public void UpdateZoomAndPosition(float fric, float time)
        {
            // Example: mZoom 4, target 8 and fric 0.1 want a step of 0.4, but from rest the cap is
            // 0 + 0.5*0.1 = 0.05, then 0.10 and 0.15 on later updates, until the proportional step
            // is the smaller one.
            float currentMove = (mTargetZoom - mZoom) * fric;
            float direction = Math.Sign(currentMove);

            currentMove = Math.Abs(currentMove);

            // Tiny steps are applied directly and reset the speed, so the next change starts its
            // ramp from zero.
            if (currentMove < Utils.EPSILON)
            {
                mZoom += (mTargetZoom - mZoom) * fric;
                mZoomSpeed = 0;
            }
            else
            {
                if (currentMove > mZoomSpeed + mZoomAcceleration * fric)
                { currentMove = mZoomSpeed + mZoomAcceleration * fric; }

                mZoom += currentMove * direction;
                mZoomSpeed = currentMove;
            }
            // Scale exceeds 1 only when Zoom is below 1, so zoomMod stays 1 unless the view is
            // zoomed in past one world unit per pixel.
            float zoomMod = Math.Max(Scale, 1);

            Vector3f difference = Target - Position;

            //Slow focus movement in zoomed out mode.
            difference /= zoomMod;

            difference *= fric;

            float currentSpeed = difference.Length;

            if (currentSpeed < Utils.EPSILON)
            {
                Position += (Target - Position) * fric;
                mSpeed = 0;
            }
            else
            {
                // The real move is the smaller of fric times the remaining distance and (mSpeed +
                // mAcceleration*fric)*zoomMod. From rest, with zoomMod 1 and fric 0.1, a 1000-unit
                // gap moves 18 units, then up to 36 on the next update.
                if (currentSpeed > mSpeed + mAcceleration * fric)
                { currentSpeed = mSpeed + mAcceleration * fric; }

                currentSpeed *= zoomMod;

                difference.Normalize();

                Position += difference * currentSpeed;
                mSpeed = currentSpeed / zoomMod;
            }
        }

        /// <summary>
        /// Moves Target a fifth of the way from its last value toward the negated mouse world
        /// position. With Target 0 and the mouse at world x 100, Target.X becomes -20.
        /// </summary>
        private void GetTarget()
        {
            mLastTarget = Target;
            Target = GetMouseWorldPos();
            Target *= -1;

            Vector3f moveDist = Target - mLastTarget;

            moveDist *= 0.8f;

            Target -= moveDist;
            mHalfMoveDist = moveDist.Length / 2;
        }

        /// <summary>
        /// Replaces the current OpenGL matrix with the one UpdateScreenRect last built.
        /// </summary>
        public void SetView()
        {
            Gl.glLoadMatrixf(mProjectionMatrix.Data);
        }

        /// <summary>
        /// Converts the mouse's pixel offset from screen centre into world units with Scale and
        /// adds it to the view centre. With a width of 1920, mouse x 1060 and Scale 0.5, the result
        /// is 200 world units right of centre.
        /// </summary>
        public Vector3f GetMouseWorldPos()
        {
            float screenWidth = Game.Instance.ScreenWidth;
            float screenHeight = Game.Instance.ScreenHeight;

            float middleWidth = screenWidth / 2;
            float middleHeight = screenHeight / 2;

            float mouseDistToMiddleWidth = middleWidth - Game.Mouse.X;
            float mouseDistToMiddleHeight = middleHeight - Game.Mouse.Y;

            float scale = Scale;

            mouseDistToMiddleWidth /= scale;
            mouseDistToMiddleHeight /= scale;

            Vector3f worldPos = new Vector3f((Position.X + mouseDistToMiddleWidth) * -1, (Position.Y + mouseDistToMiddleHeight) * -1, 0);
            return worldPos;
        }
        
        /// <summary>
        /// Restores the default cap of 18 that LimitTo lowers; the next LimitTo call recomputes it.
        /// </summary>
        public void Delimit()
        {
            mMaxZoom = 18.0f;
        }
        
        /// <summary>
        /// Eases a limit box around the empire's asteroids, derives the largest zoom that still
        /// fits inside it, and shifts both Target and Position so the visible rectangle stays
        /// within it. An empire with no asteroids leaves everything unchanged.
        /// </summary>
        public void LimitTo(Empire e, float time)
        {
            if(e.Asteroids.Count == 0)
            {
                return;
            }

            // Starts from the previous target box, so the box only grows as asteroids spread and
            // never shrinks.
            float left = mTargetLimitRect.Left;
            float top = mTargetLimitRect.Top;
            float right = mTargetLimitRect.Right;
            float bottom = mTargetLimitRect.Bottom;

            foreach (Asteroid a in e.Asteroids)
            {
                // Each asteroid is padded by its send distance plus the configured view margin and
                // the largest asteroid radius.
                float distance = a.GetSendDistance() + Globals.Camera.ViewSupplement + Globals.Asteroids.MaxRadius;

                float distanceX = distance;
                float distanceY = distance;

                left = Math.Min(left, a.Position.X - distanceX);
                top = Math.Min(top, a.Position.Y - distanceY);
                right = Math.Max(right, a.Position.X + distanceX);
                bottom = Math.Max(bottom, a.Position.Y + distanceY);
            }

            mTargetLimitRect = new RectangleF(left, top, right - left, bottom - top);

            if(mFirstLimitAssign)
            {
                mFirstLimitAssign = false;
                mLimitRect = mTargetLimitRect;
            }

            float leftFactor = (mTargetLimitRect.Left - mLimitRect.Left);
            float rightFactor = (mTargetLimitRect.Right - mLimitRect.Right);
            float topFactor = (mTargetLimitRect.Top - mLimitRect.Top);
            float bottomFactor = (mTargetLimitRect.Bottom - mLimitRect.Bottom);

            // Each edge closes 10*time of its gap per call, capped at 1, which is one sixth at
            // time 1/60.
            float factor = 10.0f * time;

            if(factor > 1)
            {
                factor = 1;
            }

            left = mLimitRect.Left + leftFactor * factor;
            top = mLimitRect.Top + topFactor * factor;
            right = mLimitRect.Right + rightFactor * factor;
            bottom = mLimitRect.Bottom + bottomFactor * factor;

            mLimitRect = new RectangleF(left, top, right - left, bottom - top);

            leftFactor = mLimitRect.Left - mScreenRect.Left;
            rightFactor = mLimitRect.Right - mScreenRect.Right;
            topFactor = mLimitRect.Top - mScreenRect.Top;
            bottomFactor = mLimitRect.Bottom - mScreenRect.Bottom;

            float ratioX = mLimitRect.Width / Game.Instance.ScreenWidth;
            float ratioY = mLimitRect.Height / Game.Instance.ScreenHeight;

            // Inverts Zoom's formula as mZoom = sqrt(10*(zoom - 0.05)), where zoom is the world
            // units per pixel that fit the box. A box 19200 wide on a 1920 screen gives ratio 10
            // and about 9.97, and the smaller of the two axes wins.
            mMaxZoom = Math.Min((float)Math.Sqrt(10.0f * (ratioX - 0.05f)), (float)Math.Sqrt(10.0f * (ratioY - 0.05f)));

            mTargetZoom = Math.Min(mTargetZoom, mMaxZoom);

            // A current zoom past the new cap is pulled 40 percent of the way back per call
            // instead of snapping.
            if (mZoom > mMaxZoom)
            {
                mZoom += (mMaxZoom - mZoom) * 0.4f;
            }
            
            float factor2 = 1.0f;

            // Where a screen edge lies outside the box, the view is shifted by the overshoot.
            // Moving Target and Position together keeps the easing from undoing the shift.
            if (leftFactor > 0)
            {
                Target.X -= leftFactor * factor2;
                Position.X -= leftFactor * factor2;
            }
            if (rightFactor < 0)
            {
                Target.X -= rightFactor * factor2;
                Position.X -= rightFactor * factor2;
            }
            if (topFactor > 0)
            {
                Target.Y -= topFactor * factor2;
                Position.Y -= topFactor * factor2;
            }
            if (bottomFactor < 0)
            {
                Target.Y -= bottomFactor * factor2;
                Position.Y -= bottomFactor * factor2;
            }

            // Rebuilds the matrix and rectangle so the pushed view is what SetView draws.
            UpdateScreenRect();
        }

        float mMaxZoom = 18.0f;

        Vector3f mFocusOffset = new Vector3f(0, 0, 0);
        GameEntity mCurrentFocusEntity = null;
        /// <summary>
        /// Cooldown bounds for focus changes, in the same time units that Update receives.
        /// </summary>
        float mNewFocusTimeoutMin = 10f;
        float mNewFocusTimeoutMax = 60f;
        float mNewFocusTimer = 0.0f;

        /// <summary>
        /// Ignored while the cooldown runs. Otherwise it follows the entity until input or the
        /// entity's deactivation clears the focus, and it starts a new random cooldown.
        /// </summary>
        public void SetFocus(GameEntity entity, Vector3f offset, float targetZoom)
        {
            if (mNewFocusTimer > 0)
            {
                return;
            }

            mNewFocusTimer = mNewFocusTimeoutMin + (float)(Game.GameRandom.NextDouble() * (mNewFocusTimeoutMax - mNewFocusTimeoutMin));
            mCurrentFocusEntity = entity;
            mFocusOffset = offset;
            mTargetZoom = targetZoom;
        }
    }
}
