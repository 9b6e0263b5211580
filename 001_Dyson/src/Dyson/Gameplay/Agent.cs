/*
 * Controls one winged seedling that lives around asteroids. A finite state machine drives its
 * behaviour through seven registered states, several of which are entered by name: "wander" on
 * activation, "kill" on retaliation and "dead" on death. Steering moves it toward a target or in a
 * random walk. Activate attaches it to an asteroid, and Reset then derives its speed and damage
 * from its attributes. Each Update refreshes visibility, runs steering and then the state machine.
 * AttackedBy lowers energy and either kills the agent or makes it fight back. Render draws a point
 * sprite when zoomed far out, and otherwise draws a shape whose wings and nose are sized from the
 * attributes.
 */
using System;
using System.Collections.Generic;
using SdlDotNet;
using Tao.OpenGl;

using Jalromex;
using Jalromex.AI;
using Jalromex.Core;
using Jalromex.Maths;


namespace ProcGenGame {
  internal class Agent : GameEntity {
    private FiniteStateMachine mStateMachine = new FiniteStateMachine();
    private Asteroid mCurrentAsteroid;
    /// <summary>
    /// Filled by FindNearbyAsteroids with every asteroid found in the surrounding 3×3 cells.
    /// </summary>
    private List<Asteroid> mNearbyAsteroids = new List<Asteroid>(4);
    private float mDrawAngle;
    private Steering mSteering;
    private List<Asteroid> mRoute;
    private Asteroid mTargetAsteroid;
    private RootNode mCurrentTargetNode;
    private Structure mCurrentTargetStructure;
    private Agent mCurrentTargetAgent;
    /// <summary>
    /// Set by DrawAttackLineTo and cleared at the end of each Render, so the line only appears on
    /// frames where it was set again.
    /// </summary>
    private GameEntity mAttackedAgentDrawing;
    public int Owner;
    public bool RequestingPath;
    private float mDamage;
    private float mFlockTimer;
    private float mMaxSpeed;
    private float mMidSpeed;
    private Structure mHomeStructure;
    /// <summary>
    /// Grows by 0.3 per second in Update until it reaches 1. Both Activate overloads set it
    /// straight to 1.
    /// </summary>
    private float mStartScale = 0.2f;
    private bool mIsMissile;

    public Asteroid CurrentAsteroid {
      get {
        return mCurrentAsteroid;
      }
      set {
        mCurrentAsteroid = value;
      }
    }

    public float FacingAngle {
      get {
        return mSteering.FacingAngle;
      }
      set {
        mSteering.FacingAngle = value;
      }
    }

    public List<Asteroid> Route {
      get {
        return mRoute;
      }
      set {
        mRoute = value;
      }
    }

    public Asteroid TargetAsteroid {
      get {
        return mTargetAsteroid;
      }
      set {
        mTargetAsteroid = value;
      }
    }

    public RootNode CurrentTargetNode {
      get {
        return mCurrentTargetNode;
      }
      set {
        mCurrentTargetNode = value;
      }
    }

    public Structure CurrentTargetStructure {
      get {
        return mCurrentTargetStructure;
      }
      set {
        mCurrentTargetStructure = value;
      }
    }

    public Agent TargetAgent {
      get {
        return mCurrentTargetAgent;
      }
      set {
        mCurrentTargetAgent = value;
      }
    }

    public void DrawAttackLineTo(GameEntity a) {
      mAttackedAgentDrawing = a;
    }

    public float Damage {
      get {
        return mDamage;
      }
    }

    public float StartScale {
      set {
        mStartScale = value;
      }
    }

    public Vector3f Velocity {
      get {
        return mSteering.Velocity;
      }
    }

    public Structure HomeStructure {
      set {
        mHomeStructure = value;
      }
    }

    public bool IsMissile {
      get {
        return mIsMissile;
      }
      set {
        mIsMissile = value;
      }
    }


    public enum Speed {
      Min, Mid, Max
    }

    public Agent() {
      mType = GameEntity.EntityType.Agent;
      mRadius = 7.0f;
      Active = false;

      mStateMachine.AddState(new AgentStateWander(this));
      mStateMachine.AddState(new AgentStateTravel(this));
      mStateMachine.AddState(new AgentStateKill(this));
      mStateMachine.AddState(new AgentStateDead(this));
      mStateMachine.AddState(new AgentStateAttackSurface(this));
      mStateMachine.AddState(new AgentStateAttackCore(this));
      mStateMachine.AddState(new AgentStateIdle(this));

      mSteering = new Steering(this);
    }

    public void ResetTargets() {
      mCurrentTargetAgent = null;
      mCurrentTargetNode = null;
      mCurrentTargetStructure = null;
    }

    /// <summary>
    /// Snaps to the nearest asteroid. Returns false if there is none or if the asteroid's Add
    /// refuses the agent. The attributes are applied and the "wander" state entered only when Add
    /// succeeds.
    /// </summary>
    public bool Activate(Vector3f position, int owner) {
      mStartScale = 1f;
      Owner = owner;
      Position = position;

      mCurrentAsteroid = mGame.GetNearestAsteroid(Position);
      mSteering.Reset();
      
      if (mCurrentAsteroid != null) {
        bool added = mCurrentAsteroid.Add(this);
        if (added) {
          Activate(mCurrentAsteroid.Attribs);
          mStateMachine.Reset("wander");
        }
        return added;
      } else {
        return false;
      }
    }

    /// <summary>
    /// Same as the other overload, but uses the given asteroid and leaves Position unchanged.
    /// </summary>
    public bool Activate(Asteroid ast, int owner) {
      mStartScale = 1f;
      Owner = owner;

      mCurrentAsteroid = ast;
      mSteering.Reset();

      if (mCurrentAsteroid != null) {
        bool added = mCurrentAsteroid.Add(this);
        if (added) {
          Activate(mCurrentAsteroid.Attribs);
          mStateMachine.Reset("wander");
        }
        return added;
      } else {
        return false;
      }
    }

    protected override void Reset() {
      base.Reset();
      this.Reveal(Owner);
      mFlockTimer = (float)Game.GameRandom.NextDouble();
      mTargetAsteroid = null;
      mSteering.Reset();

      mRoute = null;
      mNearbyAsteroids.Clear();
      mCurrentTargetNode = null;
      mCurrentTargetStructure = null;
      mCurrentTargetAgent = null;

      // Maps the attribute through a power curve between the global minimum and maximum. With a
      // positive power, Speed 0 gives MinSpeed and Speed 1 gives MaxSpeed. Damage uses the same
      // pattern.
      mMaxSpeed = Globals.Agents.MinSpeed + (float)Math.Pow(mAttributes.Speed, Globals.Agents.SpeedPower) * (Globals.Agents.MaxSpeed - Globals.Agents.MinSpeed);
      // Halfway between the global minimum and this agent's own maximum speed.
      mMidSpeed = Globals.Agents.MinSpeed + (mMaxSpeed - Globals.Agents.MinSpeed) / 2.0f;
      mDamage = Globals.Agents.MinDamage + (float)Math.Pow(mAttributes.Strength, Globals.Agents.DamagePower) * (Globals.Agents.MaxDamage - Globals.Agents.MinDamage);
    }

    public void TryTravel(Asteroid asteroid) {
      mTargetAsteroid = asteroid;
    }

    public bool Locked() {
      // Assumes every registered state is an AgentState. Any other state would make the cast
      // throw.
      AgentState s = (AgentState)mStateMachine.GetCurrentState();
      return s.Locked; ;
    }

    public void SetSpeed(Speed speed) {
      switch (speed) {
      case Speed.Min:
      // Unrecognised values fall back to the minimum speed.
      default:
        mSteering.MaxSpeed = Globals.Agents.MinSpeed;
        break;
      case Speed.Mid:
        mSteering.MaxSpeed = mMidSpeed;
        break;
      case Speed.Max:
        mSteering.MaxSpeed = mMaxSpeed;
        break;
      }
    }

    public void UpdateDestination(Vector3f target) {
      mSteering.Target = target;
      // Only a stationary agent switches to target mode. Any other mode keeps its mode but still
      // gets the new target.
      if (mSteering.State == Steering.SteeringState.Stationary) {
        mSteering.State = Steering.SteeringState.Target;
      }
    }

   

    // Hard-rebound collision with a circle.
    private void CollideWith(Vector3f centre, float radius) {
      Vector3f outwards = new Vector3f(0f, 0f, 0f);
      float overlap = 1f;

      // IsInside gives the distance from the circle's edge. Subtracting this agent's radius makes
      // a negative value mean the two overlap.
      overlap = IsInside(centre, radius, out outwards) - mRadius;

      if (overlap < 0f) {
        // The overlap is negative, so subtracting it pushes the agent outward along the normal.
        Position -= outwards * overlap;

        Vector3f v = mSteering.Velocity;
        float p = v.DotProduct(outwards);
        // Reflects the velocity with v − 2(v·n)n. Only the new facing angle is written back to
        // steering.
        v -= outwards * p * 2;
        mSteering.FacingAngle = v.Direction;
      }
    }

    public override void Update(float time) {
      // Eases the drawn angle 10% of the way per Update, which smooths turning no matter how long
      // the frame was.
      mDrawAngle += Jalromex.Core.Utils.AngularDifference(mSteering.FacingAngle, mDrawAngle) * 0.1f;

      if (Game.Instance.ColonyGame != null) {
        Empire e = Game.Instance.ColonyGame.GetEmpire(Owner);
        if (e != null) {
          // Counts this agent toward its owner's empire on every update.
          e.NumSeedlings ++;
        }
      }

      if (mCurrentTargetStructure != null) {
        if (!mCurrentTargetStructure.Active) {
          mCurrentTargetStructure = null;
        }
      }

      if (mCurrentAsteroid != null) {
        // Replaces visibility with the current asteroid's mask, and the owner can always see the
        // agent.
        this.ResetVisibility();
        this.AddVisibilityMask(mCurrentAsteroid.VisibilityMask);
        this.Reveal(Owner);
      }

      mSteering.Update(time);

      mStateMachine.Update(time);

      mStartScale += time * 0.3f;
      if (mStartScale > 1f) {
        mStartScale = 1f;
      }

      base.Update(time);
    }
    /// <summary>
    /// Feathers are shed even off screen, but ShedFeather returns early when the agent is not
    /// visible.
    /// </summary>
    public void Die() {
      mStateMachine.Transition("dead");
      if (IsVisible() && OnScreen) {
        PlayDeathSound();
      }
      for (int i = 0; i < 15; i++) {
        ShedFeather(80f);
      }
    }

    private void PlayDeathSound() {
      mMinSoundScale = 0.1f;
      mMaxSoundScale = 3.0f;
      int l = 0;
      int r = 0;
      int v = 0;
      // Fills the left, right and overall volumes. The sound plays only if the overall volume is
      // positive.
      GetSoundVolumes(ref l, ref r, ref v, Globals.Agents.BomVolume);
      if (v > 0) {
        Game.Instance.FightSounds.PlaySound("death", v, l, r);
      }
    }

    public bool TryAttackAsteroid() {
      // The targets are cleared first, so a false result leaves the agent with no target. The
      // agent must have a current asteroid.
      mCurrentTargetStructure = null;
      mCurrentTargetNode = null;

      if (mCurrentAsteroid.Structures.Count > 0) {
        int c = mCurrentAsteroid.Structures.Count;
        // Picks one structure at random. If that structure has no surface node, the method returns
        // false without trying the others.
        int r = Game.GameRandom.Next(c);
        Structure ss = mCurrentAsteroid.Structures[r];
        RootNode n = ss.SurfaceNode;
        
        if (n != null) {
          mCurrentTargetStructure = ss;
          mCurrentTargetNode = n;
          return true;
        }
      } else {
        RootNode n = mCurrentAsteroid.Roots.GetSurfaceNode(Position);
        if (n != null) {
          mCurrentTargetNode = n;
          return true;
        }
      }
      
      return false;
    }

    public override void Render(float scale) {
      if (!IsVisible()) {
        return;
      }
      base.Render(scale);
      
      ColorF col = ColonyGame.GetFactionColour(Owner, 0);
      float minScale = 0.1f;
      float maxScale = 0.4f;
      int marker = 0;

      // Maps zoom to a marker level from 0 to 5. For example, scale 0.25 gives (0.15/0.3) × 5 =
      // 2.5, truncated to 2. At 0.1 or below it is 0, and at 0.4 or above it is 5. Only a non-zero
      // level draws the detailed shape.
      if (scale > minScale) {
        if (scale < maxScale) {
          float range = (maxScale - minScale);
          float prog = (scale - minScale);
          prog /= range;
          marker = (int)(prog * 5.0f);
        } else {
          marker = 5;
        }
      }

      if (scale < 0.2f) {
        Game.DrawSprite(Game.TextureIndex.Point, Position, Radius * 10f, 1.0f / (scale * 10f), col);
      }

      if (marker > 0) {
        if (mAttackedAgentDrawing != null) {
          Game.DrawLine(Position, mAttackedAgentDrawing.Position, new ColorF(0.8f, 0f, 0f, 1), 1.0f);
        }

        DrawSeedling(Attribs, mStartScale, Position, Owner, mMidSpeed, mSteering.CurrentSpeed, mMaxSpeed, mDrawAngle);
      }

      mAttackedAgentDrawing = null;
    }

    public static void DrawSeedling(Attributes attr, float scale, Vector3f position, int owner, float minspeed, float spd, float maxspeed, float facingangle) {
      // For example, Energy 0.4 at scale 1 gives (1.2 + 1.0) × 0.5 = 1.1.
      float pixelscale = (1.2f + attr.Energy * 2.5f) * 0.5f * scale;
      float str = attr.Strength;
      float spe = attr.Speed;
      float nrg = attr.Energy;
      float wing_width;
      float wing_length;

      Vector3f p1 = position;
      Vector3f p2 = position;

      ColorF wingCol = ColonyGame.GetFactionColour(owner, 0);
      ColorF noseCol = ColonyGame.GetFactionColour(owner, 1);
      ColorF centreCol = ColonyGame.GetFactionColour(owner, 2);
      ColorF darkCol = ColonyGame.GetFactionColour(owner, 3);
      ColorF energyCol = ColonyGame.GetFactionColour(owner, 4);
      Vector3f t;

      float wingTargetFacing = 1.3f;
      // Spreads the wings from factor 1.0 at or below minspeed to 1.3 at or above maxspeed,
      // linearly in between. Render passes the mid speed as minspeed.
      if (spd < minspeed) {
        wingTargetFacing = 1.0f;
      } else if (spd < maxspeed) {
        wingTargetFacing = 1.0f + (spd - minspeed) / (maxspeed - minspeed) * 0.3f;
      }

      // add wings
      float theta = (2.0f * 1.15f) * wingTargetFacing;
      float pd = facingangle;
      float pu = facingangle;
      wing_length = (9.0f + spe * 15.0f) * pixelscale;
      wing_width = (0.15f - spe * 0.1f) * pixelscale;
      t = new Vector3f((float)Math.Cos(pd + theta), (float)Math.Sin(pd + theta), 0.0f) * (wing_length);
      Game.DrawSprite(Game.TextureIndex.Wing, p1, p1 + t, energyCol, darkCol, wing_width, wing_width);
      t = new Vector3f((float)Math.Cos(pu - theta), (float)Math.Sin(pu - theta), 0.0f) * (wing_length);
      Game.DrawSprite(Game.TextureIndex.Wing, p2, p2 + t, energyCol, darkCol, wing_width, wing_width);

      // add white flecks at the end of the wings
      float fleckCentre = 0.2f;
      // The fleck runs from 1.6 lengths behind the position to 0.2 ahead, along the facing
      // direction.
      float fleckOffset = -1.6f;
      wing_length = (2.0f + 14.0f * nrg) * pixelscale;
      wing_width = (0.1f + nrg * 0.2f) * pixelscale;
      t = new Vector3f((float)Math.Cos(facingangle), (float)Math.Sin(facingangle), 0.0f) * wing_length;
      Game.DrawSprite(Game.TextureIndex.Wing, p1 + t * (fleckOffset), p1 + t * fleckCentre, wingCol, centreCol, wing_width, wing_width);

      // add a lighter coloured nose
      wingCol *= new ColorF(1f, 0.4f, 0.2f, 1f);
      wing_length = (Globals.Agents.NoseLengthMin + (Globals.Agents.NoseLengthMax - Globals.Agents.NoseLengthMin) * str) * pixelscale;
      wing_width = (0.03f + str * 0.02f) * pixelscale;
      // With fleckCentre at 0.2, this offset is zero, so the nose starts at the agent's position.
      p1 += t * (fleckCentre - 0.2f);
      t = new Vector3f((float)Math.Cos(facingangle), (float)Math.Sin(facingangle), 0.0f) * wing_length;
      Game.DrawSprite(Game.TextureIndex.Wing, p1, p1 + t, wingCol, wingCol, wing_width, wing_width);
    }

    public override void DrawInfo(float alpha, float scale) {
      if (scale > 0.2f) {
        base.DrawInfo(alpha, scale);
      }
    }

    public void FindNearbyAsteroids(Asteroid[] list) {
      mNearbyAsteroids.Clear();
      Asteroid shortestAsteroid = null;
      float shortestDist = 10000.0f;

      // Scans the 3×3 block of neighbouring cells. The current asteroid becomes the nearest one
      // found within 10000 units, and stays unchanged if none is found.
      for (int x = 0; x < 3; x++) {
        for (int y = 0; y < 3; y++) {
          if (mLocalArea[x, y] != null) {
            foreach (GameEntity ge in mLocalArea[x, y]) {
              if (ge.Type == EntityType.Asteroid) {
                Asteroid a = (Asteroid)ge;

                Vector3f dir = a.Position - Position;
                float length = dir.Length;
                if (length < shortestDist) {
                  shortestDist = length;
                  shortestAsteroid = a;
                }
                mNearbyAsteroids.Add(a);
              }
            }
          }
        }
      }

      if (shortestAsteroid != null) {
        mCurrentAsteroid = shortestAsteroid;
      }
    }

    public void Flock(float time, float amount) {}

    public void AttackedBy(Missile m) {
      mCurrentEnergy -= m.Damage;
      // Death happens only when energy goes below zero. Exactly 0 survives.
      if (mCurrentEnergy < 0) {
        Die();
      } else {
        for (int i = 0; i < 5; i++) {
          ShedFeather(30f);
        }
      }
    }

    public void AttackedBy(Agent a) {
      mCurrentEnergy -= a.Damage;
      if (mCurrentEnergy < 0) {
        Die();
      } else {
        for (int i = 0; i < 5; i++) {
          ShedFeather(30f);
        }
        // A locked state is never interrupted. Otherwise the agent targets its attacker and enters
        // "kill".
        if (!Locked()) {
          mCurrentTargetAgent = a;
          mStateMachine.Transition("kill");
        }
      }

      // Any hit on an owner-1 agent flags its asteroid, even if the agent died.
      if (Owner == 1 && mCurrentAsteroid != null) {
        mCurrentAsteroid.SendBattleWarning = true;
      }
    }

    // gets slowed down so cannot fly into the planet
    public void AvoidCircle(Vector3f centre, float radius, float minRadius, float time) {
      // The hard rebound is applied first, then steering is told to avoid the circle, using three
      // times the frame time.
      CollideWith(centre, radius);
      mSteering.NoticeCircle(centre, radius, minRadius, time * 3.0f, false);
    }

    public void StayNearCircle(Vector3f centre, float radius, float maxRadius, float time) {
      Vector3f outwards = new Vector3f(0f, 0f, 0f);
      float overlap = 1f;

      // Acts only when the agent's edge is more than maxRadius outside the circle. Steering is
      // then pulled toward a circle enlarged by maxRadius.
      overlap = IsInside(centre, radius, out outwards) - mRadius;
      if (overlap > maxRadius) {
        outwards *= -1;
        mSteering.NoticeCircle(centre, radius + maxRadius, Globals.Agents.MinAltitude, time, true);
      }
    }

    public void SetSteeringMode(Steering.SteeringState state) {
      mSteering.State = state;
    }

    public void Wander() {
      mSteering.State = Steering.SteeringState.RandomWalk;

      SetSpeed(Speed.Mid);
    }

    /// <summary>
    /// Returns the signed distance from the circle's edge, with the unit normal in outwards. For
    /// example, a point 10 from the centre with radius 6 returns 4.
    /// </summary>
    public float IsInside(Vector3f centre, float radius, out Vector3f outwards) {
      Vector3f p = this.Position - centre;
      float l = p.Length;
      outwards = p / l;
      return l - radius; ;
    }

    private void ShedFeather(float force) {
      if (!this.IsVisible()) {
        return;
      }

      // Keeps 90% of the current velocity and adds up to ±force/2 on each axis. Colours come from
      // faction indices 2 to 4.
      Vector3f velocity = mSteering.Velocity * 0.9f;
      velocity.X += force * (float)(Game.GameRandom.NextDouble() - 0.5);
      velocity.Y += force * (float)(Game.GameRandom.NextDouble() - 0.5);
      mGame.Particle(ParticleType.Wing, Position, velocity, ColonyGame.GetFactionColour(Owner, Game.GameRandom.Next(2, 5)), ColonyGame.GetFactionColour(Owner, Game.GameRandom.Next(2, 5)), 1.0f + mAttributes.Energy * 2f);
    }

    public void PlayAttackSound() {
      // FightSoundTimer is shared through the game object and throttles fight sounds from every
      // agent. Only fight0 to fight2 are picked.
      if (mGame.FightSoundTimer > 0) {
        return;
      }
      mGame.FightSoundTimer = 3;
      int l = 0;
      int r = 0;
      int v = 0;
      GetSoundVolumes(ref l, ref r, ref v, Globals.Agents.BomVolume);
      if (v > 0) {
        Game.Instance.FightSounds.PlaySound("fight" + Game.GameRandom.Next(0, 3), v, l, r);
      }
    }

    protected override void SetEnergy() {
      // Uses the same power-curve mapping as speed and damage, and starts the agent at full
      // health.
      mMaxEnergy = mCurrentEnergy = Globals.Agents.MinHealth + (float)Math.Pow(mAttributes.Energy, Globals.Agents.HealthPower) * (Globals.Agents.MaxHealth - Globals.Agents.MinHealth);
    }
    protected override void Regen(float time) {
      mCurrentEnergy += time * Globals.Agents.RegenRate;
      // Regeneration never goes above the maximum set by SetEnergy.
      if (mCurrentEnergy > MaxEnergy) {
        mCurrentEnergy = MaxEnergy;
      }
    }
  }
}
