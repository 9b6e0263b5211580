/*
 * Runs a homing missile bound to one asteroid. Each Update picks an enemy agent on that asteroid
 * to chase, keeps the missile off the asteroid's surface and steers toward the target. The missile
 * detonates when it is close to its target, when enemies fall inside its blast radius after
 * launch, or after a second with nothing to chase. Detonation damages every enemy agent within the
 * blast radius and takes an Explosion from the game's pool for the visual. Activate derives damage
 * and speed and resets the timers, and ParentAsteroid must be set before Update.
 */
using System;
using System.Collections.Generic;

using Jalromex.Maths;
using Jalromex.Core;

namespace Dyson
{
    class Missile: GameEntity
    {
        #region Variables and properties

        Asteroid mParentAsteroid;

        /// <summary>
        /// The parent asteroid of the missile.
        /// </summary>
        public Asteroid ParentAsteroid
        {
            get { return mParentAsteroid; }
            set { mParentAsteroid = value; }
        }

        /// <summary>
        /// Damage per hit. Activate recomputes it from Strength, so the 1 here only holds before
        /// the first activation.
        /// </summary>
        private float mDamage = 1;
        public float Damage { get { return mDamage; } }

        int mOwner;

        /// <summary>
        /// The controlling player.
        /// </summary>
        public int Owner
        {
            get { return mOwner; }
            set { mOwner = value; }
        }

        Agent mCurrentTarget;
        /// <summary>
        /// Seconds left without a target before the missile detonates on its own; refilled to 1
        /// whenever it has a target.
        /// </summary>
        float mTimeout;

        /// <summary>
        /// Countdown between blast-radius scans for enemies, refilled from
        /// Globals.Missiles.CheckTimer after each scan.
        /// </summary>
        float mCheckTimer;
        /// <summary>
        /// Seconds since activation. Scans for nearby enemies only start once this passes
        /// LaunchDuration.
        /// </summary>
        float mLaunchTimer;

        public float FacingAngle
        {
            get { return mSteering.FacingAngle; }
            set { mSteering.FacingAngle = value; }
        }

        public Vector3f Target
        {
            get { return mSteering.Target; }
            set { mSteering.Target = value; }
        }

        protected Steering mSteering;

        int mLevel;
        #endregion

        #region Creation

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
            mTimeout = 1;

            base.Activate(a);

            // Interpolates between DamageMin and DamageMax using Strength raised to a power. With
            // Strength 0.5 and power 2 the weight is 0.25, so damage lies a quarter of the way
            // from min to max. Speed below uses the same shape.
            mDamage = Globals.Missiles.DamageMin + 
                (float)System.Math.Pow(mAttributes.Strength, Globals.Missiles.DamagePowerRule) * (Globals.Missiles.DamageMax - Globals.Missiles.DamageMin);
            mSteering.MaxSpeed = Globals.Missiles.SpeedMin +
                (float)System.Math.Pow(mAttributes.Speed, Globals.Missiles.SpeedPowerRule) * (Globals.Missiles.SpeedMax - Globals.Missiles.SpeedMin);

            mCheckTimer = Globals.Missiles.CheckTimer;
            mLaunchTimer = 0;
        }

        public void Set(int level)
        {
            mLevel = level;
        }

        #endregion

        #region Per-frame stuff

        public override void Update(float time)
        {
            if (!Active)
                return;

            mLaunchTimer += time;

            AddVisibilityMask(mParentAsteroid.VisibilityMask);

            // Retargets when there is no target, when the target is inactive or when it is on
            // another asteroid. FindTarget returns null when no enemy is on the asteroid.
            if (mCurrentTarget == null || !mCurrentTarget.Active || mCurrentTarget.CurrentAsteroid != mParentAsteroid)
            {
                bool search = true;

                if (null != mCurrentTarget && mCurrentTarget.Active && mCurrentTarget.CurrentAsteroid == mParentAsteroid)
                {
                    // If the current target is still near this asteroid, leave it targetted
                    Vector3f dist = mCurrentTarget.Position - mParentAsteroid.Position;
                    float targetsquar = dist.LengthSquared;

                    if (targetsquar < (mParentAsteroid.Radius + Globals.Agents.MaxAltitude) *
                        (mParentAsteroid.Radius + Globals.Agents.MaxAltitude))
                    {
                        search = false;
                    }
                }

                if (search)
                {
                    // Find a target
                    mCurrentTarget = FindTarget(Owner, ParentAsteroid);
                }
            }

            if (mCurrentTarget == null)
            {
                // Time without a target adds up across frames; having a target refills the budget
                // to one second.
                mTimeout -= time;

                if (mTimeout < 0)
                {
                    // Backup - if the missile has been without a target for a second just explode
                    Explode();
                }

            }
            else
            {
                // Steering chases the target's position as of this frame. With no target, Target
                // keeps its last value, and the trigger test below still measures against that
                // point.
                mSteering.Target = mCurrentTarget.Position;
                mTimeout = 1;
            }

            mCheckTimer -= time;

            // Scans start only after the launch period and then repeat each time CheckTimer runs
            // out.
            if (mLaunchTimer > Globals.Missiles.LaunchDuration &&
                mCheckTimer < 0)
            {
                mCheckTimer = Globals.Missiles.CheckTimer;
                if (FindNearbySeedlings() > 0)
                {
                    Explode();
                }
            }

            // Check for collision with asteroid
            CollideWith(mParentAsteroid.Position, mParentAsteroid.Radius);
            mSteering.NoticeCircle(mParentAsteroid.Position, mParentAsteroid.Radius, 10, 0.1f, false);

            // Squared distances are compared so no square root is needed.
            Vector3f diff = Target - Position;
            float diffsquar = diff.LengthSquared;
            float distsquar = Globals.Missiles.TriggerDistance * Globals.Missiles.TriggerDistance;
            if (diffsquar < distsquar)
            {
                // Boom
                Explode();
            }

            // Steering and the base update still run in the frame the missile explodes; only the
            // next Update returns early.
            mSteering.Update(time);

            base.Update(time);
        }

        private void Explode()
        {
            // Several paths in Update can call Explode in the same frame. This guard makes only
            // the first call deal damage and spawn an explosion.
            if (!Active)
                return;

            DamageSeedlings();

            // Damage is dealt before the pool is asked for an Explosion, so a null from the pool
            // still leaves the damage applied.
            Active = false;
            Explosion e = mGame.Explosions.Get(mAttributes);
            if (e != null)
            {
                e.Position = Position;
                // Uses the same Energy formula as the blast radius in FindNearbySeedlings and
                // DamageSeedlings, so the visual matches the area hit.
                float scale = Globals.Missiles.RadiusMin + 
                    (float)System.Math.Pow(mAttributes.Energy, Globals.Missiles.RadiusPowerRule) * (Globals.Missiles.RadiusMax - Globals.Missiles.RadiusMin);
                e.Set(mOwner, scale);
                e.AddVisibilityMask(mParentAsteroid.VisibilityMask);
            }
        }
        
        /// <summary>
        /// Returns the first listed agent of the lowest-numbered faction other than owner on the
        /// asteroid, not the nearest one. It returns null if no other faction has agents there.
        /// </summary>
        public static Agent FindTarget(int owner, Asteroid parent)
        {
            for (int oi = 0; oi < ColonyGame.NumFactions; oi++)
            {
                if (oi == owner)
                    continue;

                foreach (Agent oa in parent.Agents(oi))
                {
                    return oa;
                }
            }

            return null;
        }

        /// <summary>
        /// Counts agents of other factions whose centres lie within the blast radius of the
        /// missile's position. The radius is squared so it can be compared with squared lengths.
        /// </summary>
        private int FindNearbySeedlings()
        {
            float scale = Globals.Missiles.RadiusMin + 
                (float)System.Math.Pow(mAttributes.Energy, Globals.Missiles.RadiusPowerRule) * (Globals.Missiles.RadiusMax - Globals.Missiles.RadiusMin);
            scale *= scale;

            List<Agent> targets = new List<Agent>();

            for (int oi = 0; oi < ColonyGame.NumFactions; oi++)
            {
                if (oi == mOwner)
                    continue;

                foreach (Agent oa in mParentAsteroid.Agents(oi))
                {
                    Vector3f diff = oa.Position - Position;
                    if (diff.LengthSquared < scale)
                    {
                        targets.Add(oa);
                    }
                }
            }

            return targets.Count;
        }

        private void DamageSeedlings()
        {
            float scale = Globals.Missiles.RadiusMin +
                (float)System.Math.Pow(mAttributes.Energy, Globals.Missiles.RadiusPowerRule) * (Globals.Missiles.RadiusMax - Globals.Missiles.RadiusMin);
            scale *= scale;

            // Targets are collected first and attacked after both loops end, so no AttackedBy call
            // runs while an asteroid's agent list is being enumerated.
            List<Agent> targets = new List<Agent>();

            for (int oi = 0; oi < ColonyGame.NumFactions; oi++)
            {
                if (oi == mOwner)
                    continue;

                foreach (Agent oa in mParentAsteroid.Agents(oi))
                {
                    Vector3f diff = oa.Position - Position;               
                    if (diff.LengthSquared < scale)
                    {
                        targets.Add(oa);
                    }
                }
            }

            foreach (Agent at in targets)
            {
                at.AttackedBy(this);
            }
        }

        public override void Render(float scale)
        {
            if (!IsVisible())
                return;

            // Below 0.2 a faction-coloured point sprite is drawn. Between 0.17 and 0.2 both the
            // point and the full missile are drawn.
            if (scale < 0.2f)
            {
                // Far away: just a star
                ColorF c = ColonyGame.GetFactionColour(Owner, 0);

                Game.DrawSprite(Game.TextureIndex.Point, Position, Radius * 10, 1.0f / (scale * 10), c);
            }

            float zeroscale = 0.17f;

            if (scale < zeroscale)
                return;

            float fullscale = 0.25f;

            float alpha;

            if (scale < fullscale)
            {
                // Linear fade-in from 0.17 to 0.25: a scale of 0.21 gives (0.21 − 0.17) / 0.08 =
                // 0.5 alpha.
                alpha = (scale - zeroscale) / (fullscale - zeroscale);
            }
            else
                alpha = 1;

            DrawMissile(mAttributes, 1, Position, mOwner, 0, mSteering.CurrentSpeed, Globals.Missiles.SpeedMax, FacingAngle + 3.1415927f, alpha);
        }

        /// <summary>
        /// Draws the missile as four wing sprites crossing at position: one along facingangle, one
        /// across it and two at plus and minus 45 degrees. Energy enlarges the shape and Strength
        /// lengthens and narrows it. Speed shortens the forward reach, so Speed 1 gives spd_scale
        /// 0.6.
        /// </summary>
        public static void DrawMissile(Attributes attr, float scale, Vector3f position, int owner, float minspeed, float spd, float maxspeed, float facingangle, float alpha)
        {

            ColorF faction = ColonyGame.GetFactionColour(owner, 0);
            ColorF antifaction = ColonyGame.GetFactionColour(owner, 0);
            ColorF factionfore = ColonyGame.GetFactionColour(owner, 2);

            faction.A = antifaction.A = factionfore.A = alpha;

            // At scale 1, Energy 0 gives size 0.56 and Energy 1 gives 2.45; l then adds 2 per unit
            // of Strength.
            float size = (0.8f + attr.Energy * 2.7f) * 0.7f * scale;

            float l = size + attr.Strength * 2;

            float spd_scale = 1 - attr.Speed * 0.4f;
            float width = 0.1f + attr.Energy * 0.16f - attr.Strength * 0.1f;

            Vector3f offsetfront = new Vector3f(facingangle) * l;

            Game.DrawSprite(Game.TextureIndex.Wing, position - offsetfront * 6, position + offsetfront * 16 * spd_scale, faction, factionfore, width, width);

            offsetfront = new Vector3f(facingangle + (float)System.Math.PI / 2) * l;

            Game.DrawSprite(Game.TextureIndex.Wing, position - offsetfront * 7 * spd_scale, position + offsetfront * 7 * spd_scale, antifaction, antifaction, width, width);

            offsetfront = new Vector3f(facingangle + (float)System.Math.PI / 4) * l;

            Game.DrawSprite(Game.TextureIndex.Wing, position - offsetfront * 6, position + offsetfront * 8 * spd_scale, faction, factionfore, width, width);

            offsetfront = new Vector3f(facingangle - (float)System.Math.PI / 4) * l;

            Game.DrawSprite(Game.TextureIndex.Wing, position - offsetfront * 6, position + offsetfront * 8 * spd_scale, faction, factionfore, width, width);
        }

        /// <summary>
        /// Pushes the missile out of the circle and mirrors its heading off the surface. For
        /// example, an asteroid of radius 10 and a missile of radius 1 whose centre is 10.5 away
        /// give 0.5 − 1 = −0.5, so the missile moves 0.5 outward along the normal.
        /// </summary>
        private void CollideWith(Vector3f centre, float radius)
        {
            Vector3f v;
            var dist = 1.0f;
                dist = IsInside(centre, radius, out v) - mRadius;

            if (dist < 0)
            {
                Position -= v * dist;
                Vector3f velo = mSteering.Velocity;
                float dot = velo.DotProduct(v);
                // Reflects the velocity about the surface normal as v − 2(v·n)n. Only the facing
                // angle is set from the result.
                velo -= v * dot * 2;
                mSteering.FacingAngle = velo.Direction;
            }
        }

        /// <summary>
        /// Returns the signed distance from the circle's edge, positive outside, and passes out the
        /// unit vector pointing from the centre to the missile.
        /// </summary>
        public float IsInside(Vector3f centre, float radius, out Vector3f outwards)
        {
            Vector3f vector = Position - centre;
            float dist = vector.Length;

            outwards = vector / dist;

            return dist - radius;
        }

        #endregion 
    }
}
