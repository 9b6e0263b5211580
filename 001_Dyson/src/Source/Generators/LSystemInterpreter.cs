/*
 * Reads a grammar's generated string one character at a time and hands each character to an
 * overridable Interpret hook, which is empty here, so a subclass supplies the meaning of each
 * symbol. Progress through the string is kept between calls, so the work can be spread over many
 * Iterate calls. A stack of Datablock states lets a subclass save and restore the current state
 * around nested symbols. Reset reloads the string and clears progress, stack and state, and the
 * constructor calls it.
 */
using System.Collections.Generic;
using Jalromex;
using Jalromex.Maths;
using Jalromex.Drawing;
using Jalromex.Core;
using Tao.OpenGl;

namespace Dyson.Generation {
	public class LSystemInterpreter : Generator {
		private LSystem         mSystem;

		private string          mCode = "";
		private int             mCodeLength;

		private int             mProgress = 0;

		private Stack<Datablock> mStack = new Stack<Datablock>();
		protected Datablock		mCurrentState = new Datablock();

		/// <summary>
		/// The length of the system's result is passed to the base generator along with the display
		/// name.
		/// </summary>
		public LSystemInterpreter(LSystem system) : base(system.Result.Length, "L-System Intepreter") {
			mSystem = system;

			Reset();
		}

		public virtual void Reset() {
			// The string is read again from the system, so a Reset after the system's result
			// changes picks up the new string.
			mCode = mSystem.Result;
			mCodeLength = mCode.Length;
			mProgress = 0;
			mStack.Clear();

			ResetCurrentState();
		}

		protected virtual void ResetCurrentState() {
			mCurrentState = new Datablock();

			mCurrentState.X = 0;
			mCurrentState.Y = 0;
			mCurrentState.Angle = 0.0f;
			mCurrentState.Distance = 0;			
		}

		public override bool Iterate() {
			// One character is interpreted per call before the base generator's own iteration
			// runs.
			ProcessSystem(1);

			return base.Iterate();
		}

		public void ProcessSystem(int iterations) {
			// Clamps the count so reading never runs past the end of the string: with length 10,
			// progress 8 and a request for 5, only 2 characters are read. Once progress reaches
			// the end, the count becomes 0 and nothing is read.
			if (mProgress + iterations >= mCodeLength) iterations = mCodeLength - mProgress;

			int i;

			for (i = 0; i < iterations; i++) {
				Interpret(mCode[mProgress + i]);
			}

			mProgress += i;
		}
		
		protected virtual void Interpret(char c) {
		}

		protected void PushState() {
			mStack.Push(mCurrentState);
		}

		/// <summary>
		/// Stack&lt;T&gt;.Pop throws InvalidOperationException when the stack is empty, so each pop
		/// must follow a matching PushState.
		/// </summary>
		protected void PopState() {
			mCurrentState = mStack.Pop();
		}
	}
}
