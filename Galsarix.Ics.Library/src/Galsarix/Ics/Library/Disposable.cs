using System;

namespace Galsarix.Ics.Library
{
    /// <summary>
    /// Wraps an object with the action that releases it, so that it can be used in a using block
    /// whether or not the holder owns it (an action that does nothing keeps a shared object open).
    /// </summary>
    public class Disposable<T> : IDisposable
    {
        private Action<T> _dispose;

        public Disposable(T obj, Action<T> dispose)
        {
            Object = obj;
            _dispose = dispose;
        }

        public T Object { get; }

        /// <summary>
        /// Runs the release action once.
        /// </summary>
        public void Dispose()
        {
            var dispose = _dispose;
            _dispose = null;
            dispose?.Invoke(Object);
        }
    }
}
