/*
 * Keeps an undo/redo history of operations, each grouping one or more actions. Actions build up in
 * a pending Operation between StartNewOperation and EndCurrentOperation, and ending commits a
 * non-empty operation to the undo list. Undo takes the newest operation from the undo list, calls
 * its Undo and moves it to the redo list; Redo does the mirror move. Both do nothing while an
 * operation is pending.
 */
using System;
using System.Collections.Generic;

namespace Jalromex.Editors
{
    internal class ActionManager
    {
        /// <summary>
        /// Calls must alternate with EndCurrentOperation, since a second start while one is pending
        /// throws. The ID goes up on every start, empty ones included, so the third started
        /// operation named "Move" is called "3: Move".
        /// </summary>
        public void StartNewOperation(string name)
        {
            if (mPendingOperation != null)
            {
                throw new Exception("Nested operations are currently unsupported.");
            }

            ++mOperationLevel;
            ++mOperationID;

            mPendingOperation = new Operation(string.Format("{0}: {1}", mOperationID, name));
        }

        public void EndCurrentOperation()
        {
            if (mPendingOperation == null)
            {
                throw new Exception("Trying to end an operation without first starting one.");
            }

            // The level is 1 whenever an operation is pending, so this drop brings it back to 0
            // and the nesting throw below does not fire.
            --mOperationLevel;

            if (mOperationLevel != 0)
            {
                throw new Exception("Nested operations are currently unsupported.");
            }

            // An empty operation is dropped without touching either list, so existing redo history
            // survives.
            if (mPendingOperation.Count == 0)
            {
                mPendingOperation = null;
                return;
            }

            mUndoList.Add(mPendingOperation);
            // Committing new work makes the redo history invalid, so it is discarded.
            mRedoList.Clear();

            mPendingOperation = null;
        }

        public bool OperationPending
        {
            get 
            {
                return mOperationLevel > 0;
            }
        }

        public void AddAction(Action action)
        {
            if (mPendingOperation == null)
            {
                // Outside an operation, a single action is wrapped in its own operation named
                // after the action and committed straight away.
                StartNewOperation(action.GetName());
                mPendingOperation.AddAction(action);
                EndCurrentOperation();
            }
            else
            {
                mPendingOperation.AddAction(action);
            }
        }

        public void Undo()
        {
            if (mPendingOperation != null)
            {
                // Operations cannot be undone while an operation is active.
                return;
            }

            int size = mUndoList.Count;
            if (size <= 0) return;

            // The last element is the most recently committed or redone operation.
            Operation operation = mUndoList[size - 1];
            operation.Undo();

            mRedoList.Add(operation);
            mUndoList.Remove(operation);
        }

        public void Redo()
        {
            if (mPendingOperation != null)
            {
                // Operations cannot be redone while an operation is active.
                return;
            }

            int size = mRedoList.Count;
            if (size <= 0)  return;

            Operation operation = mRedoList[size - 1];
            operation.Redo();
            
            mUndoList.Add(operation);
            mRedoList.Remove(operation);
        }

        public int NumUndoOperations
        {
            get 
            {
                return mUndoList.Count;
            }
        }

        public int NumRedoOperations
        {
            get
            {
                return mRedoList.Count;
            }
        }

        /// <summary>
        /// Index 0 is the oldest entry, and an out-of-range index returns an empty string instead
        /// of throwing.
        /// </summary>
        public String GetUndoOpName(int historylevel)
        {
            if (historylevel < 0 || historylevel >= mUndoList.Count)
                return "";           
            return mUndoList[historylevel].GetName();
        }  
        
        public String GetRedoOpName(int historylevel)
        {
            if (historylevel < 0 || historylevel >= mRedoList.Count)
                return ""; 
            return mRedoList[historylevel].GetName();
        }

        public void Clear()
        {
            mRedoList.Clear();
            mUndoList.Clear();
            // Resetting the counter makes the next operation's name start at 1 again.
            mOperationID = 0;
            mPendingOperation = null;
            mOperationLevel = 0;
        }

        private List<Operation> mUndoList = new List<Operation>();
        private List<Operation> mRedoList = new List<Operation>();
        private int mOperationID = 0;
        private Operation mPendingOperation = null;
        private int mOperationLevel = 0;
    }
}
