/*
 * Grows one root through a RootNetwork in fixed-length steps. It starts at a node and steers
 * toward Destination, and once within one step of it switches Destination to the central node and
 * heads back. Each step either joins an existing nearby node or adds a new one, linking it from
 * the previous node. Update calls Extend once per tick of elapsed time, and Render draws the tip
 * partway along the coming step.
 */
using System;
using Jalromex.Maths;
using Jalromex.Core;

namespace ProcGenGame
{
    /// <summary>
    /// Used to dig roots into the soil
    /// </summary>
    class RootDigger
    {
        RootNetwork mNetwork;
        /// <summary>
        /// The tip of the root. Every step links from this node and then moves it to the new node.
        /// </summary>
        public RootNode mCurrentNode;

        /// <summary>
        /// The heading in radians from the +X axis. Distance is the length of one step.
        /// </summary>
        public float Angle;
        public float Distance;
        public bool Done;
        public Vector3f Destination;


        float mTimer;
        int mTries;
        /// <summary>
        /// Seconds between steps. mTimer counts up to it, and Render uses the ratio to animate the
        /// tip.
        /// </summary>
        float mTickTime = 1.0f;

        public RootDigger(Vector3f destination, RootNode startNode, float anglestart, float sectionLength, RootNetwork network)
        {
            mNetwork = network;
            Destination = destination;
            Angle = anglestart;
            mCurrentNode = startNode;
            Distance = sectionLength;

        }

        /// <summary>
        /// Updates the root
        /// </summary>
        /// <param name="time"></param>
        /// <returns></returns>
        public bool Update(float time)
        {
            if (Done)
            {
                return true;
            }

            mTimer += time;

            if (mTimer > mTickTime)
            {
                mTimer = 0f;
                Extend();

                mTries++;
                // After 97 steps without finishing, Update returns true on that tick even though
                // Done stays false. Between ticks it returns Done.
                if (mTries > 96)
                {
                    return true;
                }
            }

            return Done;
        }

        public bool Extend()
        {
            RootNode nextNode = null;

            Vector3f nextPos = mCurrentNode.Position;
            nextPos.X += (float)(Math.Cos(Angle) * Distance);
            nextPos.Y += (float)(Math.Sin(Angle) * Distance);

            //Overshot!
            Vector3f off = nextPos - mNetwork.CentralNode.Position;
            // A step that would leave the network's radius is reflected: moving back twice the
            // length puts it one step the other way, and Angle turns by pi. For example, from
            // (95,0) with radius 100, step 10 and angle 0, (105,0) is outside, so the root goes to
            // (85,0) facing pi.
            if (off.Length > mNetwork.Radius)
            {
                nextPos.X -= (float)(Math.Cos(Angle) * Distance * 2.0);
                nextPos.Y -= (float)(Math.Sin(Angle) * Distance * 2.0);
                Angle += (float)Math.PI;
            }

            // An existing node found for this spot, with 0.9 times Distance passed as the search
            // size, is joined instead of adding a new one. Reaching the central node ends the dig.
            nextNode = mNetwork.GetNode(nextPos, Distance * 0.9f, true);
            if (nextNode != null)
            {
                mCurrentNode.LinkTo(nextNode);
                mCurrentNode = nextNode;
                if(mCurrentNode == mNetwork.CentralNode)
                {
                    Done = true;
                }
            }
            else
            {                
                //Extend the node
                nextNode = mNetwork.AddNode(nextPos, false, false);
                mCurrentNode.LinkTo(nextNode);
                mCurrentNode = nextNode;   
            }

            if(!Done)
            {            
                off = Destination - mCurrentNode.Position;
                float targetDist = off.Length;



                // Within one step of the target, the root turns its Destination back to the
                // central node.
                if (targetDist < Distance)
                {
                    //So close. Just head home.
                    Destination = mNetwork.CentralNode.Position;
                }
                else
                {
                    float targetAngle = (float)Math.Atan2(off.Y, off.X);
                    float deltaAngle = Utils.AngularDifference(targetAngle, Angle);
                    float deltaScale = 0.3f;

                    // Far from the target, the root turns 30% of the angle gap per step; within
                    // three steps, it turns the whole gap. For example, with step 10, target 50
                    // away and a gap of 1 rad, Angle grows by 0.3.
                    if (targetDist < 3.0f * Distance)
                    {
                        deltaScale = 1.0f;
                    }

                    Angle += deltaAngle * deltaScale;

                    //See if we can go home now...
                    nextPos = mCurrentNode.Position;
                    nextPos.X += (float)(Math.Cos(Angle) * Distance);
                    nextPos.Y += (float)(Math.Sin(Angle) * Distance);

                    RootNode attempt = mNetwork.GetNode(nextPos, Distance * 0.9f, true);
                    // If the next step would land on an existing node, the root aims straight at
                    // it so the following Extend joins it.
                    if (attempt != null)
                    {
                        //Turn towards it!
                        off = attempt.Position - mCurrentNode.Position;
                        Angle = (float)Math.Atan2(off.Y, off.X);
                    }
                }
                
            }

            return Done;
        }

        public void Render(ColorF col)
        {
            Vector3f pos = mCurrentNode.Position;
            // The tip is drawn mTimer/mTickTime of the way along the next step, so 0.5 seconds in
            // gives half a step.
            float dist = Distance * (mTimer / mTickTime);

            pos.X += (float)(Math.Cos(Angle) * dist);
            pos.Y += (float)(Math.Sin(Angle) * dist);

            //Draw partial root track
            if (dist > 0.001f)
            {
                Game.DrawTexturedLine2(
                    Game.TextureIndex.Spot,
                    mCurrentNode.Position,
                    pos,
                    0.1f,
                    col);
            }
            
            //Draw a white spot at its current position
            Game.DrawSprite(
                Game.TextureIndex.Spot,
                pos,
                20.0f,
                1.0f,
                new ColorF(1f, 1f, 1f, 0.4f));
        }
    }
}
