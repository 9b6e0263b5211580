/*
 * A homing missile tied to one asteroid. Each Update it aims at an enemy agent on that asteroid,
 * bounces off the asteroid's surface and explodes when it reaches its target, after about a second
 * without a target, or when a scan every 1.5 seconds finds enemy agents inside its blast radius.
 * Damage, top speed and blast radius all come from Min + attribute^PowerRule * (Max - Min) over
 * the attributes it holds after Activate. Explode attacks every non-owner agent in range,
 * deactivates the missile and places a pooled explosion. DrawMissile is static and gets everything
 * it draws from its parameters.
 */
using System;
using System.Collections.Generic;
using Jalromex.Maths;
using Jalromex.Core;
using Jalromex.Interface;
using Jalromex.Core.Messages;
using Jalromex.Drawing;

namespace ProcGenGame
{
    class Missile : GameEntity
    {
        private Asteroid mParentAsteroid = null;
        public Asteroid ParentAsteroid { set { mParentAsteroid = value; } get { return mParentAsteroid; } }

        /// <summary>
        /// FindTarget and the blast scans skip only the faction equal to this value, so at -1 every
        /// faction counts as an enemy.
        /// </summary>
        private int mOwner = -1;
        public int Owner { set { mOwner = value; } get { return mOwner; } }
        
        private Agent mCurrentTarget = null;
        private float mTimeout = 0;         // Time left to get a target

        /// <summary>
        /// Starts at 0, so the first Update with a positive time step runs the nearby-agent scan at
        /// once.
        /// </summary>
        private float mCheckTimer = 0;

        private Steering mSteering;
        public float FacingAngle { get { return mSteering.FacingAngle; } set { mSteering.FacingAngle = value; } }
        public Vector3f Target { get { return mSteering.Target; } set { mSteering.Target = value; } }

        private int mLevel = 0;

        private float mDamage = 1.0f;
        public float Damage { get { return mDamage; } }

        public Missile()
        {
            mType = EntityType.Missile;
            mSteering = new Steering(this);
        }

        public override void Activate(Attributes a)
        {
            mSteering.Reset();
            mSteering.State = Steering.SteeringState.Target;

            mCurrentTarget = null;
            mTimeout = 1.0f;

            base.Activate(a);

            // Example: Strength 0.5 with a power rule of 2 gives 0.25, so damage sits a quarter of
            // the way from DamageMin to DamageMax.
            mDamage = Globals.Missiles.DamageMin +
                (float)Math.Pow(mAttributes.Strength, Globals.Missiles.DamagePowerRule) 
                * (Globals.Missiles.DamageMax - Globals.Missiles.DamageMin);

            mSteering.MaxSpeed = Globals.Missiles.SpeedMin +
                (float)Math.Pow(mAttributes.Speed, Globals.Missiles.SpeedPowerRule)
                * (Globals.Missiles.SpeedMax - Globals.Missiles.SpeedMin);
        }

        public void Set(int level)
        {
            mLevel = level;
        }

        public override void Update(float time)
        {
            if (!Active)
                return;

            // The missile takes on its asteroid's visibility every frame.
            AddVisibilityMask(mParentAsteroid.VisibilityMask);

            // If the current target is no longer valid, pick a new one
            if (mCurrentTarget == null || !(mCurrentTarget.Active) || (mCurrentTarget.CurrentAsteroid != mParentAsteroid))
            {
                bool checkDist = true;
                if (mCurrentTarget != null && mCurrentTarget.Active && mCurrentTarget.CurrentAsteroid == mParentAsteroid)
                {
                    Vector3f temp = mCurrentTarget.Position - mParentAsteroid.Position;
                    float dist = temp.LengthSquared;
                    if (dist < (mParentAsteroid.Radius + Globals.Agents.MaxAltitude) *
                        (mParentAsteroid.Radius + Globals.Agents.MaxAltitude) )
                        checkDist = false;
                }

                if (checkDist)
                {
                    // FindTarget gives the first agent of the lowest-numbered enemy faction on the
                    // asteroid, not the nearest one, or null if there are none.
                    mCurrentTarget = FindTarget(Owner, ParentAsteroid);
                }
            }

            // Go to current agent position
            if (mCurrentTarget != null)
            {
                // The target position is copied every frame so that steering follows a moving
                // agent, and the timeout is refilled while a target exists.
                mSteering.Target = mCurrentTarget.Position;
                mTimeout = 1.0f;
            }
            else
            {
                // With 0.016 s steps, about 63 target-less updates pass before the timeout goes
                // below zero.
                mTimeout -= time;
                if (mTimeout < 0)
                    Explode();
            }

            mCheckTimer -= time;
            if (mCheckTimer < 0)
            {
                mCheckTimer = 1.5f;
                // Any enemy agent inside the blast radius sets off the missile, even if it is not
                // the current target.
                if (FindNearbySeedlings() > 0)
                    Explode();
            }

            // Push-out and bounce run before mSteering.Update, so kinematics start from a position
            // outside the asteroid.
            CollideWith(mParentAsteroid.Position, mParentAsteroid.Radius);
            mSteering.NoticeCircle(mParentAsteroid.Position, mParentAsteroid.Radius, 10, 0.1f, false);

            // Trigger radius
            Vector3f delta = Target - Position;
            float distsq = delta.LengthSquared;
            // Comparing squared lengths avoids a square root.
            float triggersq = Globals.Missiles.TriggerDistance * Globals.Missiles.TriggerDistance;
            if (distsq < triggersq)
                Explode();

            // Update kinematics
            mSteering.Update(time);

            base.Update(time);
        }

        private void Explode()
        {
            // Update can call Explode up to three times in one frame; this guard lets only the
            // first one act.
            if (!Active)
                return;
            DamageSeedlings();
            Active = false;
            Explosion e = mGame.Explosions.Get(mAttributes);

            // When no explosion is returned, damage and deactivation have already happened and
            // only the visual effect is skipped.
            if (e != null)
            {
                e.Position = Position;
                float radius = Globals.Missiles.RadiusMin + (float)Math.Pow(mAttributes.Energy, Globals.Missiles.RadiusPowerRule)
                        * (Globals.Missiles.RadiusMax-Globals.Missiles.RadiusMin);
                e.Set(mOwner, radius);
                e.AddVisibilityMask(mParentAsteroid.VisibilityMask);
            }
        }

        /// <summary>
        /// Returns the first agent met, searching factions in index order and skipping the owner.
        /// </summary>
        public static Agent FindTarget(int owner, Asteroid parent)
        {
            for (int i = 0; i < ColonyGame.NumFactions; i++)
            {
                if (i == owner)
                    continue;

                foreach (Agent a in parent.Agents(i))
                {
                    return a;
                }
            }
            return null;
        }
        
        private int FindNearbySeedlings()
        {
            float explodeRange = Globals.Missiles.RadiusMin + (float)Math.Pow(mAttributes.Energy, Globals.Missiles.RadiusPowerRule)
                        * (Globals.Missiles.RadiusMax - Globals.Missiles.RadiusMin);
            // Squared so that it can be compared against squared distances.
            explodeRange *= explodeRange;

            List<Agent> all = new List<Agent>();

            for (int i = 0; i < ColonyGame.NumFactions; i++)
            {
                if (i == mOwner)
                    continue; // can't seed by own faction, as a missile (and a large crash into them will do)

                // Find all agents that are nearby
                foreach (Agent a in mParentAsteroid.Agents(i))
                {
                    Vector3f delta = a.Position - Position;
                    if (delta.LengthSquared < explodeRange)
                        all.Add(a);
                }
            }
            // Only the count is used; the caller explodes on any non-zero result.
            return all.Count;
        }

        private void DamageSeedlings()
        {
            float explodeRange = Globals.Missiles.RadiusMin + (float)Math.Pow(mAttributes.Energy, Globals.Missiles.RadiusPowerRule)
                        * (Globals.Missiles.RadiusMax - Globals.Missiles.RadiusMin);
            
            explodeRange *= explodeRange;

            // Agents are gathered first, so no asteroid agent sequence is being enumerated while
            // AttackedBy runs.
            List<Agent> all = new List<Agent>();

            for (int i = 0; i < ColonyGame.NumFactions; i++)
            {
                if (i == mOwner)
                    continue; // can't seed by own faction, as a missile (and a large crash into them will do)

                // Find all agents that are nearby
                foreach (Agent a in mParentAsteroid.Agents(i))
                {
                    Vector3f delta = a.Position - Position;
                    if (delta.LengthSquared < explodeRange)
                        all.Add(a);
                }
            }

            // Damage the agents
            foreach (Agent a in all)
            {
                a.AttackedBy(this);
            }
        }

        public override void Render(float scale)
        {
            if (!IsVisible())
                return;

            // Much simpler model for rendering

            DrawMissile(mAttributes, 1.0f, Position, mOwner, 
                0.0f, mSteering.CurrentSpeed, Globals.Missiles.SpeedMax,
                FacingAngle + Globals.FloatPi);
        }

        public static void DrawMissile(Attributes attr, float scale, Vector3f position, int owner, 
            float minspeed, float spd, float maxspeed,
            float facingangle)
        {
            // model has shaded dark and light sides
            ColorF colorDark = ColonyGame.GetFactionColour(owner, 0);
            ColorF colorLight = ColonyGame.GetFactionColour(owner, 0);
            ColorF colorBody = ColonyGame.GetFactionColour(owner, 2);

            // Example with Energy 0.5, Strength 0.5, Speed 0.5 and scale 1: a = 2.15 * 0.7 =
            // 1.505, b = 2.505, c = 0.8 (faster gives shorter forward spans), d = 0.1 + 0.08 -
            // 0.05 = 0.13.
            float a = (0.8f + attr.Energy * 2.7f) * 0.7f * scale;
            float b = a + attr.Strength * 2;
            float c = 1.0f - attr.Speed * 0.4f;
            float d = 0.1f + attr.Energy * 0.16f - attr.Strength * 0.1f;

            // Four wing sprites: a body along the angle, a crossbar at 90 degrees and two fins at
            // plus and minus 45 degrees, each scaled by b.
            Vector3f direction = new Vector3f(facingangle);
            direction *= b;

            Game.DrawSprite(Game.TextureIndex.Wing, position - direction * 6.0f, position + direction * 16.0f * c, colorDark, colorBody, d, d);

            direction = new Vector3f(facingangle + Globals.FloatPiHalf);
            direction *= b;

            Game.DrawSprite(Game.TextureIndex.Wing, position - direction * 7.0f * c, position + direction * 7.0f * c, colorLight, colorLight, d, d);
            
            direction = new Vector3f(facingangle + Globals.FloatPiQuarter);
            direction *= b;

            Game.DrawSprite(Game.TextureIndex.Wing, position - direction * 6.0f, position + direction * 8.0f * c, colorDark, colorBody, d, d);

            direction = new Vector3f(facingangle - Globals.FloatPiQuarter);
            direction *= b;

            Game.DrawSprite(Game.TextureIndex.Wing, position - direction * 6.0f, position + direction * 8.0f * c, colorDark, colorBody, d, d);
        }

        private void CollideWith(Vector3f centre, float radius)
        {
            Vector3f outwards = new Vector3f(0,0,0);
            float dist = 1.0f;
            // Cross section between missile (radius) and asteroid (shell centre,radius).
            // If cross section is smaller along normal, then collide.
            dist = IsInside(centre, radius, out outwards) - mRadius;
            if (dist < 0)
            {
                // We have collided with the asteroid, push out proportionally
                // to cross section and outwards normal
                Position -= outwards * dist;

                // Make missile bounce off the surface of the asteroid
                Vector3f velocity = mSteering.Velocity;
                float abc = velocity.DotProduct(outwards);
                // Reflects the velocity about the surface normal, v - 2(v·n)n; the reflected
                // direction becomes the new facing angle.
                velocity -= outwards * abc * 2;

                mSteering.FacingAngle = velocity.Direction;
            }
        }

        /// <summary>
        /// Signed distance from the asteroid surface, negative inside, with outwards set to the
        /// unit vector from the centre toward the missile.
        /// </summary>
        public float IsInside(Vector3f centre, float radius, out Vector3f outwards)
        {
            Vector3f toagent = Position - centre;
            float distance = toagent.Length;

            outwards = toagent / distance;

            return distance - radius;
        }
    }
}
