using Jalromex.Maths;
using Tao.OpenGl;
using Jalromex.Core;

namespace Dyson
{
	class TreeDefense : Tree
	{
		TreeBaseStalkDefense mBaseStalk;
		public override TreeElement Base { get { return mBaseStalk; } }
		public TreeBranchDefense BaseStalk { get { return mBaseStalk; } }
		
		public TreeDefense(int seed, float angle, Vector3f pos, float totalTime, Asteroid a):
			base(seed, angle, pos, totalTime, a)
		{
			// The defense tree only has a base stalk, we dont want it to be filled with the entire totalTime.
			// Just put it in at the first couple of seconds
			int numStages = 5;
			// Growth time is split over the later stages after the first 5 seconds. A totalTime of
			// 25 gives (25-5)/4 = 5 seconds per stage, and a totalTime below 5 gives a negative
			// time.
			float childTime = (totalTime - 5.0f)/((float)numStages-1.0f);
			mBaseStalk = new TreeBaseStalkDefense(this, r, 0.0f, 35.0f, 2.0f, childTime, pos);
			// Growth stops after numStages stages.
			mBaseStalk.MaxAge = numStages;
			mBaseStalk.CurrentAngle = mAngle;
		}
		
		public override void Update (float time)
		{
			base.Update (time);
			// The stalk follows the tree's angle and position after the base update.
			mBaseStalk.Update(time, mAngle, mPosition);
		}
		

		public override void Render (float scale)
		{
			mBaseStalk.Render (scale);
			base.Render (scale);
		}
		
		/// <summary>
		/// Accelerate the tree in alignment with this vector.
		/// </summary>
		/// <param name="v">
		/// A <see cref="Vector3f"/>
		/// </param>
		public override void SetGravity(Vector3f v)
		{
			// Gravity acts only on the base stalk, because it is the tree's only element.
			mBaseStalk.AddForce(v, true);
		}
		
		/// <summary>
		/// Perturb the base stalk by twisting it randomly at velocity 3
		/// </summary>
		public override void PerturbBase()
		{
			float vel = 3.0f;
			// Each velocity component lies in [-1.5, 1.5).
			float velX = ((float)Game.GameRandom.NextDouble()-0.5f)*vel;
			float velY = ((float)Game.GameRandom.NextDouble()-0.5f)*vel;
			mBaseStalk.AddForce(new Vector3f(velX, velY, 0.0f), false);
		}
		
		public override void Expand (float nextDuration)
		{
			mBaseStalk.Expand(nextDuration);
		}
	}
}
