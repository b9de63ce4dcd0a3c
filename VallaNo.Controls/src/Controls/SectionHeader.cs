using System.Windows;
using System.Windows.Controls;

namespace VallaNo.Windows.Controls
{
    /// <summary>
    /// Header for a section
    /// </summary>
    public class SectionHeader : ContentControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SectionHeader"/> class
        /// </summary>
        public SectionHeader()
        {
            // Keeps the header on its own implicit style rather than the plain ContentControl
            // look.
            DefaultStyleKey = typeof(SectionHeader);
        }
    }
}
