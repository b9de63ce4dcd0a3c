/*
 * A Canvas subtype with no added members, so its children are positioned by the standard Canvas
 * attached properties.
 */
using System.Windows;
using System.Windows.Controls;
using VallaNo.Diagnostics;
using VallaNo.Windows.Behaviors;

namespace VallaNo.Windows.Controls.Diagrams
{
    #region DiagramSurface

    public class DiagramSurface : Canvas
    { 
        #region Creation

        public DiagramSurface()
            : base()
        {
        }

        #endregion

    }

    #endregion
}
