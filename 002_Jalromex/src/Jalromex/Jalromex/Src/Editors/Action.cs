/*
 * An undoable editor operation: Do applies it, Undo reverses it, Redo reapplies it.
 */
using System;

namespace Jalromex.Editors
{
    interface Action
    {
        string GetName();
        void Do();
        void Undo();
        void Redo();
    }
}
