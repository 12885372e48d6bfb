// Replacement for TinyIoC's TinyIoCResolutionException (a type that could not be built).
using System;

namespace External.TinyIoc
{
    public class TinyIoCResolutionException : Exception
    {
        private const string cErrorText = "Unable to resolve type: {0}";

        public TinyIoCResolutionException(Type type)
            : base(string.Format(cErrorText, type.FullName))
        {
        }

        public TinyIoCResolutionException(Type type, Exception innerException)
            : base(string.Format(cErrorText, type.FullName), innerException)
        {
        }
    }
}
