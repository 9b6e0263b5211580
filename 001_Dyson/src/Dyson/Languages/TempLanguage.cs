/*
 * Holds a syllable character with growth that fills toward 1, and rules that map one input
 * syllable to a sequence of output syllables.
 */
using System;
using F = System.Single;

namespace Dyson
{
    class Syllable
    {
        public char Value;
        public F Growth;

        public Syllable( Syllable value ) : this( value.Value, value.Growth ) { }
        public Syllable( char value ) : this( value, 0 ) { }
        public Syllable( char value, F growth )
        {
            Value = value;
            Growth = growth;
        }

        /// <summary>
        /// Adds to growth, capped at 1, and returns true only if growth was still below 1 when
        /// called.
        /// </summary>
        public bool Grow( F amount )
        {
            if( Growth < 1 )
            {
                Growth += amount;
                if( Growth > 1 ) Growth = 1;
                return true;
            }
            return false;
        }
    }

    struct GrowthRule
    {
        public Syllable Input;
        public Syllable[] Output;

        public GrowthRule( Syllable input, Syllable[] output )
        {
            Input = input;
            // Copies the array itself, while the Syllable references inside it are shared with the
            // caller.
            Output = new Syllable[output.Length];
            for( int i = 0; i < output.Length; i++ )
            {
                Output[i] = output[i];
            }
        }
    }
}
