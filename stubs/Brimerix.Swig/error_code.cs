// Stand-in for the native core's error code (Brimerix.Swig.common.error_code, a SWIG wrapper of a
// native error code object): a value, 0 for success, that its holder disposes.
using System;

namespace Brimerix.Swig.common
{
    public class error_code : IDisposable
    {
        private readonly int _value;

        public error_code(int value)
        {
            _value = value;
        }

        private bool _disposed;

        public int value()
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(nameof(error_code));
            }
            return _value;
        }

        public void Dispose()
        {
            _disposed = true;
        }
    }
}
