using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Galsarix.Ics.Library
{
    /// <summary>
    /// A chunk whose items have been read into a collection, with the chunk's index.
    /// </summary>
    public class ChunkReadOnlyCollection<T> : IReadOnlyCollection<T>
    {
        private readonly IReadOnlyCollection<T> _items;

        public ChunkReadOnlyCollection(IReadOnlyCollection<T> items, long chunkIndex)
        {
            _items = items;
            ChunkIndex = chunkIndex;
        }

        public ChunkReadOnlyCollection(ChunkEnumerable<T> chunk) : this(chunk.ToList(), chunk.ChunkIndex)
        {
        }

        /// <summary>
        /// Zero for the first chunk.
        /// </summary>
        public long ChunkIndex { get; }

        /// <summary>
        /// One for the first chunk.
        /// </summary>
        public long ChunkNumber => ChunkIndex + 1;

        public int Count => _items.Count;

        public IEnumerator<T> GetEnumerator() => _items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
