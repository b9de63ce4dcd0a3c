using System;
using System.Windows;
using System.Windows.Media.Animation;

namespace VallaNo.Windows.Animation
{
    /// <summary>
    /// Defines a class for Animation Transition Story Boards
    /// </summary>
    public sealed class TransitionEdict
    {
        /// <summary>
        /// Reveal Element
        /// </summary>
        public readonly FrameworkElement RevealElement;
        /// <summary>
        /// Obscure Element
        /// </summary>
        public readonly FrameworkElement ObscureElement;
        private object userState = null;
        private Storyboard revealStory = null;
        private Storyboard obscureStory = null;

        /// <summary>
        /// Raised when an animation transition has completed
        /// </summary>
        public event EventHandler Completed;
        /// <summary>
        /// Counts the storyboards still running, and the end-state code runs when it reaches zero.
        /// With both stories present, two Completed callbacks are needed.
        /// </summary>
        private int refCount = 0;

        /// <summary>
        /// Gets or sets the animation transition user data
        /// </summary>
        public object UserState
        {
            get
            {
                return this.userState;
            }

            set
            {
                this.userState = value;
            }
        }

        /// <summary>
        /// Creates an animation transition edict
        /// </summary>
        /// <param name="revealElement">Element to reveal</param>
        /// <param name="reveal">Reveal storyboard animation</param>
        /// <param name="obscureElement">Element to obscure</param>
        /// <param name="obscure">Obscure storyboard animation</param>
        /// <param name="userState">Animation transition state data</param>
        public TransitionEdict( FrameworkElement revealElement, Storyboard reveal, FrameworkElement obscureElement, Storyboard obscure, object userState )
        {
            this.RevealElement = revealElement;
            this.revealStory = reveal;
            this.ObscureElement = obscureElement;
            this.obscureStory = obscure;
            // UserState is carried for the caller only and is never read by this class.
            this.UserState = userState;
        }

        /// <summary>
        /// Begins the animation transition
        /// </summary>
        public void Begin()
        {
            if( this.revealStory != null )
            {
                this.revealStory.Completed += OnCompleted;

                // don't know which story finishes last.
                this.refCount = 1;
            }


            if( this.obscureStory != null )
            {
                this.obscureStory.Completed += OnCompleted;

                this.refCount += 1; // add 1 to refcount.
            }

            // Make the elements visible, otherwise can't see storyboard animation.
            if( this.RevealElement != null )
            {
                // Both elements are shown before either story starts, so an obscure animation and
                // a reveal animation can play over each other.
                this.RevealElement.SetValue( FrameworkElement.VisibilityProperty, Visibility.Visible );

                // reveal element's size might be changed because viasibility updated(it was collapse). so must update.
                this.RevealElement.InvalidateArrange();
            }

            if( this.ObscureElement != null )
            {
                this.ObscureElement.SetValue( FrameworkElement.VisibilityProperty, Visibility.Visible );
            }

            // start to animate
            if( this.obscureStory != null )
            {
                // The obscure story is started before the reveal story, and the two run at the
                // same time.
                this.obscureStory.Begin();
            }

            if( this.revealStory != null )
            {
                this.revealStory.Begin();
            }

            // storyboard is null.
            if( this.obscureStory == null && this.revealStory == null )
            {
                this.refCount = 1;
                OnCompleted( this, EventArgs.Empty );
            }
        }

        /// <summary>
        /// Raised when an animation has completed
        /// </summary>
        /// <param name="sender">Object that fired the event</param>
        /// <param name="e">Event data</param>
        private void OnCompleted( object sender, EventArgs e )
        {
            // Each finished story decrements the count, and only the last one runs the end state
            // below.
            this.refCount -= 1;

            if( this.refCount == 0 )
            {
                if( this.ObscureElement != null )
                {
                    // In the end state, the obscured element collapses and the revealed one stays
                    // visible. Measure and arrange are invalidated because its size may differ
                    // once the other element leaves layout.
                    this.ObscureElement.SetValue( FrameworkElement.VisibilityProperty, Visibility.Collapsed );
                }

                if( this.RevealElement != null )
                {
                    this.RevealElement.SetValue( FrameworkElement.VisibilityProperty, Visibility.Visible );
                    this.RevealElement.InvalidateMeasure();
                    this.RevealElement.InvalidateArrange();
                }

                // Raised after both visibility changes have been applied.
                if( this.Completed != null )
                {
                    this.Completed( this, EventArgs.Empty );
                }
            }
        }
    }
}
