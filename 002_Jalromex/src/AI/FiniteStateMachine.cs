using System;
using System.Collections.Generic;

namespace Jalromex.AI
{
    //An exception that is thrown when a NULL state pointer is involved
    //with the finite state machine
    public class NullFSMStateException : Exception
    {
        public NullFSMStateException()
            : base()
        {
        }
    }

    //A named state of a finite state machine. Update returns the name of
    //the state to move to (its own name to stay); HandleEvent returns the
    //name of the state to move to, or "" to stay.
    public abstract class FiniteState
    {
        private string mName;

        public FiniteState(string name)
        {
            mName = name;
        }

        public string Name
        {
            get { return mName; }
        }

        public virtual string Update(float TimeInterval)
        {
            return mName;
        }

        public virtual void onEnter()
        {
        }

        public virtual void onExit()
        {
        }

        public virtual void Reset()
        {
        }

        public virtual string HandleEvent(string eventName)
        {
            return "";
        }
    }

    //Represents a normal finite state machine for an agent.
    //Does not support concurrent states at this time.
    public class FiniteStateMachine
    {
        private  Dictionary<string, FiniteState> mStates = 
                        new Dictionary<string, FiniteState>();
        private FiniteState mCurrentState = null;

        public FiniteStateMachine()
        {
        }

        public void Update(float TimeInterval)
        {
            // Nothing happens until a Transition, or a Reset with a name, sets a current state.
            if (mCurrentState != null)
            {
                // A state stays by returning its own name. Any other name goes to Transition,
                // which throws for a name that was never added.
                string Event = mCurrentState.Update(TimeInterval);
                if (Event != mCurrentState.Name)
                {
                    Transition(Event);
                }
            }
        }

        public bool CheckStateExists(string stateName)
        {
            return mStates.ContainsKey(stateName);
        }

        //Causes a state to transition the current state.
        //onEnter and onExit functions are dispatched here for
        //concurrent states
        public void Transition(string stateName)
        {
            // onExit runs before the lookup. An unknown name still exits the current state, leaves
            // it current, and then throws NullFSMStateException. A name equal to the current one
            // exits and re-enters that same state.
            if (mCurrentState != null)
                mCurrentState.onExit();

            FiniteState state;
            bool ret = mStates.TryGetValue(stateName, out state);
            if (ret)
            {
                mCurrentState = state;
            }
            else
            {
                throw new NullFSMStateException();
            }
            mCurrentState.onEnter();
        }

        //Adds a given state to the machine
        public void AddState(FiniteState newState)
        {
            // A duplicate name makes Dictionary.Add throw ArgumentException, and a null state
            // throws when Name is read. Each added state is reset once here.
            mStates.Add(newState.Name, newState);
            newState.Reset();
        }

        //Doesn't add NULL states to the finite state machine
        public void AddStateIgnoreNull(FiniteState newState)
        {
            if (newState != null)
                AddState(newState);
        }

        //Resets the state machine to the given starting state, or if none given
        //it will manually reset the current state
        public void Reset(string initialState)
        {
            //Reset all states
            foreach (KeyValuePair<string, FiniteState> state in mStates)
            {
                // Every state is reset, the current one included. With "" no Transition follows,
                // so no onExit or onEnter runs.
                state.Value.Reset();
            }

            //Reset current state
            if (initialState != "")
                Transition(initialState);
        }

        //Gets the name of the current state
        public string GetCurrentStateName()
        {
            // Empty before any state has been entered.
            return (mCurrentState != null) ? mCurrentState.Name : "";
        }
        public FiniteState GetCurrentState()
        {
            return mCurrentState;
        }

        //Asks the current state to handle an event with the given name
        public void Event(string eventName)
        {
            if (mCurrentState != null)
            {
                string newEvent = mCurrentState.HandleEvent(eventName);
                // For HandleEvent, "" means stay. Any other name goes through Transition with
                // onExit and onEnter, even the current state's own name.
                if (newEvent != "")
                {
                    Transition(newEvent);
                }
            }
        }
    }
}
