/*
 * Tests the Markov chain generator and WwRandom's weighted picks from a list. Seeded random
 * sources keep every run the same.
 */
using System;
using System.Collections.Generic;
using Jalromex.AI;
using Jalromex.Core;
using Xunit;

namespace Tests.Engine
{
	public class GeneratorTests
	{
		private static string Text(List<char> chars)
		{
			return new string(chars.ToArray());
		}

		[Fact]
		public void MarkovChainFollowsTheTrainedTransitionsUntilADeadEnd()
		{
			MarkovChain<char> chain = new MarkovChain<char>(2, new WwRandom(4));
			Assert.True(chain.Train("abcabcd".ToCharArray()));

			// ab->c, bc->a or d, ca->b; cd leads nowhere, so every chain ends there
			for (int i = 0; i < 20; ++i)
			{
				// With order 2, each three-character window is a trained pattern plus its next
				// element. If every window appears in the training text, every step followed a
				// trained transition.
				string s = Text(chain.Generate(50));
				Assert.EndsWith("cd", s);
				for (int j = 2; j < s.Length; ++j)
				{
					Assert.Contains(s.Substring(j - 2, 3), "abcabcd");
				}
			}

			// asked for fewer elements than the order, it cuts its starting pattern short
			Assert.Single(chain.Generate(1));
		}

		[Fact]
		public void MarkovChainRefusesShortTrainingAndCannotGenerateUntrained()
		{
			MarkovChain<string> chain = new MarkovChain<string>(3, new WwRandom(1));

			// Three elements are rejected as training for an order of 3, so the chain stays
			// untrained and Generate throws.
			Assert.False(chain.Train(new[] { "too", "short", "list" }));
			Assert.Throws<MarkovChainException>(() => chain.Generate(5));
		}

		private class Item : IWeightedItem
		{
			public float Weight;

			public float GetWeight()
			{
				return Weight;
			}
		}

		[Fact]
		public void WwRandomPicksOnlyWeightedItemsAndCanTakeThemOut()
		{
			WwRandom random = new WwRandom(9);
			Item none = new Item(), some = new Item { Weight = 2 };
			List<Item> items = new List<Item> { none, some, new Item() };

			// Zero-weight items are not picked, so the only weighted item is returned. Passing
			// true also removes it from the list, leaving 2 items.
			Assert.Same(some, random.RoulettePickFromList(items, false));
			Assert.Same(some, random.RoulettePickFromList(items, true));
			Assert.Equal(2, items.Count);
			// Only zero-weight items remain, so nothing can be picked and the result is null.
			Assert.Null(random.RoulettePickFromList(items, false));
		}
	}
}
