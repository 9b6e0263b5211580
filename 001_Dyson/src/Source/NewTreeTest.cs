/*
 * Test scene for the tree simulation. It lays trees out in a row, forces a fixed angle and
 * downward gravity on them every frame, and measures how long updating and drawing take. Update
 * and draw times go into 30-slot ring buffers indexed by the shared `framecounter`, and `Render`
 * prints their averages in milliseconds. Pressing Space adds another tree 100 units to the right
 * of the last one.
 */
using System;
using System.Collections.Generic;
using Tao.OpenGl;
using Jalromex;
using Jalromex.Core;
using Jalromex.Debugging;
using Jalromex.Drawing;
using Jalromex.Models;
using Jalromex.UI;
using Jalromex.Maths;
using System.Drawing;


namespace ProcGenGame
{
    class NewTreeTest
    {
        /// <summary>
        /// Ring-buffer slot shared by both timing arrays. Only `Update` advances it, so `Render`
        /// writes its draw time into the slot after the update time it follows.
        /// </summary>
        int framecounter;
        float mAngle = 3.141f;

        /// <summary>
        /// Spawn point for the next tree. `AddTree` moves it 100 units right each time.
        /// </summary>
        Vector3f mTreePos = new Vector3f(450, 500, 0);
        List<Tree> mTrees = new List<Tree>();
        Camera mCamera = new Camera(null);
        /// <summary>
        /// Last 30 update durations in milliseconds, overwritten in a circle.
        /// </summary>
        float[] mTreeTime = new float[30];
        float[] mTreeDrawTime = new float[30];
        public NewTreeTest()
        {
            AddTree();
        }

        private void AddTree()
        {
            mTrees.Add(new TreeSeeder(0, mAngle, mTreePos, 5, true, null));
            mTreePos.X += 100;
        }

        public void Update(float time)
        {
            mCamera.Update(time);

            
            // Replaces the 3.141 starting value with π every frame, so every tree shares one fixed
            // angle.
            mAngle = (float)Math.PI;
            
            foreach (Tree tree in mTrees)
            {
                tree.Angle = mAngle;
            }
            

            // Gravity points along positive Y.
            Vector3f mGravity = new Vector3f(0, .98f, 0);
            foreach (Tree tree in mTrees)
            {
                tree.SetGravity(mGravity);
            }


            PrecisionTimer timer = new PrecisionTimer();

            timer.Start();

            foreach (Tree tree in mTrees)
            {
                tree.Update(time);
            }

            timer.Stop();
            // Converts nanoseconds to milliseconds. For example, 2,500,000 ns becomes 2.5 ms.
            double duration = timer.Duration(Jalromex.Core.PrecisionTimer.Time.Nanoseconds);
            double ms = duration / 1000000;
            mTreeTime[framecounter] = (float)ms;
            framecounter++;
            // Wraps after 30 frames so the oldest sample is overwritten next.
            if (framecounter == mTreeTime.Length) framecounter = 0;

            if (Game.Keys.KeyJustPressed(SdlDotNet.Input.Key.Space))
            {
                AddTree();
            }
        }

        /// <summary>
        /// Recursively walks a tree element's children and pushes each leaf end toward the mouse.
        /// The force has length (0..1 + 0.5) × 2, which falls in [1, 3). It draws a red line from
        /// mouse to leaf and a blue line showing the force scaled by 10.
        /// </summary>
        void ForceToMouse(TreeElement stalk)
        {
            foreach (TreeElement el in stalk.Children)
            {
                if (el.Children.Count == 0)
                {
                    Vector3f mouse = mCamera.GetMouseWorldPos();

                    // The angle runs from the mouse to the leaf end, so negating its cosine and
                    // sine gives a unit vector pointing back toward the mouse.
                    float ang = (float)Math.Atan2(el.End.Y - mouse.Y, el.End.X - mouse.X);

                    Game.DrawLine(mouse, el.End, new ColorF(1, 0, 0), 2);

                    Vector3f f = new Vector3f(-(float)Math.Cos(ang), 
                        -(float)Math.Sin(ang), 0);

                    f *= (float)(Game.GameRandom.NextDouble() + .5) * 2;
                    Game.DrawLine(el.End + f * 10, el.End, new ColorF(0, 0, 1), 2);
                    el.AddForce(f, false);
                }
                else
                {
                    ForceToMouse(el);
                }
            }
        }
        
        public void Render()
        {
            // Background colour given as 0–255 bytes divided into OpenGL's 0–1 range.
            Gl.glClearColor(255/255f, 249/255f, 234/255f, 255/255f);
            Gl.glClear(Gl.GL_COLOR_BUFFER_BIT);
            Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);

            Gl.glViewport(0, 0, Game.Instance.ScreenWidth, Game.Instance.ScreenHeight);

            Gl.glMatrixMode(Gl.GL_MODELVIEW);
            Gl.glLoadIdentity();

            // The projection is pushed before the camera view is applied and popped after the
            // flush. This gives the trees the camera's projection while the text printed
            // afterwards uses the earlier one.
            Gl.glMatrixMode(Gl.GL_PROJECTION);
            Gl.glPushMatrix();
            Gl.glLoadIdentity();
            mCamera.SetView();

            PrecisionTimer timer = new PrecisionTimer();

            timer.Start();

            foreach (Tree tree in mTrees)
            {
                tree.Render(1.0f);
            }

            timer.Stop();
            double duration = timer.Duration(Jalromex.Core.PrecisionTimer.Time.Nanoseconds);
            double ms = duration / 1000000;
            mTreeDrawTime[framecounter] = (float)ms;
            // Batched tree geometry has to be flushed while the camera projection is still in
            // place.
            Batcher.Instance.Flush();
            Gl.glPopMatrix();


            int y = 10;
            Game.Font.PrintString("angle: " + mAngle.ToString("#.#"), 10, y, System.Drawing.Color.Black);
            y += 10;

            float total = 0;
            float totalDraw = 0;
            for (int i = 0; i < mTreeTime.Length; i++)
            {
                total += mTreeTime[i];
                totalDraw += mTreeDrawTime[i];
            }
            // Divides by all 30 slots, including ones not yet filled, so the averages read low for
            // the first 30 frames.
            total /= mTreeTime.Length;
            totalDraw /= mTreeTime.Length;
            Game.Font.PrintString("tree update: " + total.ToString("0.00"), 
                10, y, System.Drawing.Color.Black);
            y += 10;
            Game.Font.PrintString("tree draw: " + totalDraw.ToString("0.00"), 
                10, y, System.Drawing.Color.Black);
            y += 10;

            Batcher.Instance.Flush();
            VectorRenderer.Render();
            
        }
    }
}
