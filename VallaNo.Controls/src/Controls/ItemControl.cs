using System;
using System.Windows;
using System.Windows.Controls;

namespace VallaNo.Windows.Controls
{
	/// <summary>
	/// A class that encapsulates an item control.
	/// </summary>
    [TemplatePart(Name = "PART_Presenter", Type = typeof(ContentPresenter))]
	public class ItemControl : ContentControl, IItemControl
	{
		#region Constructors
		
		/// <summary>
		/// Constructs the instance.
		/// </summary>
		public ItemControl()
			: base()
		{
		}

        #endregion
		#region Properties

        /// <summary>
        /// Gets and sets the parent control that the instance is in.
        /// </summary>
        public System.Windows.Controls.Control ParentControl
        {
            // Set by the owning items control when this element is prepared as a container; null
            // until then.
            get;
            // Nothing here clears it, so a cleared container keeps pointing at its former parent.
            set;
        }

        #endregion
	}
}
