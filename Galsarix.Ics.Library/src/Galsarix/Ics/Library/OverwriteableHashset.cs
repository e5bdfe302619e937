using System.Collections;
using System.Collections.Generic;

namespace Galsarix.Ics.Library
{
    /// <summary>
    /// A set in which an item that equals one already held replaces it, in its place: the last
    /// one added wins. Items keep the order in which they first came.
    /// </summary>
    public class OverwriteableHashset<T> : IEnumerable<T>
    {
        private readonly List<T> _items = new List<T>();
        private readonly Dictionary<T, int> _positions;

        public OverwriteableHashset(IEqualityComparer<T> comparer)
        {
            _positions = new Dictionary<T, int>(comparer);
        }

        public void Add(T item)
        {
            if (_positions.TryGetValue(item, out var position))
            {
                _positions.Remove(item);
                _items[position] = item;
            }
            else
            {
                position = _items.Count;
                _items.Add(item);
            }

            _positions[item] = position;
        }

        public void AddRange(IEnumerable<T> items)
        {
            foreach (var item in items)
                Add(item);
        }

        public IEnumerator<T> GetEnumerator() => _items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
