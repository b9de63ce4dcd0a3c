/*
 * Bit flags, combinable with OR, naming which pie properties an animation changes.
 */
using System;

namespace VallaNo.Infrastructure.Animations
{
    [Flags]
    public enum PieAnimation
    {
        None = 0,
        StartAngle = 1,
        SweepAngle = 2,
        RadiusFactor = 4,
        Slice = 8,
    }
}
