/*
 * Tests two helpers: NthBaseConverter, which turns integers into strings over a digit alphabet and
 * back, and InterruptableQueue, which serves priority items before ordinary ones while keeping
 * each group in its own order.
 */
using System.Collections.Generic;
using System.Linq;
using Valvaria.IO;
using Xunit;

namespace PokayokeToolsSettings.Tests.ValvariaLibrary
{
    public class NthBaseConverterTests
    {
        /// <summary>
        /// A digit's index in this array is its value, so "10" is 1×36 + 0 = 36 and "100" is 36² =
        /// 1296.
        /// </summary>
        private static readonly string[] Base36 = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ".Select(c => c.ToString()).ToArray();

        [Theory]
        [InlineData(0, "0")]
        [InlineData(36, "10")]
        [InlineData(1296, "100")]
        public void Base36RoundTrips(int value, string text)
        {
            Assert.Equal(text, NthBaseConverter.CreateConverterFromDecimal(Base36)(value));
            Assert.Equal(value, NthBaseConverter.CreateConverterToDecimal(Base36)(text));
        }
    }

    public class InterruptableQueueTests
    {
        [Fact]
        public void PriorityItemsComeFirstAndEachQueueKeepsItsOrder()
        {
            var queue = new InterruptableQueue<int>();
            queue.Enqueue(1);
            queue.Enqueue(2);
            queue.EnqueuePriority(9);
            queue.Enqueue(3);
            // Ordinary items are 1, 2, 3 and priority items are 9, 8, so dequeuing gives 9, 8 and
            // then 1, 2, 3. TryPeek does not remove the 9.
            queue.EnqueuePriority(8);

            Assert.True(queue.TryPeek(out var next));
            Assert.Equal(9, next);
            var taken = new List<int>();
            while (queue.TryDequeue(out var item)) { taken.Add(item); }
            Assert.Equal(new[] { 9, 8, 1, 2, 3 }, taken);
            Assert.True(queue.IsEmpty);
        }
    }
}
