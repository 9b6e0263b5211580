/*
 * Extends System.Random with helpers for floats in a range, random vectors and colors, booleans,
 * directions, and picks from lists. Every helper draws from the same inherited generator, so a
 * seeded instance yields a repeatable sequence.
 */
#region

using System;
using System.Collections.Generic;
using Jalromex.AI;
using Jalromex.Maths;

#endregion

namespace Jalromex.Core {
    public class WwRandom : Random {

        public WwRandom() { }
        public WwRandom(int seed) : base(seed) {}

        public float RandomInRange(float min, float max) {
            // NextDouble is in [0, 1), so the result runs from min up toward max. For example, min
            // 2, max 5 and a draw of 0.5 give 3.5.
            return ((float)NextDouble() * (max - min)) + min;
        }

        public Vector2f RandomVector2(float magnitude) {
            // Each component is drawn independently in [-1, 1) and not normalized, so the length
            // can reach about magnitude times the square root of 2.
            Vector2f ret = new Vector2f(RandomInRange(-1f, 1f), RandomInRange(-1f, 1f));
            ret *= magnitude;
            return ret;
        }

        public Vector3f RandomVector3(float magnitude) {
            Vector3f ret = new Vector3f(RandomInRange(-1f, 1f), RandomInRange(-1f, 1f), RandomInRange(-1f, 1f));
            ret *= magnitude;
            return ret;
        }

        public bool RandomBool() {
            return RandomBool(0.5f);
        }

        public bool RandomBool(float probabilityOfTrue) {
            // RandomFloat is never negative, so a probability of 0 or less never returns true.
            return RandomFloat() < probabilityOfTrue;
        }

        public float RandomFloat() {
            return (float)NextDouble();
        }

        public Direction RandomDirection() {
            // Casts 0 to 3 straight to the enum.
            return (Direction)Next(4);
        }

        public Direction RandomLeftRight() {
            return (NextDouble() > .5) ? Direction.RIGHT : Direction.LEFT;
        }

        public ColorF RandomColorF() {
            return new ColorF(RandomFloat(), RandomFloat(), RandomFloat(), 1);
        }

        public T PickFromList<T>(List<T> list, bool remove) {
            
            // An empty list returns default(T), which is null for reference types, and the list is
            // left unchanged.
            if (list.Count == 0) {
                return default(T);
            }

            // This shortcut consumes no random number, so it does not advance a seeded sequence.
            if (list.Count == 1) {
                T ret = list[0];
                if (remove) {
                    list.Clear();
                }
                return ret;
            }

            int pick = Next(list.Count);
            T item = list[pick];
            if (remove) {
                list.RemoveAt(pick);
            }
            return item;
        }

        public T RoulettePickFromList<T>(List<T> list, bool remove) where T : IWeightedItem {
            // The wheel's slice values are list indices, so the spin result indexes back into
            // list.
            RouletteWheel<int> wheel = new RouletteWheel<int>(this);

            for (int i = 0; i < list.Count; i++) {
                T item = list[i];
                float weight = item.GetWeight();
                // Items with zero or negative weight are left off the wheel and can never be
                // picked.
                if (weight > 0) {
                    wheel.AddSlice(i, weight);
                }
            }

            if (wheel.NumSlices() == 0) {
                return default(T);
            }

            int pick = wheel.Spin();
            T picked = list[pick];

            if (remove) {
                list.RemoveAt(pick);
            }

            return picked;
        }
    }
}
