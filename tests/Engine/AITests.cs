/*
 * Checks two AI helpers: a weighted roulette wheel and a stochastic context-free grammar read from
 * XML under Data/. The wheel tests cover how often each slice is picked, slices that wear out and
 * are reset, and an empty wheel.
 */
using System;
using System.Collections.Generic;
using Jalromex.AI;
using Jalromex.Core;
using Xunit;

namespace Tests.Engine
{
	public class AITests
	{
		[Fact]
		public void RouletteWheelPicksByWeight()
		{
			// The seed makes the spins repeatable. With weights 1 and 9, about 9 in 10 of the 2000
			// spins (1800) should be "common", and 1700..1900 leaves room for spread.
			RouletteWheel<string> wheel = new RouletteWheel<string>(new Random(7));
			wheel.AddSlice("rare", 1);
			wheel.AddSlice("common", 9);

			int common = 0;
			for (int i = 0; i < 2000; ++i)
			{
				if (wheel.Spin() == "common")
				{
					++common;
				}
			}
			Assert.InRange(common, 1700, 1900);
		}

		[Fact]
		public void DegradingSliceIsUsedUpThenResets()
		{
			RouletteWheel<string> wheel = new RouletteWheel<string>(new Random(1));
			// The true argument makes the slice degrading. The test expects it to win the first
			// spin and, after 999 more spins, to lose to the 0.001 slice; ResetWeights gives it
			// back its weight.
			wheel.AddSlice("once", 1000, true);
			wheel.AddSlice("other", 0.001f);

			Assert.Equal("once", wheel.Spin());
			for (int i = 0; i < 999; ++i)
			{
				wheel.Spin();
			}
			Assert.Equal("other", wheel.Spin());
			wheel.ResetWeights();
			Assert.Equal("once", wheel.Spin());
		}

		[Fact]
		public void EmptyRouletteWheelThrows()
		{
			// xUnit's Assert.Throws matches the exact type, so Spin on a wheel with no slices must
			// throw a plain Exception.
			Assert.Throws<Exception>(() => new RouletteWheel<int>().Spin());
		}

		[Fact]
		public void GrammarExpandsRulesUntilOnlyTerminalsRemain()
		{
			StochasticContextFreeGrammar grammar = new StochasticContextFreeGrammar(new WwRandom(3), "Data/grammar.xml");

			List<string> words = grammar.Generate("SENTENCE");

			Assert.Equal("the", words[0]);
			Assert.Contains(words[1], new[] { "red", "green" });
			Assert.Equal("tree", words[words.Count - 1]);
			// A non-terminal left in the output would mean a rule was not expanded down to
			// terminals.
			Assert.DoesNotContain("NOUNPHRASE", words);
		}

		[Fact]
		public void GrammarWithAnUnreadableWeightThrows()
		{
			Assert.Throws<ScfgException>(() => new StochasticContextFreeGrammar(new WwRandom(3), "Data/badgrammar.xml"));
		}
	}
}
