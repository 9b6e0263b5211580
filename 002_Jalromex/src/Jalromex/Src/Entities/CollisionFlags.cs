/*
 * Sixteen collision categories with one bit each, so they combine with |. For example, Type1 |
 * Type3 is 5, and None is 0.
 */
using System;

namespace Jalromex.Entities
{
    [Flags()]
    public enum CollisionFlags
    {
        None = 0,
        Type1 = 1,
        Type2 = 2,
        Type3 = 4,
        Type4 = 8,
        Type5 = 16,
        Type6 = 32,
        Type7 = 64,
        Type8 = 128,
        Type9 = 256,
        Type10 = 512,
        Type11 = 1024,
        Type12 = 2048,
        Type13 = 4096,
        Type14 = 8192,
        Type15 = 16384,
        Type16 = 32768,
    }
}
