/*
 * Walks the string an L-system produced, one character at a time, and hands each character to the
 * overridable Interpret hook, which does nothing here. Subclasses keep their drawing state in
 * mCurrentState and can save and restore it with PushState and PopState. The constructor passes
 * the code length to the base Generator and calls Reset. Each Iterate call advances exactly one
 * character before deferring to the base Iterate.
 */
using System.Collections.Generic;

namespace ProcGenGame.Generation
{
    public class LSystemInterpreter : Generator
    {
        private LSystem mSystem = null;
        private Stack<Datablock> mStack = new Stack<Datablock>();
        protected Datablock mCurrentState = default(Datablock);
        private string mCode = "";
        private int mCodeLength = 0;
        private int mProgress = 0;

        public LSystemInterpreter(LSystem system)
            : base (system.Result.Length, "L-System Intepreter")
        {
            mSystem = system;
            Reset();
        }

        public virtual void Reset()
        {
            // The code is re-read from the system on every Reset, so a changed Result is picked up
            // here.
            mCode = mSystem.Result;
            mCodeLength = mCode.Length;
            mProgress = 0;
            mStack.Clear();
            ResetCurrentState();
        }

        protected virtual void ResetCurrentState()
        {
            mCurrentState = default(Datablock);
            mCurrentState.X = 0;
            mCurrentState.Y = 0;
            mCurrentState.Angle = 0;
            mCurrentState.Distance = 0;
        }

        public override  bool Iterate()
        {
            ProcessSystem(1);
            return base.Iterate();
        }

        public void ProcessSystem(int iterations)
        {
            // Clamps the batch to what is left; e.g. length 10, progress 8, a request of 5 runs
            // only 2 characters and leaves progress at 10.
            if (mProgress + iterations >= mCodeLength)
                iterations = mCodeLength - mProgress;

            int i = 0;
            for (; i < iterations; i++)
            {
                Interpret(mCode[mProgress + i]);
            }
            mProgress += i;
        }

        protected virtual void Interpret(char c)
        {
        }

        protected void PushState()
        {
            mStack.Push(mCurrentState);
        }

        protected void PopState()
        {
            // Stack<T>.Pop throws on an empty stack, so every pop needs an earlier matching push.
            mCurrentState = mStack.Pop();
        }
    }
}
