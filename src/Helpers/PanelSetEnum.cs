/*
 * Bit flags where psLeftRight combines both sides (value 3) and psNone is 0.
 */
using System;

namespace DorneNor.Shared.Helpers
{
    [Flags]
    public enum PanelSetEnum
    {
        psNone = 0,
        psLeft = 1 << 0,
        psRight = 1 << 1,
        psLeftRight = psLeft | psRight
    }
}
