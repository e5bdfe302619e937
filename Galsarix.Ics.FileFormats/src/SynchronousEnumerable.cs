/*
 * Pairs two sequences element by element and stops at the end of the shorter one. For {1,2,3} and
 * {"a","b"}, it yields (1,"a") and (2,"b").
 */
namespace Galsarix.Ics.FileFormats
{
    using System.Collections;
    using System.Collections.Generic;

    public class SynchronousEnumerable<T1, T2> : IEnumerable<KeyValuePair<T1, T2>>
    {
        private readonly IEnumerable<T1> _first;
        private readonly IEnumerable<T2> _second;

        public SynchronousEnumerable(IEnumerable<T1> first, IEnumerable<T2> second)
        {
            this._first = first;
            this._second = second;
        }

        public IEnumerator<KeyValuePair<T1, T2>> GetEnumerator()
        {
            IEnumerator<T1> first = this._first.GetEnumerator();
            IEnumerator<T2> second = this._second.GetEnumerator();

            // The first enumerator is advanced before the second. When the first sequence runs
            // out, the second is not advanced again.
            while (first.MoveNext() && second.MoveNext())
                yield return new KeyValuePair<T1, T2>(first.Current, second.Current);
        }

        IEnumerator IEnumerable.GetEnumerator() => this.GetEnumerator();
    }
}
