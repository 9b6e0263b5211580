/*
 * Walks an L-system string as a 2D turtle and records a polyline of visited positions, which
 * Render draws once interpretation has completed. Branch pushes and pops insert break markers with
 * a Z of -1.
 */
using System;
using System.Collections.Generic;
using Jalromex.Maths;
using Jalromex.Core;
using Jalromex.Debugging;

namespace Dyson.Generation
{
	class TestInterpreter : LSystemInterpreter
	{
		Vector3f [] mDrawArray = null;
		List<Vector3f> mPoints = new List<Vector3f>();
		char mPrevCommand = ' ';
		public TestInterpreter(LSystem system)
		: base(system)
		{
		}

		public override void Reset()
		{
			base.Reset();
			mCompleted = false;
			mSteps = 0;
			mPrevCommand = ' ';
			mDrawArray = null;
			mPoints.Clear();
			// The first point is wherever the turtle stands after the base reset, so the first F
			// segment starts there.
			mPoints.Add(new Vector3f(mCurrentState.X, mCurrentState.Y, 0));
		}

		protected override void ResetCurrentState()
		{
			base.ResetCurrentState();
			mCurrentState.X = 400;
			mCurrentState.Y = 450;
			mCurrentState.Angle = (float)Math.PI;
			mCurrentState.Distance = 2;
		}

		protected override void Interpret(char c)
		{

			switch (c)
			{
				case 'F':
					// Moves Distance along Angle; from the starting state (400, 450), angle pi and
					// distance 2, one F lands at about (398, 450).
					mCurrentState.X += (float)(Math.Cos(mCurrentState.Angle) * mCurrentState.Distance);
					mCurrentState.Y += (float)(Math.Sin(mCurrentState.Angle) * mCurrentState.Distance);

					// Consecutive F moves with no turn between them lie on one straight line, so
					// the last point is moved instead of a new one being added.
					if (mPrevCommand == 'F')
						mPoints[mPoints.Count - 1] = new Vector3f(mCurrentState.X, mCurrentState.Y, 0);
					else
						mPoints.Add(new Vector3f(mCurrentState.X, mCurrentState.Y, 0));
					break;
				case '+':
					mCurrentState.Angle += 0.6f;
					break;
				case '-':
					mCurrentState.Angle -= 0.6f;
					break;
				case '[':
					mPoints.Add(new Vector3f(0, 0, -1));
					PushState();
					mPoints.Add(new Vector3f(mCurrentState.X, mCurrentState.Y, 0));
					break;
				case ']':
					mPoints.Add(new Vector3f(0, 0, -1));
					PopState();
					mPoints.Add(new Vector3f(mCurrentState.X, mCurrentState.Y, 0));
					break;
				case ',':
					break;
				case '\\':
					break;
				
				default: break;
			}

			mPrevCommand = c;
		}

		public void Render()
		{
			if (Completed)
			{
				if (mDrawArray == null)
					mDrawArray = mPoints.ToArray();
				ColorF col = new ColorF(0, 0, 0, 1);
				for (int i = 0; i < mDrawArray.Length - 1; i ++)
				{
					int j = i + 1;
					// Any segment touching a Z of -1 marker is skipped, which breaks the polyline
					// at every bracket so no line joins a branch tip to the restored position.
					if (mDrawArray[i].Z >=0 && mDrawArray[j].Z >= 0)
						Game.DrawLine(mDrawArray[i], mDrawArray[j], col, 1);
				}
			}
		}
	}
}
