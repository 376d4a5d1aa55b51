/*
 * Combinable flags: Light | Tough is 3, and None is 0.
 */
using System;

namespace LorreLor.Settings
{
    [Flags]
    public enum NdisIPv4DisableFlags
    {
        None = 0,
        Light = 1,
        Tough = 2
    }
}
