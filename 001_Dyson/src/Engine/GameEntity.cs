/*
 * Base for world objects, combining three things: per-faction visibility bits, energy that
 * regenerates toward a maximum, and membership in a spatial bucket grid. Each entity holds the 3x3
 * block of bucket lists returned for its cell. Update recomputes the cell from Position and
 * re-registers only when the cell changes, while setting Active to false takes the entity out.
 * Render marks the entity as on screen and the next Update clears that mark. GetSoundVolumes turns
 * the camera zoom and the entity's screen position into pan and volume.
 */
using Jalromex.Maths;

using System.Collections.Generic;

namespace Dyson
{
    class GameEntity : IGameEntity
    {
        public enum EntityType
        {
            Other,
            Asteroid,
            Structure,
            Agent,
            Missile
        }

        protected float mCurrentEnergy;
        protected float mMaxEnergy;
        protected EntityType mType;
        protected ColonyGame mGame;
        private int mBucketX;
        private int mBucketY;
        private int mPrevBucketX = -1;
        private int mPrevBucketY = -1;
        public Vector3f Position;
        protected float mMinSelectableZoom;
        protected float mMaxSelectableZoom = 7;
        protected float mRadius;
        public bool OnScreen;
        /// <summary>
        /// Bit 1 &lt;&lt; faction is set while that faction can see the entity.
        /// </summary>
        private int mVisibility;
        protected Attributes mAttributes = new Attributes(1, 1, 1);
        /// <summary>
        /// The whole array is refilled by the game's GetLocalArea, and the entity adds itself only
        /// to the [1,1] list, its own bucket.
        /// </summary>
        protected List<GameEntity>[,] mLocalArea = new List<GameEntity>[3, 3];
        protected bool mSelectable = true;
        private bool mActive = true;
        protected float mMinSoundScale = .1f;
        protected float mMaxSoundScale = .3f;

        public float CurrentEnergy { get { return mCurrentEnergy; } }
        public float MaxEnergy { get { return mMaxEnergy; } }
        public Attributes Attribs { get { return mAttributes; } }
        public EntityType Type { get { return mType; } }
        public bool Selectable { get { return mSelectable; } }
        public float MinZoomSelect { get { return mMinSelectableZoom; } }
        public float MaxZoomSelect { get { return mMaxSelectableZoom; } }
        public float Radius { get { return mRadius; } }
        public int VisibilityMask { get { return mVisibility; } }

        public GameEntity()
        {
            // At construction the bucket fields are still 0, so the entity is first registered in
            // bucket (0, 0) until an Update moves it.
            mGame = Game.Instance.ColonyGame;
            UpdateBuckets();
        }

        public void AddVisibilityMask(int mask)
        {
            mVisibility |= mask;
        }

        public bool IsVisibleAny(int mask)
        {
            return (mVisibility & mask) != 0;
        }

        public bool IsVisible()
        {
            return IsVisibleAny(ColonyGame.RenderingMask);
        }

        public bool IsVisible(int faction)
        {
            return (mVisibility & (1 << faction)) != 0;
        }

        public void SetVisible(int faction, bool visible)
        {
            if (visible)
            {
                mVisibility |= 1 << faction;
            }
            else
            {
                mVisibility &= ~(1 << faction);
            }
        }

        public void ResetVisibility()
        {
            mVisibility = 0;
        }

        public void Reveal(int faction)
        {
            mVisibility |= 1 << faction;
        }

        public void Hide(int faction)
        {
            mVisibility &= ~(1 << faction);
        }

        public virtual bool Active
        {
            get { return mActive; }
            set
            {
                // Leaving the bucket list and resetting the previous bucket to -1 forces the next
                // Update to run UpdateBuckets and register the entity again.
                if (!value && mLocalArea[1, 1] != null)
                {
                    mLocalArea[1, 1].Remove(this);
                    mPrevBucketX = -1;
                    mPrevBucketY = -1;
                }
                mActive = value;
            }
        }

        public virtual void Activate(Attributes a)
        {
            mVisibility = 0;
            mAttributes.Set(a);
            Active = true;
            // Reset refills energy from the new attributes' Energy and clears visibility again.
            Reset();
        }

        protected virtual void SetEnergy()
        {
            mMaxEnergy = mCurrentEnergy = mAttributes.Energy;
        }

        protected virtual void Reset()
        {
            SetEnergy();
            ResetVisibility();
        }

        protected virtual void Regen(float time)
        {
            // Regenerates 1% of Speed per time unit: with Speed 2 and time 1, energy rises by
            // 0.02, capped at MaxEnergy.
            mCurrentEnergy += time * .01f * mAttributes.Speed;
            if (mCurrentEnergy > MaxEnergy) { mCurrentEnergy = MaxEnergy; }
        }

        public virtual void Update(float time)
        {
            Regen(time);
            mBucketX = mGame.GetBucket(Position.X);
            mBucketY = mGame.GetBucket(Position.Y);
            if ((mPrevBucketX != mBucketX) || (mPrevBucketY != mBucketY))
            {
                UpdateBuckets();
            }
            mPrevBucketX = mBucketX;
            mPrevBucketY = mBucketY;
            // Cleared on every update, so it is true only if Render ran since the last Update.
            OnScreen = false;
        }

        private void UpdateBuckets()
        {
            // Removing the entity from the old centre list before fetching the new area stops it
            // from staying in the bucket it has left.
            if (mLocalArea[1, 1] != null)
            {
                mLocalArea[1, 1].Remove(this);
            }
            mPrevBucketX = mBucketX;
            mPrevBucketY = mBucketY;
            if (mGame != null)
            {
                mGame.GetLocalArea(ref mLocalArea, mBucketX, mBucketY);
            }
            if (mLocalArea[1, 1] != null)
            {
                mLocalArea[1, 1].Add(this);
            }
        }

        public virtual void Render(float scale)
        {
            OnScreen = true;
        }

        protected void GetSoundVolumes(ref int left, ref int right, ref int total, float maxvol)
        {
            float cameraScale = mGame.Camera.Scale;
            float zoomVolume = 1;
            // Sound fades in linearly with zoom between the two scales; with the defaults .1 and
            // .3, a camera scale of .2 gives 0.5.
            if (cameraScale < mMinSoundScale)
            {
                zoomVolume = 0;
            }
            else if (cameraScale < mMaxSoundScale)
            {
                float range = mMaxSoundScale - mMinSoundScale;
                zoomVolume = (cameraScale - mMinSoundScale) / range;
            }

            float width = Game.Instance.ScreenWidth;
            float invHalfWidth = 2 / width;
            float height = Game.Instance.ScreenHeight;
            float invHalfHeight = 2 / height;
            Vector2f screen = mGame.GetScreenCoords(Position);

            float distanceVolume = 1;
            // Each pixel off screen lowers the volume by 2/width or 2/height, so an entity half a
            // screen past an edge is silent; with width 800, x = -200 gives 0.5.
            if (screen.X < 0) { distanceVolume += screen.X * invHalfWidth; }
            if (screen.Y < 0) { distanceVolume += screen.Y * invHalfHeight; }
            if (screen.X > width) { distanceVolume += (width - screen.X) * invHalfWidth; }
            if (screen.Y > height) { distanceVolume += (height - screen.Y) * invHalfHeight; }
            if (distanceVolume < 0) { distanceVolume = 0; }

            // Pan follows horizontal screen position, clamped to 0..1. Left and right split maxvol
            // by pan, while only total carries the zoom and distance falloff.
            float pan = screen.X / width;
            if (pan < 0) { pan = 0; }
            if (pan > 1) { pan = 1; }
            float leftPan = 1 - pan;

            right = (int)(maxvol * pan);
            left = (int)(maxvol * leftPan);
            total = (int)(maxvol * zoomVolume * distanceVolume);
        }

        public virtual void DrawInfo(float alpha, float scale)
        {
        }

        public virtual bool TrySelect(Vector3f mousePositionWorld, ref float distance)
        {
            // The base version always accepts the entity and reports its straight-line distance
            // from the cursor.
            Vector3f diff = mousePositionWorld - Position;
            distance = diff.Length;
            return true;
        }

        public virtual void Select()
        {
        }

        public virtual void MenuMessage(int result)
        {
        }

        public float DistanceSquaredTo(GameEntity other)
        {
            // Squared distance avoids the square root where only a comparison is needed.
            return (Position - other.Position).LengthSquared;
        }
    }
}
