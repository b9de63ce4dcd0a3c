/*
 * A Telerik ribbon tab that also serves as IRibbonTabItem. It uses its DataContext as the view
 * model and adds dependency properties for contextual group color and activity, and for selecting
 * the first tab on activation. The interface's ContextualGroupName and TabIndex are implemented
 * explicitly and forward to the inherited members.
 */
using System.Windows;
using System.Windows.Media;
using Telerik.Windows.Controls;

namespace VallaNo.Infrastructure
{
    public class RibbonTabItem : RadRibbonTab, IRibbonTabItem
    {
        /// <summary>
        /// Gets or sets viemodel.
        /// </summary>
        public VallaNo.Windows.Data.IViewModel ViewModel
        {
            // This is a direct cast: a null DataContext yields null, but a DataContext of any
            // other type throws InvalidCastException.
            get { return (VallaNo.Windows.Data.IViewModel)base.DataContext; }
            set { base.DataContext = value; }
        }


        public static readonly DependencyProperty SelectFirstTabOnActivationProperty =
            DependencyProperty.Register("SelectFirstTabOnActivation", typeof(bool), typeof(RibbonTabItem), new UIPropertyMetadata(false));

        /// <summary>
        /// this is to avoid ambiguity with the base class's
        /// property
        /// </summary>
        string IRibbonTabItem.ContextualGroupName
        {
            get
            {
                return base.ContextualGroupName;
            }
            set
            {
                base.ContextualGroupName = value;
            }
        }

        /// <summary>
        /// A plain CLR property, unlike the dependency-property members here, so it cannot be a
        /// binding target and raises no change notification.
        /// </summary>
        public string ContextualGroupHeader { get; set; }

        public bool SelectFirstTabOnActivation
        {
            get { return (bool)base.GetValue(SelectFirstTabOnActivationProperty); }
            set { base.SetValue(SelectFirstTabOnActivationProperty, value); }
        }

        /// <summary>
        /// this is to avoid ambiguity with the 
        /// base class's property
        /// </summary>
        int IRibbonTabItem.TabIndex
        {
            get
            {
                return base.TabIndex;
            }
            set
            {
                base.TabIndex = value;
            }
        }

        /// <summary>
        /// Tabs with no color set show Orchid. The default is the shared Brushes instance, which is
        /// frozen, so change the color by assigning a new brush rather than modifying this one.
        /// </summary>
        public static readonly DependencyProperty ContextualGroupColorProperty =
            DependencyProperty.Register("ContextualGroupColor", typeof(Brush), typeof(RibbonTabItem), new UIPropertyMetadata(Brushes.Orchid));

        public static readonly DependencyProperty ContextualGroupIsActiveProperty =
            DependencyProperty.Register("ContextualGroupIsActive", typeof(bool), typeof(RibbonTabItem), new UIPropertyMetadata(false));

        public Brush ContextualGroupColor
        {
            get { return (Brush)base.GetValue(ContextualGroupColorProperty); }
            set { base.SetValue(ContextualGroupColorProperty, value); }
        }

        public bool ContextualGroupIsActive
        {
            get { return (bool)base.GetValue(ContextualGroupIsActiveProperty); }
            set { base.SetValue(ContextualGroupIsActiveProperty, value); }
        }
    }
}
