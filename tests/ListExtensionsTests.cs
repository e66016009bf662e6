/*
 * Checks that Shuffle reorders the values 0 to 19 without losing or duplicating any, and that it
 * follows UnityEngine.Random's state, so the same seed gives the same order.
 */
using System.Collections.Generic;
using System.Linq;
using PeglinUtils;
using Xunit;

namespace Tests
{
    public class ListExtensionsTests
    {
        [Fact]
        public void Shuffle_IsAPermutationThatFollowsTheRandomState()
        {
            List<int> Shuffled(int seed)
            {
                UnityEngine.Random.InitState(seed);
                List<int> list = Enumerable.Range(0, 20).ToList();
                list.Shuffle();
                return list;
            }

            List<int> first = Shuffled(7);
            Assert.Equal(Enumerable.Range(0, 20), first.OrderBy(i => i));
            Assert.NotEqual(Enumerable.Range(0, 20), first);
            Assert.Equal(first, Shuffled(7));
        }
    }
}
