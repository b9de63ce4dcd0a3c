using System.Linq;

namespace VallaNo.Infrastructure.Animations
{
    public enum CartesianAnimation
    {
        // When animation is disabled
        None,
        // Drop things down
        Drop,
        // Drop things down by one
        DropWithDelay,
        // Push things up from zero
        Rise,
        // Push things one after another
        RiseWithDelay,
        // Dilate up and down from 100%
        Stretch,
        /// <summary>
        /// This member has no comment describing its motion, unlike the others.
        /// </summary>
        StackedBars,
    }
}
