using System;
using System.Collections.Generic;
using System.Linq;
using Jalromex.Maths;
using Jalromex.Core;

namespace ProcGenGame.Generation {
	class TestInterpreter : LSystemInterpreter {
		private List<Vector3f> mPoints = new List<Vector3f>();

		private char mPrevCommand = ' ';
		Vector3f[] mDrawArray = null;

		public TestInterpreter(LSystem system) : base(system) {		
		}

		/// <summary>
		/// This is how we reset the interpreter to the original state
		/// (so we can run it on the same lsystem twice)
		/// </summary>
		public override void Reset() {
			base.Reset();
			mCompleted = false;
			mSteps = 0;
			mPrevCommand = ' ';

			mPoints.Clear();
			mDrawArray = null;

			// Seeds the list with the current position so the first segment has a point to start
			// from.
			mPoints.Add(new Vector3f(mCurrentState.X, mCurrentState.Y, 0f));
		}

		protected override void ResetCurrentState() {
			base.ResetCurrentState();

			mCurrentState.X = 400f;
			mCurrentState.Y = 450f;
			// Angle is in radians and starts at pi, so with Distance 2 the first F moves from
			// (400, 450) to (398, 450).
			mCurrentState.Angle = 3.1415926535f;
			mCurrentState.Distance = 2f;
		}

		/// <summary>
		/// Take the character and translate it into some actions to perform
		/// </summary>
		/// <param name="c">Naturally, the character</param>
		protected override void Interpret(char c) {
			switch (c) {
				case 'F':
					mCurrentState.X += (float)(Math.Cos(mCurrentState.Angle) * mCurrentState.Distance);
					mCurrentState.Y += (float)(Math.Sin(mCurrentState.Angle) * mCurrentState.Distance);
					// Consecutive F moves overwrite the last point instead of adding one, so a
					// straight run stays a single segment.
					if (mPrevCommand == 'F') {
						mPoints[mPoints.Count - 1] = (new Vector3f(mCurrentState.X, mCurrentState.Y, 0f));
					} else {
						mPoints.Add(new Vector3f(mCurrentState.X, mCurrentState.Y, 0f));
					}
						break;
				case '+':
					// Each turn is 0.6 radians, roughly 34 degrees.
					mCurrentState.Angle += .6f;
					break;
				case '-':
					mCurrentState.Angle -= .6f;
					break;
				case '[':
					// Render skips any pair touching a negative Z, so no line joins a branch's end
					// to the position restored by the pop.
					mPoints.Add(new Vector3f(0f, 0f, -1f)); //This is a seperator
					PushState();
					mPoints.Add(new Vector3f(mCurrentState.X, mCurrentState.Y, 0f));
					break;
				case ']':
					mPoints.Add(new Vector3f(0f, 0f, -1f)); //This is a seperator
					PopState();
					mPoints.Add(new Vector3f(mCurrentState.X, mCurrentState.Y, 0f));
					break;
				case ',':
					break;
				case '\\':
					break;
			}
			mPrevCommand = c;
		}

		public void Render() {
			if (Completed) {
				// The array is built once per run; Reset nulls it so a rerun rebuilds it.
				if (mDrawArray == null)
					mDrawArray = mPoints.ToArray();
				ColorF c = new ColorF(0f, 0f, 0f, 1f);
				for (int i = 0; i < mDrawArray.Length - 1; i++) {
					int i2 = i + 1;
					if ((mDrawArray[i].Z >= 0) && (mDrawArray[i2].Z >= 0)) {
						Game.DrawLine(mDrawArray[i], mDrawArray[i2], c, 1f);
					}
				}
			}
		}
	}
}
