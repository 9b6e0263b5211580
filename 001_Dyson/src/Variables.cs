/*
 * Kinds of value a variable can hold: none, string, int or float.
 */
using System;

namespace ProcGenGame
{
    public enum VarValType
    {
        None,
        String,
        Int,
        Float
    }
}
