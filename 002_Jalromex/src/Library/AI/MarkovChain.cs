using System;
using System.Collections.Generic;
using Jalromex;
using Jalromex.Core;

namespace Jalromex.AI
{
    /// <summary>
    /// Thrown when a pattern is requested from a table that has recorded nothing.
    /// </summary>
    class MarkovChainException : Exception
    {
        public MarkovChainException(string text)
            : base(text)
        {
        }
    }

    /// <summary>
    /// Stores the number of occurances for a single element type pattern.
    /// </summary>
    /// <typeparam name="ELEMENT"></typeparam>
    class OccuranceTableRow<ELEMENT> where ELEMENT : IComparable<ELEMENT>
    {
        private RouletteWheel<ELEMENT> mRW;
        int mNumPatterns = 0;

        /// <summary>
        /// A single Row in the Occurance Table.
        /// </summary>
        /// <param name="rng">RNG source. Used to spin the Roulette Wheel</param>
        public OccuranceTableRow( WwRandom rng )
        {
            mRW = new RouletteWheel<ELEMENT>( rng );
        }

        /// <summary>
        /// Adds an element to the occurance table
        /// </summary>
        /// <param name="el">new element</param>
        public void Add( ELEMENT el )
        {
            // Each Add grows el's slice by one, so a slice's weight is the number of times el was
            // added. For example, adds a, a, b give a weight 2 and b weight 1.
            mRW.AddOrGrowSlice( el, 1.0f );
            // Counts every Add, repeats included. PickRandomPattern weights this row's pattern by
            // this count.
            ++mNumPatterns;
        }

        /// <summary>
        /// Randomly gets an element from the occurance table, with a probability
        /// corresponding to the frequency that each element appears in the table.
        /// </summary>
        /// <returns></returns>
        public ELEMENT Get()
        {
            return mRW.Spin();
        }

        public int NumPatterns { get { return mNumPatterns; } }

        public override string ToString()
        {
            return mRW.ToString();
        }
    }


    /// <summary>
    /// Stores a pattern of Markov chain elements.
    /// </summary>
    /// <typeparam name="ELEMENT"></typeparam>
    class Pattern<ELEMENT> where ELEMENT : IComparable<ELEMENT>
    {
        private List<ELEMENT> mList;
        public List<ELEMENT> List { get { return mList; } }

        /// <summary>
        /// Creates a pattern with a copy of the specified list of elements.
        /// </summary>
        /// <param name="list"></param>
        public Pattern(List<ELEMENT> list)
        {
            mList = new List<ELEMENT>( list );
        }

        /// <summary>
        /// XOR of the element hashes, so equal patterns always hash equal, as the Dictionary needs.
        /// The hash ignores order: &lt;a, b&gt; and &lt;b, a&gt; collide, and Equals tells them
        /// apart. A repeated pair cancels: &lt;a, a&gt; hashes to 0, the same as an empty pattern.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = 0;
            for (int i = 0; i < List.Count; ++i)
            {
                if (i == 0)
                {
                    hash = List[0].GetHashCode();
                }
                else
                {
                    hash = hash ^ List[i].GetHashCode();
                }
            }
            return hash;
        }

        /// <summary>
        /// A string representation of all of the elements in the pattern.
        /// For debugging use.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            if (List.Count > 0)
            {
                string s = "<";
                for (int i = 0; i < List.Count; ++i)
                {
                    s += List[i].ToString();
                    if (i < List.Count - 1)
                    {
                        s += ", ";
                    }
                }
                s += ">";
                return s;
            }
            else
            {
                return "<empty>";
            }
        }

        /// <summary>
        /// Checks every element within the pattern. Implements the CLR Object.Equals
        /// method.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            // Compares element by element in order. A null or a different type gives false.
            if (obj is Pattern<ELEMENT>)
            {
                Pattern<ELEMENT> p = (Pattern<ELEMENT>)obj;

                if (List.Count == p.List.Count)
                {
                    for (int i = 0; i < List.Count; ++i)
                    {
                        if (!List[i].Equals(p.List[i]))
                        {
                            return false;
                        }
                    }
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Calls lhs.Equals, so the left operand must not be null.
        /// </summary>
        public static bool operator ==(Pattern<ELEMENT> lhs, Pattern<ELEMENT> rhs)
        {
            return lhs.Equals(rhs);
        }

        public static bool operator !=(Pattern<ELEMENT> lhs, Pattern<ELEMENT> rhs)
        {
            return !lhs.Equals(rhs);
        }
    }


    /// <summary>
    /// Represents a currently trained Markov Chain generator. The order of the markov
    /// chain is the number of elements we look at to generate the next element.
    /// </summary>
    /// <typeparam name="ELEMENT"></typeparam>
    class OccuranceTable<ELEMENT> where ELEMENT : IComparable<ELEMENT>
    {
        /// <summary>
        /// The table of probabilities of a random Element in the chain occuring
        /// given a sequence of Elements.
        /// </summary>
        private Dictionary<Pattern<ELEMENT>, OccuranceTableRow<ELEMENT>> mTable;
        private WwRandom mRNG;
        private int mNumPatternsRecorded;
        /// <summary>
        /// Every key is expected to hold exactly this many elements.
        /// </summary>
        private int mOrder;

        /// <summary>
        /// A Markov chain like generator with a certain number of observations
        /// and a generation table. Used to generate random patterns informed 
        /// by a corpus of inputs.
        /// </summary>
        /// <param name="rng">RNG source. Used to pick random PATTERNS, and to spin the Roulette Wheel for weighted element observations in each PATTERN</param>
        /// <param name="order">How many elements to look at to pick each next element</param>
        public OccuranceTable(WwRandom rng, int order)
        {
            mOrder = order;
            mRNG = rng;
            mTable = new Dictionary<Pattern<ELEMENT>, OccuranceTableRow<ELEMENT>>();
            mNumPatternsRecorded = 0;
        }

        /// <summary>
        /// registers a new pattern for a chain so that markov chains can be
        /// generated based on known patterns.
        /// </summary>
        /// <param name="pattern"></param>
        public void RecordPattern(List<ELEMENT> pattern, ELEMENT next)
        {
            OccuranceTableRow<ELEMENT> row;
            // The key is a Pattern that copies the list, so later changes to the caller's list do
            // not alter stored keys.
            if (!mTable.TryGetValue(new Pattern<ELEMENT>(pattern), out row))
            {
                row = new OccuranceTableRow<ELEMENT>(mRNG);
                mTable.Add(new Pattern<ELEMENT>(pattern), row);
            }
            row.Add(next);
            // Stays equal to the sum of NumPatterns over all rows. PickRandomPattern relies on
            // that total.
            mNumPatternsRecorded++;
        }

        /// <summary>
        /// checks if any of the recorded patterns has a length other than
        /// the order length we're using.
        /// </summary>
        public void CheckAllPatternsHaveCorrectLength()
        {
            foreach (KeyValuePair<Pattern<ELEMENT>, OccuranceTableRow<ELEMENT>> p in mTable)
            {
                // Only reports mismatches through DebugDump. It does not throw or remove the key.
                if (!(p.Key.List.Count == mOrder))
                {
                    DebugDump();
                }
            }
        }

        /// <summary>
        /// Picks a key with probability proportional to how often it was recorded. Dictionary order
        /// does not matter, because each key covers a range as wide as its count. For example,
        /// counts 3 and 1 give a total of 4: num 2.5 becomes -0.5 on the first key, while num 3.5
        /// becomes 0.5 and then -0.5, picking the second. Returns a copy, so callers can extend it
        /// without touching the key.
        /// </summary>
        public List<ELEMENT> PickRandomPattern()
        {
            double num = mRNG.NextDouble() * mNumPatternsRecorded;

            //Determine the bucket in which the random number falls, by subtracting 
            //the number of observations from the random number until we come to the
            //last bucket or the bucket's value no longer exceeds the random number.
            foreach (KeyValuePair<Pattern<ELEMENT>, OccuranceTableRow<ELEMENT>> p in mTable)
            {
                num -= p.Value.NumPatterns;
                if (num <= 0)
                {
                    return new List<ELEMENT>(p.Key.List);
                }
            }
            // Reached only when the table is empty. Otherwise the counts sum to more than num, and
            // some key returns.
            throw new MarkovChainException("Empty table?");
        }

        /// <summary>
        /// given a pattern, generate an output element based on the probability
        /// that the element was observed in the passed-in pattern.
        /// </summary>
        /// <param name="pattern"></param>
        /// <param name="next"></param>
        /// <returns></returns>
        public bool GetNextElement(List<ELEMENT> pattern, out ELEMENT next)
        {
            OccuranceTableRow<ELEMENT> row;
            if (mTable.TryGetValue(new Pattern<ELEMENT>(pattern), out row))
            {
                next = row.Get();
                return true;
            }
            else
            {
                next = default(ELEMENT);
                return false;
            }
        }

        public void DebugDump()
        {
            foreach (KeyValuePair<Pattern<ELEMENT>, OccuranceTableRow<ELEMENT>> p in mTable)
            {
            }
        }
    }


    /// <summary>
    /// A Markov chain word generator. For example, train this Markov Chain
    /// with every english word to learn some patterns of letters...generate() then generates
    /// English Syllables by analyzing all patterns of letters found in english words.
    /// 
    /// Also generates words.
    /// </summary>
    public class MarkovChain<ELEMENT> where ELEMENT : IComparable<ELEMENT>
    {
        private WwRandom mRNG;
        private int mOrder;
        private OccuranceTable<ELEMENT> mElementOccuranceTable;

        private int Order { get { return mOrder; } }

        /// <summary>
        /// Generates new outputs after learning from input
        /// patterns.
        /// </summary>
        /// <param name="order">How many elements to look at in any
        /// given input element sequence.</param>
        /// <param name="rng">Host application's random number generator.</param>
        public MarkovChain(int order, WwRandom rng)
        {
            mRNG = rng;
            mOrder = order;
            // Calling Init again replaces the table and discards all training.
            Init();
        }

        /// <summary>
        /// Generates new outputs after learning from input
        /// patterns.
        /// </summary>
        /// <param name="order">How many elements to look at in any
        /// given input element sequence.</param>
        public MarkovChain(int order)
        {
            // Uses its own generator when the host supplies none.
            mRNG = new WwRandom();
            mOrder = order;
            Init();
        }

        /// <summary>
        /// sets up the probability table so that we can learn patterns
        /// </summary>
        public void Init()
        {
            mElementOccuranceTable = new OccuranceTable<ELEMENT>(mRNG, Order);
        }

        /// <summary>
        /// trains the Markov Chain generator on this array of arrays
        /// </summary>
        /// <param name="arrayOfArrays"></param>
        /// <returns></returns>
        public bool Train(ELEMENT[][] arrayOfArrays)
        {
            // Each array is trained separately, so no pattern spans two arrays. Arrays that are
            // too short are skipped, and the result is always true.
            for (int i = 0; i < arrayOfArrays.Length; ++i)
            {
                bool b = Train(new List<ELEMENT>(arrayOfArrays[i]));
            }

            return true;
        }

        /// <summary>
        /// trains the Markov Chain generator on this array
        /// </summary>
        /// <param name="array"></param>
        /// <returns></returns>
        public bool Train(ELEMENT[] array)
        {
            return Train(new List<ELEMENT>(array));
        }

        /// <summary>
        /// Takes in a stream of elements of the input strings 
        /// that we are going to generate other strings from.
        /// </summary>
        /// <param name="inputStream">For example, this list of words to learn from</param>
        /// <returns>Return false if inputStream wasn't long enough for sufficient Markov    
        /// generation based on the order.</returns>
        public bool Train(List<ELEMENT> inputStream)
        {
            // At least Order + 1 elements are needed for one pattern and its follower. With order
            // 3, a list of 3 records nothing and a list of 5 records 2.
            if (inputStream.Count <= Order)
            {
                return false;
            }

            //for each {order} set of elements in the list, record
            //that the element following it also follows.
            for (int i = Order; i < inputStream.Count; ++i)
            {
                List<ELEMENT> list = inputStream.GetRange(i - Order, Order);
                mElementOccuranceTable.RecordPattern(list, inputStream[i]);
            }
            return true;
        }

        /// <summary>
        /// Generate an output of a specific length, by randomly selecting
        /// a pattern with adjusted probability based on the number
        /// of times it's been observed in the training data.
        /// </summary>
        /// <returns>A list of elements</returns>
        public List<ELEMENT> Generate(int outputLength)
        {
            // Seeds the output with Order elements. This throws MarkovChainException if nothing
            // was trained.
            List<ELEMENT> stuffToReturn = mElementOccuranceTable.PickRandomPattern();

            // The output can be shorter than requested. Generation stops as soon as the last Order
            // elements were never seen followed by anything.
            if (outputLength > Order)
            {
                int outputElements = outputLength - Order;

                while (outputElements > 0)
                {
                    ELEMENT e;
                    //Use the last {order} elements to predict the next one.
                    //Keep track of what the next element should be.
                    bool b = mElementOccuranceTable.GetNextElement(
                        stuffToReturn.GetRange(
                            stuffToReturn.Count - Order, Order
                            ), out e);

                    if (b)
                    {
                        stuffToReturn.Add(e);
                        outputElements--;
                    }
                    else
                    {
                        break;
                    }
                }
            }
            else
            {
                // Trims the seed. outputLength must be 0..Order: order 3 with length 1 removes 2
                // elements from index 1. A negative length makes RemoveRange throw
                // ArgumentOutOfRangeException.
                stuffToReturn.RemoveRange(outputLength, Order - outputLength);
            }

            return stuffToReturn;
        }

        public void DebugDump()
        {
            mElementOccuranceTable.DebugDump();
        }

        /// <summary>
        /// Pass in an input file to test the Markov chain on.
        /// </summary>
        /// <param name="filename"></param>
        public static void Test( string filename )
        {
            // Trains on whole words with order 3, then generates 100 words.
            int order = 3;
            MarkovChain<string> mc = new MarkovChain<string>( order );

            //for testing purposes, pass in a directory/file name
            string str = "";
            string ssss = "";

            using (System.IO.StreamReader r = new System.IO.StreamReader( filename ))
            {
                while (( ssss = r.ReadLine() ) != null)
                {
                    str += ssss;
                    // The space keeps the last word of one line from merging with the first word
                    // of the next.
                    str += " ";
                }
            }

            string[] delim = { " ", "\t", "\r" };
            // RemoveEmptyEntries drops the empty strings left by consecutive delimiters.
            string[] splitWords = str.Split( delim, StringSplitOptions.RemoveEmptyEntries );
            List<string> word = new List<string>( splitWords );
            mc.Train( word );
            List<string> out1 = mc.Generate( 100 );
            string dbg = "";
            foreach (string s in out1)
            {
                dbg += s;
                dbg += " ";
            }
        }
    }
}
