using System;

namespace Galsarix.Ics.FileFormats.Xml
{
    /// <summary>
    /// Runs the given action once when disposed.
    /// </summary>
    public class Disposable : IDisposable
    {
        private Action _dispose;

        public Disposable(Action dispose)
        {
            _dispose = dispose;
        }

        public void Dispose()
        {
            var dispose = _dispose;
            _dispose = null;
            dispose?.Invoke();
        }
    }
}
