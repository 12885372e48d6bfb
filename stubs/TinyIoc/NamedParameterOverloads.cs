// Replacement for TinyIoC's NamedParameterOverloads (named constructor arguments handed to factory delegates).
using System.Collections.Generic;

namespace External.TinyIoc
{
    public sealed class NamedParameterOverloads : Dictionary<string, object>
    {
    }
}
