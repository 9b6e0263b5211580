/*
 * Moves its parent entity each update. The state picks how the facing angle turns and how the
 * target speed changes. After that, the current speed moves toward the target speed by at most 60
 * units per second, the facing angle is wrapped into 0 to 2π, and the position advances by
 * velocity × time. NoticeCircle can be called to make the entity avoid a circle or stay inside
 * one.
 */
using System;
using Jalromex;
using Jalromex.Core;
using Jalromex.Maths;
using Tao.OpenGl;

namespace Dyson {
	class Steering {
		public enum SteeringState {
			RandomWalk,
			Target,
			Charge,
			Cruise
		}

		private GameEntity mParent;

		private SteeringState mState;

		public SteeringState State {
			get {
				return mState;
			}
			// Setting the state also sets the minimum speed: Charge uses the agents' global
			// MinSpeed and all other states use 30.
			set {
				mState = value;

				switch (mState) {
					case SteeringState.Charge:
						mMinSpeed = Globals.Agents.MinSpeed;
						break;
					default:
						mMinSpeed = 30;
						break;
				}
			}
		}

		private float mCurrentSpeed;
		private float mTargetSpeed;
		private float mFacingAngle;

		private float mTurnRate = 2.0f;
		private float mMaxSpeed;
		private float mMinSpeed;

		private Vector3f mTarget;
		private Vector3f mVelocity = new Vector3f();

		public float CurrentSpeed {
			get {
				return mCurrentSpeed;
			}
			set {
				mCurrentSpeed = value;
			}
		}

		public float FacingAngle {
			get {
				return mFacingAngle;
			}
			set {
				mFacingAngle = value;
			}
		}

		public float MaxSpeed {
			set {
				mMaxSpeed = value;
			}
		}

		public float TurnRate {
			get {
				return mTurnRate;
			}
			set {
				mTurnRate = value;
			}
		}

		public Vector3f Target {
			get {
				return mTarget;
			}
			set {
				mTarget = value;
			}
		}

		public Vector3f Velocity {
			get {
				return mVelocity;
			}
		}

		public Steering(GameEntity parent) {
			mParent = parent;
			Reset();
		}

		public void Reset() {
			mMinSpeed = 50;
			mMaxSpeed = Globals.Agents.MinSpeed;
			mTurnRate = 1.0f;

			// The field is written directly, so the setter's minimum-speed rule is skipped and the
			// minimum stays 50 until State is set.
			mState = SteeringState.Target;

			mCurrentSpeed = 1.0f;
			mTargetSpeed = 1.0f;

			mFacingAngle = 0.0f;
			// The default target is a point along facing angle 0 from the parent's position.
			mTarget = mParent.Position + new Vector3f(mFacingAngle);
			mVelocity = new Vector3f(0);
		}

		public void Update(float time) {
			switch (mState) {
				case SteeringState.RandomWalk:
					const float inaccuracy = 0.05f;
					mFacingAngle += (float)Game.GameRandom.NextDouble() * inaccuracy * 2 - inaccuracy;

					ChangeSpeed(60, time);
					break;
				case SteeringState.Target:
					Vector3f diff = mTarget - mParent.Position;

					// Distances here are squared and compared with MaxAltitude squared, which
					// avoids taking a square root.
					float targetlength = diff.LengthSquared;
					if (targetlength > 0.001f) {
						float targetDirection = diff.Direction;
						float angularDifference = Math.Abs(SteerTowardsAngle(targetDirection, time * mTurnRate));


						float distTurningArea = Globals.Agents.MaxAltitude * Globals.Agents.MaxAltitude;
						if (targetlength < distTurningArea) {
							// Near the target, an angle difference above 2.8 rad (almost behind)
							// raises the target speed and one above 0.9 lowers it. Otherwise the
							// target speed scales with the squared distance ratio: at half of
							// MaxAltitude, the ratio is 0.25, giving a quarter of the maximum
							// speed.
							if (angularDifference > 2.8f) {
								ChangeSpeed(80, time);
							} else if (angularDifference > 0.9f) {
								ChangeSpeed(-60, time);
							} else {
								// The speed set here is not clamped to the min–max range.
								MatchSpeed(diff.LengthSquared / distTurningArea * mMaxSpeed, time);
							}
						} else {
							// Far from the target, the entity slows when nearly facing away, takes
							// the midpoint of the min and max speeds when turning, and speeds up
							// when lined up.
							if (angularDifference > 2.8f) {
								ChangeSpeed(-80, time);
							} else if (angularDifference > 0.9f) {
								MatchSpeed(mMinSpeed + (mMaxSpeed - mMinSpeed) / 2, time);
							} else {
								ChangeSpeed(60, time);
							}
						}
					}

					break;

				case SteeringState.Charge:
					Vector3f diff2 = mTarget - mParent.Position;

					float targetlength2 = diff2.LengthSquared;
					if (targetlength2 > 0.001f) {
						float targetDirection = diff2.Direction;
						float angularDifference = Math.Abs(SteerTowardsAngle(targetDirection, time * mTurnRate));


						float distTurningArea = Globals.Agents.MaxAltitude * Globals.Agents.MaxAltitude;
						if (targetlength2 < distTurningArea) {
							// When charging near the target, it brakes only for turns above 0.7
							// rad and otherwise speeds up hard.
							if (angularDifference > 0.7f) {
								ChangeSpeed(-20, time);
							} else {
								ChangeSpeed(80, time);
							}
						} else {
							if (angularDifference > 2.8f) {
								ChangeSpeed(-80, time);
							} else if (angularDifference > 0.1f) {
								ChangeSpeed(10, time);
							} else {
								ChangeSpeed(60, time);
							}
						}
					}

					break;

				case SteeringState.Cruise:
					ChangeSpeed(20, time);

					break;
			}

			float actualChange = time * 60;
			if (mTargetSpeed < mCurrentSpeed) actualChange = -actualChange;

			// The step is capped at the remaining gap so it never overshoots: with time 0.1, the
			// step is up to 6, and with current speed 10 and target 13, the change is 3.
			if (System.Math.Abs(mTargetSpeed - mCurrentSpeed) < Math.Abs(actualChange)) {
				actualChange = mTargetSpeed - mCurrentSpeed;
			}

			Accelerate(actualChange, 1.0f);			

			while (mFacingAngle < 0) {
				mFacingAngle += MathConstants.TwoPI;
			}

			while (mFacingAngle > 2.0f * System.Math.PI) {
				mFacingAngle -= MathConstants.TwoPI;
			}

			Vector3f direction = new Vector3f(mFacingAngle);

			direction *= mCurrentSpeed;
			mVelocity = direction;

			mParent.Position += direction * time;
		}

		/// <summary>
		/// Turns by a fixed amount in the direction of the sign of the difference, so it can step
		/// past the target angle when strength is larger than the gap. It returns the signed
		/// difference measured before the turn.
		/// </summary>
		public float SteerTowardsAngle(float angle, float strength) {
			float diff = Utils.AngularDifference(angle, mFacingAngle);

			mFacingAngle += System.Math.Sign(diff) * strength;

			return diff;
		}

		public float SteerAwayFromAngle(float angle, float strength) {
			float diff = Utils.AngularDifference(angle, mFacingAngle);

			mFacingAngle -= System.Math.Sign(diff) * strength;

			return diff;
		}

		/// <summary>
		/// Casts a feeler of length detectRadius ahead, at the facing angle plus a random offset of
		/// up to ±1 rad. When inside is true, the rule is to stay within the circle; otherwise it
		/// is to stay out. The entity reacts if the feeler hits the circle or the entity is already
		/// on the wrong side.
		/// </summary>
		public void NoticeCircle(Vector3f centre, float radius, float detectRadius, float strength, bool inside) {
			Vector2f position = new Vector2f(mParent.Position.X, mParent.Position.Y);
			Vector2f forward = new Vector2f(mFacingAngle + ((float)Game.GameRandom.NextDouble() - 0.5f) * 2.0f);
			forward *= detectRadius;

			Circle c = new Circle(new Vector2f(centre.X, centre.Y), radius);
			Segment2f s = new Segment2f(position, position + forward);
			bool inOut = inside ? !c.Contains(position) : c.Contains(position);

			if (s.Intersects(c) || inOut) {
				if (mState == SteeringState.RandomWalk) {
					// In random walk, it turns toward the centre to stay inside, or away from it
					// to stay out, and brakes current speed directly when it is facing almost the
					// opposite way.
					Vector3f diff = inside ? centre - mParent.Position : mParent.Position - centre;
					float targetDirection = diff.Direction;

					float diffAngle = SteerTowardsAngle(targetDirection, strength);
					if (diffAngle > 2.8f) Accelerate(-60, strength);

					return;
				}

				Vector3f directionToPath = mTarget - mParent.Position;
				Vector3f path = centre - mParent.Position;

				path.Normalize();

				// The centre direction is rotated 90° to get a tangent, which is flipped if needed
				// so it points toward the steering target, letting the entity go around the circle
				// rather than straight back.
				path = new Vector3f(path.Y, -path.X, 0);

				if (path.DotProduct(directionToPath) < 0) path *= -1;

				float towardAngle = path.Direction;

				SteerTowardsAngle(towardAngle, strength);
			
			}

		}

		private void Accelerate(float amount, float time) {
			mCurrentSpeed += amount * time;
		}
		/// <summary>
		/// Adds the change and clamps the target speed into the current min–max range.
		/// </summary>
		private void ChangeSpeed(float amount, float time) {
			mTargetSpeed += amount * time;
			
			Utils.Clamp(ref mTargetSpeed, mMinSpeed, mMaxSpeed);
		}

		private void MatchSpeed(float speed, float amount) {
			mTargetSpeed = speed;
		}

		/// <summary>
		/// Scales the target speed, then clamps it: with a target of 80, a factor of 0.5 and a
		/// minimum of 30, the result is 40.
		/// </summary>
		public void DampSpeed(float amount) {
			mTargetSpeed *= amount;

			Utils.Clamp(ref mTargetSpeed, mMinSpeed, mMaxSpeed);
		}
	}
}
