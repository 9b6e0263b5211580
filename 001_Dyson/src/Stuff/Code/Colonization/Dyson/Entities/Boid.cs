/*
 * Implements the game's seedling agent, a GameEntity that moves through a Steering object and
 * picks its behaviour through a finite state machine holding eight AgentState objects. Activate
 * places the agent on an asteroid, either the nearest one or a given one. It then passes that
 * asteroid's attributes to the base Activate and restarts the machine in "wander". Reset derives
 * speed, damage and energy from the attributes. Each Update rebuilds visibility, steers, runs the
 * state machine and grows the draw scale. Combat arrives through AttackedBy, which may switch to
 * "kill" or call Die, which moves to "dead". Static DrawSeedling helpers build the sprite from
 * wings, body and nose sized by the Speed, Energy and Strength attributes.
 */
using System;
using System.Collections.Generic;
using Jalromex;
using Jalromex.Core;
using Jalromex.Maths;

namespace Dyson
{
    internal class Agent : GameEntity
    {
        /// <summary>
        /// Holds velocity, facing angle, target point and speed cap; Velocity, FacingAngle,
        /// SetSpeed and UpdateDestination all forward to it.
        /// </summary>
        private Steering mSteering;
        /// <summary>
        /// Holds the states registered in the constructor; Reset, Transition and GetCurrentState
        /// pick states by their name strings, such as "wander", "kill", "dead" and "plant".
        /// </summary>
        private Jalromex.AI.FiniteStateMachine mStateMachine = new Jalromex.AI.FiniteStateMachine();

        // navigation
        private Dyson.Asteroid mCurrentAsteroid;
        /// <summary>
        /// Top engine speed, recomputed by Reset from the Speed attribute; mMidSpeed is halfway
        /// between it and Globals.Agents.MinSpeed.
        /// </summary>
        private float mMaxSpeed;
        private float mMidSpeed;
        /// <summary>
        /// Angle the sprite is drawn at; Update moves it a tenth of the way toward the steering
        /// facing angle each frame, so the sprite turns gradually.
        /// </summary>
        private float mDrawAngle;
        /// <summary>
        /// Reset sets the route back to null at the start of each life.
        /// </summary>
        private List<Asteroid> mRoute;
        /// <summary>
        /// Rebuilt by FindNearbyAsteroids with every asteroid in the 3x3 local area; 4 is only the
        /// starting capacity.
        /// </summary>
        private List<Asteroid> mNearbyAsteroids = new List<Asteroid>(4);
        private Asteroid mTargetAsteroid;
        private RootNode mCurrentTargetNode;
        /// <summary>
        /// Update sets this back to null as soon as the structure is no longer Active.
        /// </summary>
        private Structure mCurrentTargetStructure;
        private Agent mCurrentTargetAgent;
        /// <summary>
        /// Request that lasts one frame: Render draws a red line to this entity and then clears it.
        /// </summary>
        private GameEntity mAttackedAgentDrawing;
        /// <summary>
        /// Faction index; it chooses colours, visibility, the empire counted in Update and the
        /// ownership checks in TryTravel and TryAttackAsteroid.
        /// </summary>
        public int Owner;
        public bool RequestingPath;

        // starts appearing as self grows
        private float mStartScale = 0.2f;

        /// <summary>
        /// Damage this agent deals when passed to another agent's AttackedBy; Reset derives it from
        /// Strength.
        /// </summary>
        private float mDamage;
        /// <summary>
        /// Reset seeds this with a random value in [0, 1).
        /// </summary>
        private float mFlockTimer;

        private Structure mHomeStructure;


        private bool mIsMissile;
        public bool IsMissile
        {
            get { return mIsMissile; }
            set { mIsMissile = value; }
        }

        /// <summary>
        /// Set the home structure
        /// </summary>
        public Structure HomeStructure
        {
            set { mHomeStructure = value; }
        }

        public Vector3f Velocity
        {
            get
            {
                return mSteering.Velocity;
            }
        }

        /// <summary>
        /// Update raises the scale by 0.3 per second up to 1, so from 0.2 it reaches full size
        /// after about 2.7 seconds; Activate sets it to 1, so only a smaller value set after
        /// activation shows this growth.
        /// </summary>
        public float StartScale
        {
            set { mStartScale = value; }
        }

        public float Damage
        {
            get { return this.mDamage; }
        }

        public Asteroid CurrentAsteroid
        {
            get { return mCurrentAsteroid; }
            set { mCurrentAsteroid = value; }
        }

        public float FacingAngle
        {
            get { return mSteering.FacingAngle; }
            set { mSteering.FacingAngle = value; }
        }

        public List<Asteroid> Route
        {
            get { return mRoute; }
            set { mRoute = value; }
        }

        public Asteroid TargetAsteroid
        {
            get { return mTargetAsteroid; }
            set { mTargetAsteroid = value; }
        }

        public RootNode CurrentTargetNode
        {
            get { return mCurrentTargetNode; }
            set { mCurrentTargetNode = value; }
        }

        public Structure CurrentTargetStructure
        {
            get { return mCurrentTargetStructure; }
            set { mCurrentTargetStructure = value; }
        }

        public Agent TargetAgent
        {
            get { return mCurrentTargetAgent; }
            set { mCurrentTargetAgent = value; }
        }

        /// <summary>
        /// Draw an attack line to the given entity on the next render
        /// </summary>
        /// <param name="a"></param>
        public void DrawAttackLineTo(GameEntity a)
        {
            mAttackedAgentDrawing = a;
        }

        /// <summary>
        /// SetSpeed maps Min to Globals.Agents.MinSpeed, Mid to mMidSpeed and Max to mMaxSpeed.
        /// </summary>
        public enum Speed
        {
            Min,
            Mid,
            Max
        }

        /// <summary>
        /// mRadius of 7 is the size used by collision, through IsInside minus mRadius, and by the
        /// zoomed-out point sprite; the agent stays inactive until Activate succeeds.
        /// </summary>
        public Agent()
            : base()
        {
            mType = GameEntity.EntityType.Agent;
            mRadius = 7;

            // start off hidden away from camera
            Active = false;

            // create states

            mStateMachine.AddState(new AgentStateWander(this));
            mStateMachine.AddState(new AgentStateTravel(this));
            mStateMachine.AddState(new AgentStateKill(this));
            mStateMachine.AddState(new AgentStateDead(this));
            mStateMachine.AddState(new AgentStateAttackSurface(this));
            mStateMachine.AddState(new AgentStateAttackCore(this));
            mStateMachine.AddState(new AgentStateIdle(this));
            mStateMachine.AddState(new AgentStatePlant(this));

            // The steering object is created here, so Velocity, FacingAngle and SetSpeed can be
            // used from the moment construction ends.
            mSteering = new Steering(this);
        }

        /// <summary>
        /// Resets the target pointers so they
        /// will not gum up the pool
        /// </summary>
        public void ResetTargets()
        {
            // Unlike Reset, this leaves the route, the target asteroid and the steering untouched.
            mCurrentTargetAgent = null;
            mCurrentTargetNode = null;
            mCurrentTargetStructure = null;
        }

        /// <summary>
        /// Returns false when no nearest asteroid is found or the asteroid refuses the agent;
        /// Owner, Position and mCurrentAsteroid have already changed by then, but the state machine
        /// is not restarted.
        /// </summary>
        public bool Activate(Vector3f position, int owner)
        {
            mStartScale = 1;
            Owner = owner;

            // set position to given pos
            Position = position;

            // determin the nearest asteroid
            mCurrentAsteroid = mGame.GetNearestAsteroid(this.Position);
            mSteering.Reset();
            if (mCurrentAsteroid != null)
            {
                // The agent takes attributes and starts behaving only after the asteroid has
                // accepted it.
                if (mCurrentAsteroid.Add(this))
                {
                    // The agent inherits its attributes from the asteroid it starts on.
                    Activate(mCurrentAsteroid.Attribs);
                    // Every activation starts in "wander", whatever state the agent was in before.
                    mStateMachine.Reset("wander");

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Works the same as the position overload, but uses the asteroid it is given and leaves
        /// Position unchanged; a null asteroid returns false.
        /// </summary>
        public bool Activate(Asteroid ast, int owner)
        {
            mStartScale = 1;
            Owner = owner;

            mCurrentAsteroid = ast;
            mSteering.Reset();
            if (mCurrentAsteroid != null)
            {
                if (mCurrentAsteroid.Add(this))
                {
                    Activate(mCurrentAsteroid.Attribs);
                    mStateMachine.Reset("wander");

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Clears per-life targets, route and steering, then derives stats from mAttributes, which
        /// must already hold this life's values.
        /// </summary>
        protected override void Reset()
        {
            base.Reset();

            // Makes the agent visible to its own faction straight away.
            Reveal(Owner);

            // A random starting value gives each agent its own timer.
            mFlockTimer = (float)Game.GameRandom.NextDouble();

            mTargetAsteroid = null;
            mSteering.Reset();

            mRoute = null;
            mNearbyAsteroids.Clear();

            mCurrentTargetNode = null;
            mCurrentTargetStructure = null;
            mCurrentTargetAgent = null;

            // determine speeds from attribs
            this.mMaxSpeed = Globals.Agents.MinSpeed +
                (float)System.Math.Pow(mAttributes.Speed, Globals.Agents.SpeedPower) *
                (Globals.Agents.MaxSpeed - Globals.Agents.MinSpeed);
            // Speed follows a power curve between the global limits: with MinSpeed 10, MaxSpeed
            // 50, SpeedPower 2 and Speed 0.5, max = 10 + 0.25 × 40 = 20 and mid = 10 + 10 / 2 =
            // 15.
            this.mMidSpeed = Globals.Agents.MinSpeed + (this.mMaxSpeed - Globals.Agents.MinSpeed) / 2.0f;

            // Damage uses the same curve on Strength, so Strength 0 gives MinDamage and Strength 1
            // gives MaxDamage.
            this.mDamage = Globals.Agents.MinDamage + (float)System.Math.Pow(mAttributes.Strength, Globals.Agents.DamagePower) *
                (Globals.Agents.MaxDamage - Globals.Agents.MinDamage);

        }

        /// <summary>
        /// Set the travel target asteroid,
        /// bearing in mind that the asteroid
        /// must be available
        /// 
        /// The Target asteroid must be owned by
        /// the planet AI or myself
        /// </summary>
        /// <param name="asteroid"></param>
        public bool TryTravel(Asteroid asteroid)
        {
            // Refuses only when neither the target asteroid nor the current one belongs to this
            // owner. From its own asteroid the agent may head anywhere; from a foreign asteroid it
            // may head only to one of its own.
            if (asteroid.Owner != Owner &&
                mCurrentAsteroid.Owner != Owner)
            {
                return false;
            }

            // Only records the target; nothing here starts any movement.
            mTargetAsteroid = asteroid;
            return true;
        }

        /// <summary>
        /// Find out if the agent is
        /// locked into a critial section of gameplay
        /// e.g. it is cocooned as a missile!
        /// </summary>
        /// <returns></returns>
        public bool Locked()
        {
            // Asks the current state whether it is locked; a locked state stops AttackedBy(Agent)
            // from switching to "kill".
            Jalromex.AI.FiniteState f = this.mStateMachine.GetCurrentState();
            AgentState a = (AgentState)f;

            return a.Locked;
        }

        /// <summary>
        /// Change the agents' engine speed
        /// </summary>
        /// <param name="speed"></param>
        public void SetSpeed(Speed speed)
        {
            // Sets only the steering's speed cap, leaving the actual speed to steering; any value
            // not listed falls through to Min.
            switch (speed)
            {
                case Speed.Min:
                default:
                    mSteering.MaxSpeed = Globals.Agents.MinSpeed;
                    break;
                case Speed.Mid:
                    mSteering.MaxSpeed = this.mMidSpeed;
                    break;
                case Speed.Max:
                    mSteering.MaxSpeed = this.mMaxSpeed;
                    break;
            }
        }

        /// <summary>
        /// Update the steering destination
        /// </summary>
        /// <param name="target"></param>
        public void UpdateDestination(Vector3f target)
        {
            // Random walk would ignore the target, so it is switched to target mode; any other
            // mode keeps its mode and just gets the new point.
            mSteering.Target = target;

            if (mSteering.State == Steering.SteeringState.RandomWalk)
            {
                mSteering.State = Steering.SteeringState.Target;
            }
        }

        /// <summary>
        /// Pushes the agent out of a circle it overlaps and turns its heading to the reflected
        /// direction.
        /// </summary>
        private void CollideWith(Vector3f centre, float radius)
        {
            // Check for intersection
            Vector3f outPos = new Vector3f(0.0f, 0.0f, 0.0f);
            float Distance = 1.0f;
            // IsInside gives the distance from the circle's edge, and taking away mRadius gives
            // the gap between the two edges. For example, a centre 105 units out from a circle of
            // radius 100, with agent radius 7, gives 5 − 7 = −2, an overlap.
            Distance = IsInside(centre, radius, out outPos) - mRadius;

            // Move agent outside its Asteroid
            // and set a new target position
            if (Distance < 0)
            {
                // Move outside
                this.Position -= outPos * Distance;

                // Alter the agent's direction
                Vector3f dVel = this.mSteering.Velocity;

                // Reflection formula: r = d - 2(d.n)n
                float fDot = dVel.DotProduct(outPos);
                // Mirrors velocity across the outward normal: velocity (−1, 0) toward a normal of
                // (1, 0) has dot −1 and becomes (1, 0).
                dVel -= outPos * fDot * 2.0f;

                // The reflection reaches steering only through the facing angle.
                this.mSteering.FacingAngle = dVel.Direction;
            }

        }

        /// <summary>
        /// Visibility and target cleanup run before steering and the state machine, so states act
        /// on current data; growth and the base update come last.
        /// </summary>
        public override void Update(float time)
        {
            // turn slowly
            mDrawAngle += Utils.AngularDifference(this.mSteering.FacingAngle, this.mDrawAngle) * 0.1f;


            // increment owner's seedling count
            if (Game.Instance.ColonyGame != null)
            {
                // Adds one to the owner empire's NumSeedlings on every update of this agent.
                Empire emp = Game.Instance.ColonyGame.GetEmpire(Owner);
                if (emp != null)
                {
                    emp.NumSeedlings = emp.NumSeedlings + 1;
                }
            }

            // the missile has hit a target and must delete itself
            if (mCurrentTargetStructure != null &&
                !mCurrentTargetStructure.Active)
            {
                // A structure that has gone inactive is dropped so it stops being a target.
                mCurrentTargetStructure = null;
            }

            // always update visibility
            if (this.mCurrentAsteroid != null)
            {
                // Visibility is rebuilt from the current asteroid's mask and then the owner is
                // revealed again; an agent with no current asteroid keeps its old visibility.
                ResetVisibility();
                AddVisibilityMask(this.mCurrentAsteroid.VisibilityMask);
                Reveal(Owner);
            }

            // Steering moves the agent first, so the states then see this frame's position and
            // velocity.
            mSteering.Update(time);
            mStateMachine.Update(time);

            // Growth is 0.3 per second of elapsed time, capped at full size below.
            this.mStartScale += time * 0.3f;
            if (mStartScale > 1.0f)
            {
                mStartScale = 1.0f;
            }

            // update base class
            base.Update(time);
        }

        /// <summary>
        /// Kill the agent and update the game
        /// object
        /// </summary>
        public void Die()
        {
            // Moves to the dead state first, then plays the death sound and sheds 15 feathers.
            mStateMachine.Transition("dead");

            // play sound
            if (IsVisible() && OnScreen)
            {
                // The death sound plays only when the agent is visible and also on screen.
                PlayDeathSound();
            }

            // throw off a thousand wings
            for (int i = 0; i < 15; i++)
            {
                // With force 80, each feather gets a random push of up to ±40 on X and on Y.
                this.ShedFeather(80.0f);
            }
        }

        private void PlayDeathSound()
        {
            // These scales set the distance range that GetSoundVolumes works over; a volume of
            // zero plays nothing.
            this.mMinSoundScale = 0.1f;
            this.mMaxSoundScale = 3.0f;
            int leftPan = 0, rightPan = 0, volume = 0;
            this.GetSoundVolumes(ref leftPan, ref rightPan, ref volume, Globals.Agents.BomVolume);

            if (volume > 0)
            {
                Game.Instance.FightSounds.PlaySound("death", volume, leftPan, rightPan);
            }
        }

        /// <summary>
        /// Attack a surface node or structure on a different
        /// asteroid which is occupied by the enemy
        /// </summary>
        /// <returns></returns>
        public bool TryAttackAsteroid()
        {
            // Prefers a free surface node. Failing that, it picks one structure at random and
            // succeeds only if that structure is enemy-owned and has a surface node, so picking an
            // own structure fails even when enemy structures exist.
            mCurrentTargetStructure = null;
            mCurrentTargetNode = null;

            // Attack a surface node?
            RootNode n = mCurrentAsteroid.GetFreeSurfaceNode();
            if (n != null)
            {
                mCurrentTargetNode = n;
                return true;
            }
            else
            {
                // no free nodes, so attack something else

                if (mCurrentAsteroid.Structures.Count > 0)
                {
                    int num = mCurrentAsteroid.Structures.Count;
                    // Next(num) returns 0 to num − 1, always a valid index.
                    int pot = Game.GameRandom.Next(num);

                    Structure s = mCurrentAsteroid.Structures[pot];
                    if (s.Owner != this.Owner)
                    {
                        RootNode surfnode = s.SurfaceNode;

                        if (surfnode != null)
                        {
                            mCurrentTargetStructure = s;
                            mCurrentTargetNode = surfnode;
                            return true;
                        }
                    }
                }
            }

            // On failure both targets stay null, because they were cleared at the start.
            return false;
        }

        /// <summary>
        /// Same node search as the first branch of TryAttackAsteroid, but leaves both targets as
        /// they were when no free node exists.
        /// </summary>
        public bool CheckForEntrance()
        {
            // Attack a surface node?
            RootNode n = mCurrentAsteroid.GetFreeSurfaceNode();
            if (n != null)
            {
                mCurrentTargetStructure = null;
                mCurrentTargetNode = n;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Draw the game entity with respect to the camera's given
        /// zoom scale.
        /// </summary>
        /// <param name="scale"></param>
        public override void Render(float scale)
        {
            // Nothing at all is drawn, not even the point, when the agent is not visible.
            if (!IsVisible())
            {
                return;
            }

            base.Render(scale);

            ColorF col = ColonyGame.GetFactionColour(this.Owner, 0);

            // When zoomed out below 0.2 a point sprite is drawn, its size divided by the scale so
            // it keeps its size on screen; between 0.17 and 0.2 both the point and the seedling
            // are drawn.
            if (scale < 1.0f / 5.0f)
            {
                Game.DrawSprite(Game.TextureIndex.Point, Position, this.Radius * 10, 1.0f / (scale * 10.0f), col);
            }

            // don'd draw the seedlings unless sufficiently close
            // to the camera to see them.
            // Start slowly fading into view

            float upper = 0.25f;
            float lower = 0.17f;

            float alpha = 1.0f;

            // Below 0.17 only the point shows; between 0.17 and 0.25 the seedling fades in
            // linearly, so scale 0.21 gives alpha (0.21 − 0.17) / 0.08 = 0.5.
            if (scale < lower)
            {
                return;
            }

            if (scale < upper)
            {
                alpha = (scale - lower) / (upper - lower);
            }
            else
            {
                alpha = 1.0f;
            }

            // Draw line between bee and target
            if (this.mAttackedAgentDrawing != null)
            {
                // The attack line is drawn in solid dark red, one unit wide.
                Game.DrawLine(this.Position, mAttackedAgentDrawing.Position, new ColorF(0.8f, 0, 0, 1.0f), 1.0f);
            }

            // mMidSpeed is passed as the lower speed, so the wing spread only widens between mid
            // and max speed.
            DrawSeedling(Attribs, this.mStartScale, this.Position, this.Owner,
                this.mMidSpeed, this.mSteering.CurrentSpeed, mMaxSpeed, this.mDrawAngle, alpha);

            // Cleared after drawing so the line lasts one frame; an early return above leaves the
            // request in place for the next drawn frame.
            mAttackedAgentDrawing = null;
        }

        /// <summary>
        /// Fetches faction shades 0, 2, 3 and 4, gives them all the same alpha, then draws with the
        /// colour overload.
        /// </summary>
        public static void DrawSeedling(Attributes attr, float scale, Vector3f position, int owner,
            float minspeed, float spd, float maxspeed, float facingangle, float alpha)
        {
            ColorF col1 = ColonyGame.GetFactionColour(owner, 0);
            ColorF col3 = ColonyGame.GetFactionColour(owner, 2);
            ColorF col4 = ColonyGame.GetFactionColour(owner, 3);
            ColorF col5 = ColonyGame.GetFactionColour(owner, 4);

            col1.A = col3.A = col4.A = col5.A = alpha;

            DrawSeedling(attr, scale, position, owner, minspeed, spd, maxspeed, facingangle, col1, col3, col4, col5);
        }

        public static void DrawSeedling(Attributes attr, float scale, Vector3f position, int owner,
            float minspeed, float spd, float maxspeed, float facingangle, ColorF col1, ColorF col3, ColorF col4, ColorF col5)
        {
            // Energy sets the overall size: Energy 0 gives 0.6 × scale and Energy 1 gives 1.85 ×
            // scale.
            float overallscale = (1.2f + attr.Energy * 2.5f) * scale * 0.5f;

            float drawstrength = attr.Strength;
            float drawspeed = attr.Speed;
            float wingshade = attr.Energy;

            float lengthy, width;
            Vector3f p = new Vector3f();

            Vector3f point1 = position;
            Vector3f point2 = position;

            // Wing spread factor: 1.0 below minspeed, 1.3 at or above maxspeed and linear between.
            // With min 10, max 20 and speed 15 it is 1.15, giving a wing angle of 2.645 radians;
            // equal limits never divide, because they give 1.0 or 1.3.
            float effspeedmul = 1.3f;
            if (spd < minspeed)
            {
                effspeedmul = 1.0f;
            }
            else if (spd < maxspeed)
            {
                effspeedmul = 1.0f + (spd - minspeed) / (maxspeed - minspeed) * 0.3f;
            }

            // The two wings are drawn at +wingangle and −wingangle from the facing direction.
            float wingangle = 2.3f * effspeedmul;
            float facing1 = facingangle;
            float facing2 = facingangle;

            // wings
            lengthy = (9.0f + drawspeed * 15.0f) * overallscale;
            // A higher Speed attribute makes longer, thinner wings: Speed 1 gives length 24 and
            // width 0.05 before overallscale.
            width = (0.15f - drawspeed * 0.1f) * overallscale;

            p = new Vector3f(
                (float)Math.Cos(facing1 + wingangle),
                (float)Math.Sin(facing1 + wingangle),
                0.0f) * lengthy;

            // Each wing shades from colour 5 at the root to colour 4 at the tip.
            Game.DrawSprite(Game.TextureIndex.Wing, point1, point1 + p, col5, col4, width, width);

            p = new Vector3f(
                (float)Math.Cos(facing2 - wingangle),
                (float)Math.Sin(facing2 - wingangle),
                0.0f) * lengthy;

            Game.DrawSprite(Game.TextureIndex.Wing, point2, point2 + p, col5, col4, width, width);

            // bod
            float start = 0.2f;
            // The body runs from 1.6 body lengths behind the position to 0.2 in front of it.
            float end = -1.6f;

            // Energy lengthens and widens the body: Energy 1 gives length 16 and width 0.3 before
            // overallscale.
            lengthy = (2.0f + 14.0f * wingshade) * overallscale;

            width = (0.1f + wingshade * 0.2f) * overallscale;
            p = new Vector3f(
                (float)Math.Cos(facingangle),
                (float)Math.Sin(facingangle),
                0.0f) * lengthy;

            Game.DrawSprite(Game.TextureIndex.Wing, position + p * end, position + p * start, col1, col3, width, width);

            // nose

            col1 *= new ColorF(1.0f, 0.4f, 0.2f, 1.0f);

            // Strength moves nose length linearly from NoseLengthMin to NoseLengthMax, and
            // thickens the nose from 0.03 to 0.05.
            lengthy = (Globals.Agents.NoseLengthMin + (Globals.Agents.NoseLengthMax - Globals.Agents.NoseLengthMin) * drawstrength) * overallscale;
            width = (0.03f + drawstrength * 0.02f) * overallscale;

            // start − 0.2 is zero, so the nose begins at the agent's position.
            position += p * (start - 0.2f);
            p = new Vector3f(
                (float)Math.Cos(facingangle),
                (float)Math.Sin(facingangle),
                0.0f) * lengthy;

            Game.DrawSprite(Game.TextureIndex.Wing, position, position + p, col1, col1, width, width);
        }

        /// <summary>
        /// Draws only the body segment, with the same sizing and colours as in DrawSeedling.
        /// </summary>
        public static void DrawSeedlingBody(Attributes attr, float scale, Vector3f position, int owner,
            float minspeed, float spd, float maxspeed, float facingangle, float alpha)
        {
            ColorF col1 = ColonyGame.GetFactionColour(owner, 0);
            ColorF col3 = ColonyGame.GetFactionColour(owner, 2);
            ColorF col4 = ColonyGame.GetFactionColour(owner, 3);
            ColorF col5 = ColonyGame.GetFactionColour(owner, 4);

            col1.A = col3.A = col4.A = col5.A = alpha;

            DrawSeedlingBody(attr, scale, position, owner, minspeed, spd, maxspeed, facingangle, col1, col3, col4, col5);
        }

        public static void DrawSeedlingBody(Attributes attr, float scale, Vector3f position, int owner,
            float minspeed, float spd, float maxspeed, float facingangle, ColorF col1, ColorF col3, ColorF col4, ColorF col5)
        {
            float overallscale = (1.2f + attr.Energy * 2.5f) * scale * 0.5f;

            float wingshade = attr.Energy;

            float lengthy, width;
            Vector3f p = new Vector3f();

            // bod
            float start = 0.2f;
            float end = -1.6f;

            lengthy = (2.0f + 14.0f * wingshade) * overallscale;

            width = (0.1f + wingshade * 0.2f) * overallscale;
            p = new Vector3f(
                (float)Math.Cos(facingangle),
                (float)Math.Sin(facingangle),
                0.0f) * lengthy;

            Game.DrawSprite(Game.TextureIndex.Wing, position + p * end, position + p * start, col1, col3, width, width);
        }

        /// <summary>
        /// Draws a single wing along facingangle itself, without the wingangle spread that
        /// DrawSeedling adds.
        /// </summary>
        public static void DrawSeedlingWing(Attributes attr, float scale, Vector3f position, int owner,
            float minspeed, float spd, float maxspeed, float facingangle, float alpha)
        {
            ColorF col1 = ColonyGame.GetFactionColour(owner, 0);
            ColorF col3 = ColonyGame.GetFactionColour(owner, 2);
            ColorF col4 = ColonyGame.GetFactionColour(owner, 3);
            ColorF col5 = ColonyGame.GetFactionColour(owner, 4);

            col1.A = col3.A = col4.A = col5.A = alpha;

            DrawSeedlingWing(attr, scale, position, owner, minspeed, spd, maxspeed, facingangle, col1, col3, col4, col5);
        }

        public static void DrawSeedlingWing(Attributes attr, float scale, Vector3f position, int owner,
            float minspeed, float spd, float maxspeed, float facingangle, ColorF col1, ColorF col3, ColorF col4, ColorF col5)
        {
            float overallscale = (1.2f + attr.Energy * 2.5f) * scale * 0.5f;

            float drawspeed = attr.Speed;

            float lengthy, width;
            Vector3f p = new Vector3f();

            Vector3f point1 = position;

            float facing1 = facingangle;

            // wings
            lengthy = (9.0f + drawspeed * 15.0f) * overallscale;
            width = (0.15f - drawspeed * 0.1f) * overallscale;

            p = new Vector3f(
                (float)Math.Cos(facing1),
                (float)Math.Sin(facing1),
                0.0f) * lengthy;

            Game.DrawSprite(Game.TextureIndex.Wing, point1, point1 + p, col5, col4, width, width);
        }

        /// <summary>
        /// Draws only the nose, tinted the same way as in DrawSeedling.
        /// </summary>
        public static void DrawSeedlingNose(Attributes attr, float scale, Vector3f position, int owner,
            float minspeed, float spd, float maxspeed, float facingangle, float alpha)
        {
            ColorF col1 = ColonyGame.GetFactionColour(owner, 0);
            ColorF col3 = ColonyGame.GetFactionColour(owner, 2);
            ColorF col4 = ColonyGame.GetFactionColour(owner, 3);
            ColorF col5 = ColonyGame.GetFactionColour(owner, 4);

            col1.A = col3.A = col4.A = col5.A = alpha;

            DrawSeedlingNose(attr, scale, position, owner, minspeed, spd, maxspeed, facingangle, col1, col3, col4, col5);
        }

        public static void DrawSeedlingNose(Attributes attr, float scale, Vector3f position, int owner,
            float minspeed, float spd, float maxspeed, float facingangle, ColorF col1, ColorF col3, ColorF col4, ColorF col5)
        {
            float overallscale = (1.2f + attr.Energy * 2.5f) * scale * 0.5f;

            float drawstrength = attr.Strength;

            float lengthy, width;
            Vector3f p = new Vector3f();

            // nose

            float start = 0.2f;

            col1 *= new ColorF(1.0f, 0.4f, 0.2f, 1.0f);

            lengthy = (Globals.Agents.NoseLengthMin + (Globals.Agents.NoseLengthMax - Globals.Agents.NoseLengthMin) * drawstrength) * overallscale;
            width = (0.03f + drawstrength * 0.02f) * overallscale;

            // p is still the zero vector here, so the position does not move.
            position += p * (start - 0.2f);
            p = new Vector3f(
                (float)Math.Cos(facingangle),
                (float)Math.Sin(facingangle),
                0.0f) * lengthy;

            Game.DrawSprite(Game.TextureIndex.Wing, position, position + p, col1, col1, width, width);
        }

        /// <summary>
        /// Draw extra information regarding the Game Entity
        /// such as the Name and energy levels
        /// </summary>
        public override void DrawInfo(float alpha, float scale)
        {
            // Entity info is shown only when zoomed in past 0.2.
            if (scale > 0.2f)
            {
                base.DrawInfo(alpha, scale);
            }
        }

        /// <summary>
        /// Collects every asteroid in the 3x3 block of local-area cells and makes the nearest one
        /// current. Asteroids 10000 or more away are collected but never chosen, and if none is
        /// chosen the current asteroid stays as it was.
        /// </summary>
        public void FindNearbyAsteroids(Asteroid[] list)
        {
            this.mNearbyAsteroids.Clear();

            Asteroid test = null;
            float dist = 10000;
            for (int i = 0; i < 3; i++)
            {
                for (int j = 0; j < 3; j++)
                {
                    // Cells with no entity list are skipped.
                    if (mLocalArea[i, j] != null)
                    {
                        foreach (GameEntity e in mLocalArea[i, j])
                        {
                            if (e.Type == GameEntity.EntityType.Asteroid)
                            {
                                Asteroid a = (Asteroid)e;

                                Vector3f diff = a.Position - Position;
                                float d = diff.Length;
                                if (d < dist)
                                {
                                    dist = d;
                                    test = a;
                                }

                                this.mNearbyAsteroids.Add(a);
                            }
                        }
                    }
                }
            }

            if (test != null)
            {
                mCurrentAsteroid = test;
            }
        }

        public void Flock(float time, float amount)
        {
        }

        /// <summary>
        /// When hit by a missile
        /// </summary>
        /// <param name="m"></param>
        public void AttackedBy(Missile m)
        {
            // Only energy below zero kills, so a hit that leaves exactly zero is survived and
            // sheds five feathers.
            mCurrentEnergy -= m.Damage;

            if (mCurrentEnergy < 0)
            {
                Die();
            }
            else
            {
                // shed wings
                for (int i = 0; i < 5; i++)
                {
                    this.ShedFeather(30.0f);
                }
            }

        }

        /// <summary>
        /// Unlike the missile overload, an agent that survives targets its attacker and switches to
        /// "kill", unless its current state is locked.
        /// </summary>
        public void AttackedBy(Agent a)
        {
            mCurrentEnergy -= a.Damage;

            if (mCurrentEnergy < 0)
            {
                Die();
            }
            else
            {
                // shed wings
                for (int i = 0; i < 5; i++)
                {
                    this.ShedFeather(30.0f);
                }

                // start fighting back...
                if (!Locked())
                {
                    this.mCurrentTargetAgent = a;
                    mStateMachine.Transition("kill");
                }
            }

            // A human-owned agent flags its asteroid for a battle warning whether it survived or
            // died.
            if (this.Owner == Colony.FACTION_HUMAN && this.mCurrentAsteroid != null)
            {
                this.mCurrentAsteroid.SendBattleWarning = true;
            }

        }

        /// <summary>
        /// Corrects any overlap with the circle first, then passes the circle to steering with
        /// three times the time step.
        /// </summary>
        public void AvoidCircle(Vector3f centre, float radius, float minRadius, float time)
        {
            CollideWith(centre, radius);
            mSteering.NoticeCircle(centre, radius, minRadius, time * 3, false);
        }

        /// <summary>
        /// Acts only when the gap to the circle's surface is more than maxRadius, and then steers
        /// using a circle enlarged by maxRadius.
        /// </summary>
        public void StayNearCircle(Vector3f centre, float radius, float maxRadius, float time)
        {
            // find direction outwards from the circle
            Vector3f outwards = new Vector3f(0, 0, 0);
            float dist = 1.0f;
            dist = this.IsInside(centre, radius, out outwards) - this.mRadius;

            if (dist > maxRadius)
            {
                outwards *= -1;
                mSteering.NoticeCircle(centre, radius + maxRadius, Globals.Agents.MinAltitude, time, true);
            }

        }


        public void SetSteeringMode(Steering.SteeringState state)
        {
            mSteering.State = state;
        }

        /// <summary>
        /// Random walk at mid speed.
        /// </summary>
        public void Wander()
        {
            mSteering.State = Steering.SteeringState.RandomWalk;
            this.SetSpeed(Speed.Mid);
        }

        public void Plant(Vector3f target)
        {
            mStateMachine.Transition("plant");
        }

        /// <summary>
        /// Returns the signed distance from the circle's edge, negative inside, and the unit vector
        /// from the centre to the agent. For example, an agent at (130, 0), centre at the origin
        /// and radius 100 gives 30 and (1, 0).
        /// </summary>
        public float IsInside(Vector3f centre, float radius, out Vector3f outwards)
        {
            Vector3f temp = Position - centre;
            float dist = temp.Length;
            outwards = temp / dist;
            return dist - radius;
        }

        /// <summary>
        /// Invisible agents shed nothing. A feather keeps 90% of the agent's velocity plus a random
        /// push of up to ±force/2 on each axis, uses two random faction shades from 2 to 4 and has
        /// size 1 + 2 × Energy.
        /// </summary>
        private void ShedFeather(float force)
        {
            if (!IsVisible())
            {
                return;
            }

            Vector3f vel = this.mSteering.Velocity * 0.9f;
            vel.X += force * (float)(Game.GameRandom.NextDouble() - 0.5);
            vel.Y += force * (float)(Game.GameRandom.NextDouble() - 0.5);

            mGame.Particle(ParticleType.Wing, Position, vel,
                ColonyGame.GetFactionColour(Owner, Game.GameRandom.Next(2, 5)), ColonyGame.GetFactionColour(Owner, Game.GameRandom.Next(2, 5)), 1.0f + mAttributes.Energy * 2);
        }

        /// <summary>
        /// A single timer on the game is shared by all agents: after a fight sound it is set to 3,
        /// and no agent plays another until it is 0 or below again; the sound is chosen at random
        /// from "fight0" to "fight2".
        /// </summary>
        public void PlayAttackSound()
        {
            if (mGame.FightSoundTimer > 0)
            {
                return;
            }

            this.mGame.FightSoundTimer = 3;

            int leftPan = 0, rightPan = 0, volume = 0;
            this.GetSoundVolumes(ref leftPan, ref rightPan, ref volume, Globals.Agents.BomVolume);

            if (volume > 0)
            {
                Game.Instance.FightSounds.PlaySound(
                    "fight" + Game.GameRandom.Next(0, 3), volume, leftPan, rightPan);
            }
        }

        /// <summary>
        /// Maximum and current energy are set to the same power-curve value on Energy, so every
        /// fresh agent starts at full health.
        /// </summary>
        protected override void SetEnergy()
        {
            mMaxEnergy = mCurrentEnergy =
                Globals.Agents.MinHealth +
                (float)Math.Pow(mAttributes.Energy, Globals.Agents.HealthPower) *
                (Globals.Agents.MaxHealth - Globals.Agents.MinHealth);
        }

        /// <summary>
        /// Energy regains at a fixed rate per second and is clamped to MaxEnergy.
        /// </summary>
        protected override void Regen(float time)
        {
            mCurrentEnergy += time * Globals.Agents.RegenRate;
            if (mCurrentEnergy > MaxEnergy)
            {
                mCurrentEnergy = MaxEnergy;
            }
        }

    }
}
