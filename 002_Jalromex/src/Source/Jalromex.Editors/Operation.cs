/*
 * A named group of editor actions that is undone and redone as one step.
 */
using System;
using System.Collections.Generic;

namespace Jalromex.Editors
{
    internal class Operation
    {
        public Operation(string name)
        {
            mName = name;
        }

        public int Count
        {
            get
            {
                return mActions.Count;
            }
        }

        public string GetName()
        {
            return mName;
        }

        public void AddAction(Action action)
        {
            // Runs the action before recording it, so an action whose Do throws is never added.
            action.Do();
            mActions.Add(action);
        }

        public void Undo()
        {
            // Runs in reverse, so each action is undone after the ones that came after it.
            for (int i = mActions.Count - 1; i >= 0; --i)
            {
                mActions[i].Undo();
            }
        }

        public void Redo()
        {
            // Replays in the original order, using Redo rather than Do.
            foreach (Action action in mActions)
            {
                action.Redo();
            }
        }

        private string mName;
        private List<Action> mActions = new List<Action>();
    }
}
