/*
 * Interprets the L-system string held by mGrowth as turtle commands. F moves forward by the step
 * length scaled by that syllable's growth, + and - turn by the growth angle, = adds a small tremor
 * turn, and [ and ] save and restore position and heading on a shared stack. RenderGrowth uses
 * this walk to draw tapered black line segments, fading them in at small scales and skipping the
 * rest of a branch after short runs. DestroyGrowth walks the same string from the structure's
 * anchor on its asteroid and emits a particle at each forward step. Headings use sin for X and cos
 * for Y, so angle 0 points along +Y.
 */
namespace ProcGenGame
{
    using System;
    using System.Collections.Generic;
    using SdlDotNet.Core;
    using Jalromex.Core;
    using Tao.OpenGl;
    using Jalromex.Drawing;


    class StructureType1 : Structure
    {
        public StructureType1(ColonyGame game, Vector position, float angle, Asteroid parent, RootNode SurfaceNode)
            : base(game, position, angle, parent, SurfaceNode)
        {
        }

        /// <summary>
        /// The time spent drawing is added to the colony game's ParseTime, in seconds.
        /// </summary>
        protected override void RenderGrowth(Vector position, float angle, float scale)
        {
            // Blend in from transparent based on growth scale
            float alpha = 1.0f;
            float StartBlend = 0.13f;
            float EndBlend = 0.20f;

            // Alpha ramps linearly from 0 at 0.13 to 1 at 0.20, so a scale of 0.165 gives 0.5; at
            // or outside those bounds alpha stays at 1.
            if (scale > StartBlend && scale < EndBlend)
            {
                float scaleWidth = EndBlend - StartBlend;
                float distFromStart = scale - StartBlend;
                float scaled = distFromStart / scaleWidth;
                alpha = scaled;
            }

            PrecisionTimer time = new PrecisionTimer();
            time.Start();

            // Lines get thicker as scale drops: at a scale of 0.5, each F in a run adds 0.2 to the
            // width.
            float LineWidthBase = 0.1f / scale;

            // Can play with this value to vary performance
            int maxlevel = (int)Game.Instance.ColonyGame.Camera.Zoom;

            if (maxlevel < 1) maxlevel = 1;

            // A zoom of 2 gives 6; any run of fewer consecutive F than this triggers the branch
            // skip below.
            int MaxBranchLevel = (int)(Game.Instance.ColonyGame.Camera.Zoom * 2.5f) + 1;
            int MaxBranchDepth = MaxBranchLevel;

            List<Syllable> curState = mGrowth.CurrentState;
            float mDistance = mGrowth.Distance;

            mStack.Clear();

            int NumSyllables = curState.Count;

            Vector curPos = position;

            // The step vector for the current heading, recomputed whenever the heading changes.
            float dx = (float)System.Math.Sin(angle) * mDistance;
            float dy = (float)System.Math.Cos(angle) * mDistance;
            char last = curState[0].Value;
            char next;

            int LastSyllable = 0;

            int Iteration = 0;

            float dA = mGrowth.Angle;

            // Each pass acts on the previous syllable (last), while next looks one ahead, so the
            // final syllable is only ever used as the lookahead.
            for (int i = 1; i < NumSyllables; i++)
            {
                LastSyllable = i - 1;

                next = curState[i].Value;

                switch (last)
                {
                    case 'F':
                        angle += (float)System.Math.Sin(mGrowth.mWaveCounter) * 0.001f; // tremor

                        // Each step is scaled by the syllable's own growth, so an F with growth
                        // 0.5 moves half a step.
                        curPos.X += dx * curState[LastSyllable].Growth;
                        curPos.Y += dy * curState[LastSyllable].Growth;
                        Iteration++;

                        // Consecutive F are merged: only the end of a run draws, as one line whose
                        // width grows with the run length held in Iteration.
                        if (next == 'F') break;

                        ColorF col = new ColorF(0.0f, 0.0f, 0.0f, alpha);

                        // The two widths are 0.2 plus LineWidthBase times the run length, and 0.2
                        // plus LineWidthBase times one less, so the line tapers.
                        Game.DrawLine(position, curPos, col, col, 0.2f + LineWidthBase * Iteration, 0.2f + LineWidthBase * (Iteration - 1));

                        position = curPos;

                        // Since lines can get quite thin at larger drawing distances, exit early if it cannot be seen
                        if (Iteration < MaxBranchDepth)
                        {
                            // Scans forward from the current syllable while counting bracket
                            // depth. At the ] that closes the current branch it restores the saved
                            // state with Peek and stops, leaving i on that ] so the next pass pops
                            // it; everything in between is skipped. With an empty stack CurDepth
                            // is 0, so the scan stops only at the end of the state or where the
                            // depth would go negative.
                            int CurDepth = mStack.Count;
                            int CurDepthBuffer = CurDepth;
                            while (CurDepthBuffer >= CurDepth && i < NumSyllables)
                            {
                                next = curState[i].Value;                              

                                if (next == '[')
                                {
                                    CurDepthBuffer++;
                                }
                                if (next == ']')
                                {
                                    CurDepthBuffer--;

                                    if (CurDepthBuffer < CurDepth && CurDepthBuffer >= 0)
                                    {
                                        position = mStack.Peek();
                                        angle = position.Z;
                                        position.Z = 0.0f;
                                        curPos = position;
                                        break;
                                    }
                                }

                                i++;
                            }
                        }

                        // The run length restarts after each drawn segment.
                        Iteration = 0;
                        break;
                    case '+': // rotate clockwise
                        // Turns are scaled by growth too, so a partly grown + bends less.
                        angle += dA * curState[LastSyllable].Growth;                        

                        dx = (float)System.Math.Sin(angle) * mDistance;
                        dy = (float)System.Math.Cos(angle) * mDistance;
                        break;
                    case '-': // rotate anticlockwise
                        angle -= dA * curState[LastSyllable].Growth;

                        dx = (float)System.Math.Sin(angle) * mDistance;
                        dy = (float)System.Math.Cos(angle) * mDistance;
                        break;
                    case '=':
                        angle += (float)System.Math.Sin(mGrowth.mWaveCounter) * 0.001f; // tremor

                        dx = (float)System.Math.Sin(angle) * mDistance;
                        dy = (float)System.Math.Cos(angle) * mDistance;
                        break;
                    case '[':
                        // The heading is stored in Z of the saved vector; ] restores it from there
                        // and zeroes Z.
                        mStack.Push(new Vector(position.X, position.Y, angle));
                        break;
                    case ']':
                        position = mStack.Pop();
                        angle = position.Z;
                        position.Z = 0.0f;
                        curPos = position;
                        break;
                }

                last = next;
            }

            time.Stop();

            // The duration is taken in microseconds, so dividing by 1,000,000 gives seconds.
            double millis = time.Duration(Precision.Microseconds);
            double secs = millis / 1000000.0f;

            Game.Instance.ColonyGame.ParseTime += secs;
        }      

        protected override void DestroyGrowth()
        {
            // No particles are emitted while the parent asteroid is masked.
            if (mParentAsteroid.Masked) return;

            ColonyGame game = Game.Instance.ColonyGame;

            float scale = game.Camera.Scale;

            // mPolarCoords gives the angle offset from the parent's rotation in X and the distance
            // in Y. The resulting point becomes the structure's Position and the start of the
            // walk.
            Vector parentPos = mParentAsteroid.Position;
            float angle = mParentAsteroid.Rotation + mPolarCoords.X;

            parentPos.X += (float)(Math.Sin(angle) * mPolarCoords.Y);
            parentPos.Y += (float)(Math.Cos(angle) * mPolarCoords.Y);

            Position = parentPos;

            float LineWidthBase = 0.1f / scale;

            // Can play with this value to vary performance
            int maxlevel = (int)Game.Instance.ColonyGame.Camera.Zoom;

            if (maxlevel < 1) maxlevel = 1;

            int MaxBranchLevel = (int)(Game.Instance.ColonyGame.Camera.Zoom * 2.5f) + 1;
            int MaxBranchDepth = MaxBranchLevel;

            List<Syllable> curState = mGrowth.CurrentState;
            float mDistance = mGrowth.Distance;

            mStack.Clear();

            int NumSyllables = curState.Count;

            Vector curPos = parentPos;

            float dx = (float)Math.Sin(angle) * mDistance;
            float dy = (float)Math.Cos(angle) * mDistance;
            char last = curState[0].Value;
            char next;

            int LastSyllable = 0;

            float dA = mGrowth.Angle;

            for (int i = 1; i < NumSyllables; i++)
            {
                LastSyllable = i - 1;

                next = curState[i].Value;

                switch (last)
                {
                    // Every F emits one particle here: there is no run merging or branch skip, and
                    // the heading starts from the anchor angle.
                    case 'F':
                        angle += (float)Math.Sin(mGrowth.mWaveCounter) * 0.001f; // tremor

                        curPos.X += dx * curState[LastSyllable].Growth;
                        curPos.Y += dy * curState[LastSyllable].Growth;

                        ColorF col = new ColorF(0.0f, 0.0f, 0.0f, 1.0f);

                        Vector dVel = new Vector(dx, dy, 0);
                        // Jitter adds up to ±25 on each axis to the velocity along the step
                        // direction; a NextDouble of 0.9 adds 20.
                        dVel.X += 50.0f * (float)(Game.r.NextDouble() - 0.5);
                        dVel.Y += 50.0f * (float)(Game.r.NextDouble() - 0.5);

                        game.Particle(ParticleType.Wing, curPos, dVel, col, col);
                       
                        parentPos = curPos;
                        break;
                    case '+': // rotate clockwise
                        angle += dA * curState[LastSyllable].Growth;

                        dx = (float)Math.Sin(angle) * mDistance;
                        dy = (float)Math.Cos(angle) * mDistance;
                        break;
                    case '-': // rotate anticlockwise
                        angle -= dA * curState[LastSyllable].Growth;

                        dx = (float)Math.Sin(angle) * mDistance;
                        dy = (float)Math.Cos(angle) * mDistance;
                        break;
                    case '=':
                        angle += (float)Math.Sin(mGrowth.mWaveCounter) * 0.001f; // tremor

                        dx = (float)Math.Sin(angle) * mDistance;
                        dy = (float)Math.Cos(angle) * mDistance;
                        break;
                    case '[':
                        mStack.Push(new Vector(parentPos.X, parentPos.Y, angle));
                        break;
                    case ']':
                        parentPos = mStack.Pop();
                        angle = parentPos.Z;
                        parentPos.Z = 0.0f;
                        curPos = parentPos;
                        break;
                }

                last = next;
            }
        }

        /// <summary>
        /// Every StructureType1 shares this stack, and each walk clears it at the start, so walks
        /// must run one at a time.
        /// </summary>
        static Stack<Vector> mStack = new Stack<Vector>();
    }
}
