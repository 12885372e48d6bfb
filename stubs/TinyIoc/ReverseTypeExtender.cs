// Replacement for TinyIoC's ReverseTypeExtender (type queries).
using System;

namespace External.TinyIoc
{
    public static class ReverseTypeExtender
    {
        public static bool IsGenericType(Type type)
        {
            return type.IsGenericType;
        }
    }
}
