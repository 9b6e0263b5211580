/*
 * A test scene that grows trees from seeders under fixed gravity and a fixed angle, times each
 * frame's tree update and draw, and prints 30-frame averages. TreeBaseStalk is a branch whose
 * growth time is replaced by the next duration each time it finishes growing. Update runs before
 * Render each frame, and it advances the frame counter that both timing buffers index.
 */
using System;
using System.Collections.Generic;
using Jalromex.Maths;
using Jalromex.Drawing;
using Jalromex.Core;

namespace Dyson
{
	class TreeBaseStalk : TreeBranch
	{
		public TreeBaseStalk(Tree tree, Random r, float angleOffset, float targetLength, float targetThickness, float growthTime, Vector3f position, bool leaves)
			: base(tree, r, angleOffset, targetLength, targetThickness, 5, position, leaves)
		{
		}

		public override void OnFinishedGrowing(float nextDuration)
		{
			// Stored before the base call, so the base handler already sees the new duration.
			mGrowthTime = nextDuration;

			base.OnFinishedGrowing(nextDuration);
		}
	}

	class NewTreeTest
	{
		int framecounter = 0;
		float mAngle = 3.141f;
		Vector3f mTreePos = new Vector3f(450, 500, 0);
		List<Tree> mTrees = new List<Tree>();
		/// <summary>
		/// Ring buffers of per-frame milliseconds; the averages divide by the full length, so they
		/// read low until 30 frames have been recorded.
		/// </summary>
		float[] mTreeTime = new float[30];
		float[] mTreeDrawTime = new float[30];
		Camera mCamera = new Camera(null);
		
		public NewTreeTest()
		{
			AddTree();
		}

		void AddTree()
		{
			mTrees.Add(new TreeSeeder(0, mAngle, mTreePos, 5f, true,null));
			// Each new tree is placed 100 units right of the previous one: 450, 550, 650 and so
			// on.
			mTreePos.X += 100;
		}

		public void Update(float time)
		{
			mCamera.Update(time);
			mAngle = (float)Math.PI;

			foreach (Tree t in mTrees)
				t.Angle = mAngle;

			Vector3f g = new Vector3f(0, 0.98f, 0);
			foreach (Tree t in mTrees)
				t.SetGravity(g);

			PrecisionTimer pt = new PrecisionTimer();
			pt.Start();
			foreach (Tree t in mTrees)
			{
				t.Update(time);
			}
			pt.Stop();
			double d = pt.Duration(PrecisionTimer.Scale.NanoSeconds);
			double ms = d / 1000000.0;
			mTreeTime[framecounter] = (float)ms;
			framecounter++;
			// Wraps at 30 so the oldest sample is overwritten.
			if (framecounter == mTreeTime.Length)
				framecounter = 0;

			if (Game.Keys.KeyJustPressed(SdlDotNet.Input.Key.Space))
				AddTree();
		}

		void ForceToMouse(TreeElement stalk)
		{
			foreach (TreeElement t in stalk.Children)
			{
				// Only tips, elements without children, get a force; inner elements are recursed
				// into.
				if (t.Children.Count == 0)
				{
					Vector3f mousePos = mCamera.GetMouseWorldPos();

					float mouseAngle = (float)Math.Atan2(t.End.Y - mousePos.Y, t.End.X - mousePos.X);
					Game.DrawLine(mousePos, t.End, new ColorF(1, 0, 0, 1), 2);
					// Negating the cosine and sine of the mouse-to-tip angle gives a unit vector
					// from the tip toward the mouse, which is then scaled by a random factor in
					// [1, 3).
					Vector3f dir = new Vector3f(-(float)Math.Cos(mouseAngle), -(float)Math.Sin(mouseAngle), 0);

					dir *= ((float)Game.GameRandom.NextDouble() + 0.5f) * 2;

					Game.DrawLine(t.End + dir * 10, t.End, new ColorF(0, 0, 1, 1), 2);
					t.AddForce(dir, false);

				}
				else
					ForceToMouse(t);
			}
		}

		public void Render()
		{
			ColorF back = Game.Instance.BackdropColour;
			Tao.OpenGl.Gl.glClearColor(back.R, back.G, back.B, 1);
			Tao.OpenGl.Gl.glClear(Tao.OpenGl.Gl.GL_COLOR_BUFFER_BIT | Tao.OpenGl.Gl.GL_DEPTH_BUFFER_BIT);

			// alpha blending parameters
			Tao.OpenGl.Gl.glBlendFunc(Tao.OpenGl.Gl.GL_SRC_ALPHA, Tao.OpenGl.Gl.GL_ONE_MINUS_SRC_ALPHA);

			// just work in the full screen as default
			Tao.OpenGl.Gl.glViewport(0, 0, Game.Instance.ScreenWidth, Game.Instance.ScreenHeight);


			/////// Projection Matrix setup /////
			Tao.OpenGl.Gl.glMatrixMode(Tao.OpenGl.Gl.GL_MODELVIEW);
			Tao.OpenGl.Gl.glLoadIdentity();
			Tao.OpenGl.Gl.glMatrixMode(Tao.OpenGl.Gl.GL_PROJECTION);
			Tao.OpenGl.Gl.glPushMatrix();
			Tao.OpenGl.Gl.glLoadIdentity();
			mCamera.SetView();

			PrecisionTimer pt = new PrecisionTimer();
			pt.Start();
			foreach (Tree t in mTrees)
				t.Render(1);
			pt.Stop();
			double d = pt.Duration(PrecisionTimer.Scale.NanoSeconds);
			double ms = d / 1000000.0;

			// Written at the index Update already advanced, so each draw time shares a slot with
			// the next frame's update time.
			mTreeDrawTime[framecounter] = (float)ms;

			// Flushed before the projection matrix is popped, so the trees are drawn under the
			// camera view.
			Batcher.Instance.Flush();

			Tao.OpenGl.Gl.glPopMatrix();

			int ypos = 10;
			Game.Font.PrintString("angle: " + mAngle.ToString("#.#"), 10, ypos, System.Drawing.Color.Black);
			ypos += 10;
			float avg = 0;
			float avgdraw = 0;
			for (int i = 0; i < mTreeTime.Length; i ++)
			{
				avg += mTreeTime[i];
				avgdraw += mTreeDrawTime[i];
			}
			avg /= mTreeTime.Length;
			avgdraw/= mTreeDrawTime.Length;
			Game.Font.PrintString("tree update: " + avg.ToString("0.00"), 10, ypos, System.Drawing.Color.Black);
			ypos += 10;
			Game.Font.PrintString("tree draw: " + avgdraw.ToString("0.00"), 10, ypos, System.Drawing.Color.Black);
			ypos += 10;

			Batcher.Instance.Flush();
			Jalromex.Debugging.VectorRenderer.Render();

		}
	}
}
