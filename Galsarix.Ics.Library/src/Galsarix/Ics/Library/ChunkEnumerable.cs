using System.Collections;
using System.Collections.Generic;

namespace Galsarix.Ics.Library
{
    /// <summary>
    /// One chunk of a sequence cut into chunks: its items and its place among the chunks.
    /// </summary>
    public class ChunkEnumerable<T> : IEnumerable<T>
    {
        private readonly IEnumerable<T> _items;

        public ChunkEnumerable(IEnumerable<T> items, long chunkIndex)
        {
            _items = items;
            ChunkIndex = chunkIndex;
        }

        /// <summary>
        /// Zero for the first chunk.
        /// </summary>
        public long ChunkIndex { get; }

        /// <summary>
        /// One for the first chunk.
        /// </summary>
        public long ChunkNumber => ChunkIndex + 1;

        public IEnumerator<T> GetEnumerator() => _items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
