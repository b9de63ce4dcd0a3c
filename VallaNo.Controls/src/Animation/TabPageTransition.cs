using System.Windows.Media.Animation;
using System.Windows;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.TransitionControl;
using VallaNo.Windows.Behaviors;

namespace VallaNo.Windows.Animation
{
    /// <summary>
    /// Creates a transition animation for transitioning tab page content
    /// </summary>
    public class TabPageTransition : TransitionProvider
    {
        /// <summary>
        /// Gets and sets the back transition animation
        /// </summary>
        public TransitionProvider BackTransition { get; set; }

        /// <summary>
        /// Gets and sets the forward transition animation
        /// </summary>
        public TransitionProvider ForwardTransition { get; set; }

        /// <summary>
        /// Creates a transition animation for tab page contents
        /// </summary>
        /// <param name="context">Animation transition context</param>
        /// <returns>Tranition animation</returns>
        public override Transition CreateTransition( TransitionContext context )
        {
            // Indexes come from IndexedElementBehavior on the outgoing and incoming content. A
            // lower index uses BackTransition, and an equal or higher one uses ForwardTransition.
            // For example, 3 to 1 goes back and 1 to 1 goes forward. The chosen provider must be
            // set, or the call throws.
            int lastTabpageIndex = IndexedElementBehavior.GetIndex( context.OldVisualElement );
            int currentTabpageIndex = IndexedElementBehavior.GetIndex( context.CurrentVisualElement );

            if( currentTabpageIndex < lastTabpageIndex )
            {
                return this.BackTransition.CreateTransition( context );
            }

            return this.ForwardTransition.CreateTransition( context );
        }
    }
}
