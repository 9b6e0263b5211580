using System;
using Jalromex.Maths;
using Jalromex.Core;

namespace Dyson
{
	/// <summary>
	/// Angular spring with friction. Unsprung hinges (two-argument constructor) only take torque
	/// and friction.
	/// </summary>
	class Hinge
	{
		bool mSprung = true;
		float mAngleLimit = 0.5f;
		float mStiffness = 3;
		float mAngularVelocity = 0;// speed it returns to the desired angle;
		float mJointFriction = 0.95f;// friciton

		public float AngleLimit
		{
			get { return mAngleLimit; }
			set { mAngleLimit = value; }
		}
		public float Stiffness
		{
			get { return mStiffness; }
			set { mStiffness = value; }
		}

		public float AngularVelocity
		{
			get { return mAngularVelocity; }
			set { mAngularVelocity = value; }
		}
		public float JointFriction
		{
			get { return mJointFriction; }
			set 
			{ 
				mJointFriction = value;
				// Keeps friction non-negative, since Math.Pow of a negative base to a fractional
				// fps60 gives NaN. The constructors assign without this clamp.
				if (mJointFriction < 0)
					mJointFriction = 0;
			}
		}

		public Hinge(float friction, float angleLimit)
		{
			mAngleLimit = angleLimit;
			mJointFriction = friction;
			mSprung = false;
		}

		public Hinge(float friction, float angleLimit, float stiffness)
		{
			mSprung = true;
			mAngleLimit = angleLimit;
			mStiffness = stiffness;
			mJointFriction = friction;
		}

		public void Update(float time, float baseAngle, float desiredAngle, ref float mCurrentAngle, Vector3f basePosition, float torque)
		{
			mAngularVelocity += torque * time;

			// try multiply friction out out the number of frames to make it equal over diff frame rates
			// kind of a hack, we're really supposed to integrate the distance under a resistance curve
			float fps60 = time * 60;

			if (mSprung)
			{
				// where we want the leaf to be
				float getter = baseAngle + desiredAngle;

				// figure out vector from where we are to where we want to be
				float dir = Utils.AngularDifference(getter, mCurrentAngle);
				

				// clamp the spring to X degrees around if we're out of range
				if (dir > mAngleLimit)
					dir = mAngleLimit;
				if (dir < -mAngleLimit)
					dir = -mAngleLimit;

				// apply acceleratino based on distance from spring point
				mAngularVelocity += dir * mStiffness;
			}

			// apply friction
			mAngularVelocity *= (float)Math.Pow(mJointFriction, fps60);

			// integrate velocity
			mCurrentAngle += mAngularVelocity * time;

			// Wraps into [0, 2π] so repeated updates don't let the angle grow without bound.
			while (mCurrentAngle > 2 * Math.PI)
				mCurrentAngle -= (float)(2 * Math.PI);
			while (mCurrentAngle < 0)
				mCurrentAngle += (float)(2 * Math.PI);
		}
	}
}
