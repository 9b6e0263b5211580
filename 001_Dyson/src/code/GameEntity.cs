/*
 * Shared base for world objects. It holds energy that regenerates each Update, a per-faction
 * visibility bitmask, selection limits and membership in the game's spatial buckets. Update
 * recomputes the bucket from Position. Only when the bucket changes does it move the entity out of
 * its old centre list and into the new one, which the game supplies as a 3x3 neighbourhood. Render
 * sets OnScreen and the end of Update clears it, so OnScreen tells whether Render ran since the
 * previous Update. Activate sets attributes before Reset, because SetEnergy reads them.
 */
using System;
using System.Collections.Generic;
using Jalromex.Maths;
using Jalromex.Core;
using Jalromex.Audio;

namespace ProcGenGame
{
    class GameEntity : IGameEntity
    {
        public enum EntityType
        {
            Other,
            Asteroid,
            Structure,
            Agent,
            Missile,
        }

        /// <summary>
        /// Activate calls Set on this instance instead of assigning a new one, so the reference
        /// held here never changes.
        /// </summary>
        protected Attributes mAttributes = new Attributes(1, 1, 1);
        protected float mCurrentEnergy;
        protected float mMaxEnergy;
        protected GameEntity.EntityType mType;

        public float CurrentEnergy
        {
            get { return mCurrentEnergy; }
        }
        public float MaxEnergy
        {
            get { return mMaxEnergy; }
        }
        public Attributes Attribs
        {
            get { return mAttributes; }
        }

        public GameEntity.EntityType Type
        {
            get { return mType; }
        }


        protected ColonyGame mGame;
       
        /// <summary>
        /// Bucket indices start at 0, so the constructor's UpdateBuckets registers the entity
        /// around bucket (0,0) until the first Update places it by its real Position.
        /// </summary>
        private int mBucketX;
        private int mBucketY;
        private int mPrevBucketX = -1;
        private int mPrevBucketY = -1;
        /// <summary>
        /// Filled by ColonyGame.GetLocalArea. The centre cell [1,1] is the list this entity adds
        /// itself to, and it is the only cell read in this class.
        /// </summary>
        protected List<GameEntity>[,] mLocalArea = new List<GameEntity>[3, 3];
        public Vector3f Position;
        protected bool mSelectable = true;
        public bool Selectable
        {
            get { return mSelectable; }
        }
        protected float mMinSelectableZoom;
        public float MinZoomSelect
        {
            get { return mMinSelectableZoom; }
        }
        protected float mMaxSelectableZoom = 7;
        public float MaxZoomSelect
        {
            get { return mMaxSelectableZoom; }
        }
        protected float mRadius;
        public float Radius
        {
            get { return mRadius; }
        }

        private bool mActive = true;
        public bool OnScreen = false;
        

        protected float mMinSoundScale = 0.1f;
        protected float mMaxSoundScale = 0.3f;

        /// <summary>
        /// One bit per faction: bit n set means faction n sees the entity, so faction 3 uses 1
        /// &lt;&lt; 3 = 8.
        /// </summary>
        private int mVisibility = 0;
        public int VisibilityMask
        {
            get { return mVisibility; }
        }
        /// <summary>
        /// ORs bits in and never clears any, so visibility gathered this way only grows until
        /// ResetVisibility or Hide.
        /// </summary>
        public void AddVisibilityMask(int mask)
        {
            mVisibility |= mask;
        }
        public bool IsVisibleAny(int mask)
        {
            return (mVisibility & mask) == 0 ? false : true;
        }
        public bool IsVisible()
        {
            // True if any faction bit in the game's rendering mask is set.
            return IsVisibleAny(ColonyGame.RenderingMask);
        }
        public bool IsVisible(int faction)
        {
            return (mVisibility & (1 << faction)) == 0 ? false : true;
        }
        public void SetVisible(int faction, bool visible)
        {
            if (visible)
            {
                mVisibility |= (1 << faction);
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
            mVisibility |= (1 << faction);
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
                // Deactivating takes the entity out of its centre bucket list. Setting the
                // previous bucket to -1 makes the next Update see a change and add it back.
                // Reactivating alone does not re-add it.
                if (!value && mLocalArea[1,1] != null)
                {
                    mLocalArea[1, 1].Remove(this);
                    mPrevBucketX = -1;
                    mPrevBucketY = -1;
                }
                mActive = value;
            }
        }

	     public GameEntity()
        {
            // mGame must be set before UpdateBuckets, otherwise GetLocalArea is skipped and
            // mLocalArea stays empty.
            mGame = Game.Instance.ColonyGame;
            UpdateBuckets();
        }

	    public virtual void Activate(Attributes a)
        {
            mVisibility = 0;
            mAttributes.Set(a);
            Active = true;
	        Reset();
	    }

        protected virtual void Reset()
        {
            SetEnergy();
            ResetVisibility();
        }

        protected virtual void SetEnergy()
        {
            mMaxEnergy = mCurrentEnergy = mAttributes.Energy;
        }

        protected virtual void Regen(float time)
        {
            // Energy grows linearly with Speed: with time 1 and Speed 2 it gains 0.02, then is
            // capped at MaxEnergy.
            mCurrentEnergy += time * 0.01f * mAttributes.Speed;

            if (mCurrentEnergy > MaxEnergy)
                mCurrentEnergy = MaxEnergy;
        }

        public virtual void Update(float time)
        {
            Regen(time);

            mBucketX = mGame.GetBucket(Position.X);
            mBucketY = mGame.GetBucket(Position.Y);

            // Re-registering only on a change avoids removing and re-adding the entity in the
            // bucket lists every frame.
            if (mPrevBucketX != mBucketX || mPrevBucketY != mBucketY)
            {
                UpdateBuckets();
            }

            mPrevBucketX = mBucketX;
            mPrevBucketY = mBucketY;
            OnScreen = false;
        }

        private void UpdateBuckets()
        {
            // Removal must happen while mLocalArea still holds the old neighbourhood, before
            // GetLocalArea is called.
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
            float zoom = mGame.Camera.Scale;
            float zoomvol = 1;
            // Zoom below the minimum silences the sound. Between the minimum and maximum the
            // volume ramps linearly, so with the defaults 0.1 and 0.3 a zoom of 0.2 gives 0.5.
            // Above the maximum it stays 1.
            if (zoom < mMinSoundScale)
            {
                zoomvol = 0;
            }
            else if (zoom < mMaxSoundScale)
            {
                float dist = mMaxSoundScale - mMinSoundScale;
                zoomvol = (zoom - mMinSoundScale) / dist;
            }
            int width = Game.Instance.ScreenWidth;
            float widthmult = 2.0f / width;
            int height = Game.Instance.ScreenHeight;
            float heightmult = 2.0f / height;
            Vector2f screen = mGame.GetScreenCoords(Position);
            // bound drops by how far the entity lies off screen, in half-screen units: with width
            // 800 and screen.X at -200, widthmult is 0.0025 and bound becomes 0.5. It is clamped
            // at 0.
            float bound = 1;
            if (screen.X < 0)
            {
                bound += screen.X * widthmult;
            }
            if (screen.Y < 0)
            {
                bound += screen.Y * heightmult;
            }
            if (screen.X > width)
            {
                bound += (width - screen.X) * widthmult;
            }
            if (screen.Y > height)
            {
                bound += (height - screen.Y) * heightmult;
            }
            if (bound < 0)
            {
                bound = 0;
            }

            // Stereo pan comes only from the horizontal screen position, clamped to 0..1. Left and
            // right ignore zoom and distance, which scale only total. The int casts truncate.
            float rightness = screen.X / width;
            if (rightness < 0)
            {
                rightness = 0;
            }
            if (rightness > 1)
            {
                rightness = 1;
            }
            float leftness = 1 - rightness;
            right = (int)(maxvol * rightness);
            left = (int)(maxvol * leftness);
            total = (int)(maxvol * zoomvol * bound);
        }

        public virtual void DrawInfo(float alpha, float scale)
        {
        }

        public virtual bool TrySelect(Vector3f mousePositionWorld, ref float distance)
        {
            // The base accepts every pick and reports the straight-line distance. The method is
            // virtual, so derived types can reject a pick.
            Vector3f d = mousePositionWorld - Position;
            distance = d.Length;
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
            // The squared length skips the square root, which suits comparisons against squared
            // thresholds.
            return (Position - other.Position).LengthSquared;
        }
    }
}
