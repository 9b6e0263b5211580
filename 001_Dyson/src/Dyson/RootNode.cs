/*
 * Builds a root as a chain of nodes that grows from a surface point toward a destination. The
 * surface constructor picks a heading and random wobble rates and creates the first segment. Each
 * segment's Update lengthens it at a fixed speed and spawns the next segment once it reaches full
 * length, and a segment within catch distance of the destination becomes the end point. Render
 * walks the chain, collecting positions into a static array, and the tail draws them as one strip;
 * the surface node also times entry through TryEnter.
 */
using System;
using Tao.OpenGl;
using Jalromex.Maths;
using Jalromex.Core;

namespace Dyson
{
    class RootNode
    {
        /// <summary>
        /// Full segment length; at mGrowthSpeed of 20 units per second, a segment takes one second
        /// to finish.
        /// </summary>
        private static float mMaxLength = 20;

        private const float GateDuration = 2.0f;

        private RootNode mParent;
       
        private RootNode mChild;
        
        private State mState;

        private static float mDestinationCatchDistance = 50;
        public float Angle;
        private float mLength;
        private static float mGrowthSpeed = 20;
        public float SineCounter = 0;
        public float SineCounterSpeed = 0.2f;
        public float SineCounter2 = 0;
        public float SineCounterSpeed2 = 0.9f;
        public float Radius;
        private Vector3f mPosition;
        private int mOwner;

        private const int MaxRootLength = 128;

        /// <summary>
        /// Shared by every root, so one chain's Render must finish before another's starts; it
        /// holds at most 128 positions.
        /// </summary>
        private static Vector3f[] mDrawArray = new Vector3f[MaxRootLength];
        private static int mDrawIndex = 0;
        
        public bool IsSurfaceNode
        {
            get {return mParent == null;}
        }

        public bool IsEndPoint
        {
            get { return mState == State.EndPoint; }
        }

        public RootNode Child
        {
            get {return mChild;}
        }

        public int Owner
        {
            get { return mOwner; }
            set { mOwner = value; }
        }

        private enum State
        {
            Growing,
            Parent,
            EndPoint            
        }

        public RootNode(Vector3f position, Vector3f destination, int owner)
        {
            mPosition = position;
            mOwner = owner;
            Vector3f offset = destination - position;

            // Radius is the full distance from surface to destination; children copy it to measure
            // their progress.
            Radius = offset.Length;
            Angle = offset.Direction;

            SineCounterSpeed = 0.03f + (float)(Game.GameRandom.NextDouble() * 0.3f);
            SineCounterSpeed2 = 0.2f + (float)(Game.GameRandom.NextDouble() * 0.6f);

            // Random phases in [0, 2π), together with the random speeds, give each root its own
            // wobble pattern.
            SineCounter = (float)(Math.PI * 2 * Game.GameRandom.NextDouble());
            SineCounter2 = (float)(Math.PI * 2 * Game.GameRandom.NextDouble());

            Angle += (float)Math.Sin(SineCounter) * SineCounter2 * 0.1f;
            
            // The first segment is created at once, so a surface node always has a child.
            mChild = new RootNode(this, destination);            
        }

        public RootNode(RootNode parent, Vector3f destination)
        {
            mOwner = parent.Owner;
            mPosition = parent.Position;
            mParent = parent;
            Radius = parent.Radius;
            Vector3f difference = destination - parent.Position;
            float distance = difference.Length;
            // Within 50 units the segment becomes the end point and keeps its parent's heading, so
            // the chain ends there.
            if(distance < mDestinationCatchDistance)
            {
                mState = State.EndPoint;
                float endAngle = difference.Direction;
                Angle = parent.Angle;
                return;
            }

            float newAngle = difference.Direction;
            
            Angle = parent.Angle;

            SineCounterSpeed = parent.SineCounterSpeed;
            SineCounterSpeed2 = parent.SineCounterSpeed2;

            // The second counter advances at a steady rate and modulates how fast the first
            // advances, giving an irregular wobble.
            SineCounter2 = parent.SineCounter2 + parent.SineCounterSpeed2;
            if (SineCounter2 > MathConstants.TwoPI)
            {
                SineCounter2 -= MathConstants.TwoPI;
            }
            SineCounter = parent.SineCounter + parent.SineCounterSpeed + (float)Math.Sin(SineCounter2) * parent.SineCounterSpeed;
            if (SineCounter > MathConstants.TwoPI)
            {
                SineCounter -= MathConstants.TwoPI;
            }

            // Adds up to 0.4 radians of wobble before steering.
            Angle += (float)Math.Sin(SineCounter) * 0.4f;

            // Steering weight: 1 at the start and near the destination, falling to 0.2 halfway,
            // where distance/Radius is 0.5 and the sine is 1. The root therefore wanders most in
            // the middle and homes in at the end.
            float angleMod = 1 - (float)Math.Sin((1 - distance / Radius) * Math.PI) * 0.8f;

            Angle += Utils.AngularDifference(newAngle, Angle) * angleMod;
        }

        /// <summary>
        /// Recurses along the chain and returns true while this node or any later node is still in
        /// the Growing state. End points also lengthen to full size but count as done.
        /// </summary>
        public bool Update(float time, Vector3f destination)
        {
            if (mState != State.EndPoint)
            {
                mState = State.Parent;
                if (mParent != null)
                {
                    // Only the last segment grows. Its position is recomputed from the parent each
                    // update, so it follows when the parent moves.
                    if (mChild == null)
                    {
                        mState = State.Growing;

                        mLength += time * mGrowthSpeed;

                        mPosition = mParent.Position + new Vector3f(Angle) * mLength;
                        
                        if (mLength > mMaxLength)
                        {
                            mLength = mMaxLength;

                            mChild = new RootNode(this, destination);
                        }
                    }
                    else
                    {
                        mState = State.Parent;
                    }
                }
            }
            else if(mLength < mMaxLength)
            {
                mLength += time * mGrowthSpeed;

                mPosition = mParent.Position + new Vector3f(Angle) * mLength;                
            }

            bool done = mState != State.Growing;

            if (mChild != null)
            {
                // Ownership is pushed down each update, so a changed owner spreads through the
                // whole chain.
                mChild.Owner = mOwner;
                if(mChild.Update(time, destination))
                {
                    done = false;
                }
            }
            
            return !done;
        }

        /// <summary>
        /// Called on the surface node, which resets the shared index. Each node appends its
        /// position, and the tail draws the strip using its own length fraction as the growth
        /// value.
        /// </summary>
        public void Render(ColorF col)
        {
            if (mParent == null)
            {
                mDrawIndex = 0;
            }

            mDrawArray[mDrawIndex] = mPosition;
            mDrawIndex++;

            if (mChild != null)
            {                
                mChild.Render(col);
                return;
            }

            Game.DrawRoot(Game.TextureIndex.Point, mDrawArray, mDrawIndex - 1, col, mLength / mMaxLength, 15f);
        }

        public void Move(Vector3f offset)
        {
            mPosition += offset;
            if (mChild != null)
            {
                mChild.Move(offset);
            }
        }

        public Vector3f Position
        {
            get { return mPosition; }
            set { mPosition = value; }
        }

        /// <summary>
        /// Only the surface node can admit entry. SineCounter doubles as its timer, fed by
        /// SurfaceNodeUpdate, so a true result comes at most once per 2 time units and resets the
        /// counter. Its random starting phase can let the first call succeed early.
        /// </summary>
        public bool TryEnter()
        {
            if (mParent != null) { return false; }

            if (SineCounter > GateDuration)
            {
                SineCounter = 0;
                return true;
            }
            
            return false;
        }  

        public void SurfaceNodeUpdate(float time)
        {
            SineCounter += time;
        }
    }
}
