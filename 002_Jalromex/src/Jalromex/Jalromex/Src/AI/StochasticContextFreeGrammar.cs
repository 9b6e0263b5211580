/*
 * Expands a start symbol into a list of symbols using weighted production rules read from an XML
 * file. BuildRules reads each rule element's lhs attribute and each nested rhs element's output
 * and weight, splits the output on '#' into symbols, and adds it as one weighted slice of that
 * rule's RouletteWheel. Generate keeps replacing the leftmost symbol that names a rule with a
 * randomly spun right-hand side, and returns the list once no symbol names a rule. Every rule
 * draws from the one WwRandom passed to the constructor.
 */
using System;
using System.Collections.Generic;
using System.Xml;

using Jalromex.Core;

namespace Jalromex.AI
{
    public class ScfgException : Exception
    {
        public ScfgException(string msg)
            : base(msg)
        {
        }
    }

    public class ScfgRule
    {
        private string mLHS;
        private RouletteWheel<string[]> mRhsSelector;

        internal ScfgRule(string lhs, WwRandom rng)
        {
            mLHS = lhs;
            mRhsSelector = new RouletteWheel<string[]>(rng);
        }

        internal void AddRhs(string outputStr, string weightStr, char splitChar)
        {
            float weight;

            // A weight that does not parse as a float stops loading with an ScfgException that
            // names the rule and the output.
            if (float.TryParse(weightStr, out weight))
            {
                // Output "A#b#C", for example, becomes the three symbols A, b and C, added to the
                // wheel as a single slice with this weight.
                mRhsSelector.AddSlice(outputStr.Split(splitChar), weight);
            }
            else
            {
                throw new ScfgException("Couldn't parse weight value for [" + mLHS + ", " + outputStr + "]");
            }
        }

        internal void Finalise()
        {
        }

        internal string[] GetRandomRhs()
        {
            return mRhsSelector.Spin();
        }
    }

    public class StochasticContextFreeGrammar
    {
        private WwRandom mRNG;
        private Dictionary<string, ScfgRule> mRules;

        public WwRandom RNG { get { return mRNG; } }

        public StochasticContextFreeGrammar(WwRandom rng, string rulesFilename)
        {
            mRNG = rng;
            BuildRules(rulesFilename);
        }

        private void BuildRules(string rulesFilename)
        {
            mRules = new Dictionary<string, ScfgRule>();

            XmlDocument doc = new XmlDocument();
            doc.Load(rulesFilename);

            XmlNodeList ruleNodes = doc.GetElementsByTagName("rule");
            foreach (XmlElement ruleNode in ruleNodes)
            {
                // Build the rule
                string lhsStr = ruleNode.GetAttribute("lhs");
                ScfgRule rule = AddRule(lhsStr);

                // Add all RHS for this rule
                XmlNodeList rhsNodes = ruleNode.GetElementsByTagName("rhs");
                foreach (XmlElement rhsNode in rhsNodes)
                {
                    string outputStr = rhsNode.GetAttribute("output");
                    string weightStr = rhsNode.GetAttribute("weight");
                    rule.AddRhs(outputStr, weightStr, '#');
                }

                rule.Finalise();
            }
        }

        private ScfgRule AddRule(string lhsStr)
        {
            ScfgRule rule = new ScfgRule(lhsStr, RNG);
            // Dictionary.Add throws ArgumentException if two rule elements share the same lhs.
            mRules.Add(lhsStr, rule);
            return rule;
        }

        public List<string> Generate(string startSymbol)
        {
            List<string> existing = new List<string>();
            existing.Add(startSymbol);

            // Keep substituting in the rules until we reach rule that produces
            // a terminal instead
            bool yep;
            // Example: with rules S -> "A#x" and A -> "y", the list goes ["S"], then ["A","x"],
            // then ["y","x"], and the next pass finds no rule and ends.
            do
            {
                yep = false;

                // Each pass replaces only the first matching symbol and then rescans the new list
                // from index 0, so symbols just inserted are expanded next.
                for (int i = 0; i < existing.Count; ++i)
                {
                    string existingElem = existing[i];
                    string[] newSymbols;
                    bool matchRule = TryMatchRule(existingElem, out newSymbols);

                    if (matchRule)
                    {
                        existing = ApplyReplacement(existing, i, newSymbols);
                        yep = true;
                        break;
                    }
                }
            } while (yep);

            return existing;
        }

        private bool TryMatchRule(string s, out string[] newSymbols)
        {
            ScfgRule rule;
            // A symbol is treated as a nonterminal only if it is a key in mRules. Any other string
            // is left in place as a terminal.
            bool success = mRules.TryGetValue(s, out rule);
            if (success)
            {
                newSymbols = rule.GetRandomRhs();
                return true;
            }
            else
            {
                newSymbols = null;
                return false;
            }
        }

        /// <summary>
        /// Builds a new list from the elements before i, then newSymbols, then the elements after
        /// i. For example, [a,S,b] with i=1 and [c,d] gives [a,c,d,b]. An empty newSymbols just
        /// removes the element.
        /// </summary>
        private List<string> ApplyReplacement(List<string> existing, int i, string[] newSymbols)
        {
            // Get all existing elems before the newSymbol
            List<string> existingPre;
            if (i > 0)
                existingPre = existing.GetRange(0, i);
            else
                existingPre = new List<string>();

            // Get all existing elems after the newSymbol
            List<string> existingPost;
            // When i is the last index there is nothing after it, so the post list is empty.
            if (i < existing.Count-1)
                existingPost = existing.GetRange(i+1, existing.Count - i - 1);
            else
                existingPost = new List<string>();

            // shuffle the bits around
            List<string> result = existingPre;
            result.AddRange(newSymbols);
            result.AddRange(existingPost);
            return result;
        }
    }
}
