/*
 * Makes new copies of storyboards and of the animations inside them. CopyStoryboard builds a new
 * Storyboard with the source's timing settings and passes each child timeline to the matching Copy
 * method, chosen by the child's runtime type. The key-frame copiers in turn rebuild each frame by
 * its type. Each copier also carries over the Storyboard.TargetName and Storyboard.TargetProperty
 * attached values, so a copied child still points at the same named element and property. Children
 * and key frames of types not tested here are left out of the copy.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using VallaNo;

namespace VallaNo.Windows.Animation
{
    /// <summary>
    /// Provides helper methods for Animating objects
    /// </summary>
    public class AnimationHelper
    {
        /// <summary>
        /// Copies a Storyboard Animation
        /// </summary>
        /// <param name="source">Animation to copy</param>
        /// <returns>Copied Animation</returns>
        public static Storyboard CopyStoryboard( Storyboard source )
        {
            // The result is a new Storyboard object, and only the six timing properties set below
            // are taken from the source.
            Storyboard copy = new Storyboard();
            copy.Duration = source.Duration;
            copy.AutoReverse = source.AutoReverse;
            copy.BeginTime = source.BeginTime;
            copy.FillBehavior = source.FillBehavior;
            copy.RepeatBehavior = source.RepeatBehavior;
            copy.SpeedRatio = source.SpeedRatio;

            // Each child is tested against three animation types in turn. A child of any other
            // type is not added, so the copy can hold fewer children than the source.
            for( int i = 0; i < source.Children.Count; i++ )
            {
                Timeline child = source.Children[i];
                if( child is DoubleAnimation )
                {
                    copy.Children.Add( AnimationHelper.CopyDoubleAnimation( (DoubleAnimation)child ) );
                }
                else if( child is DoubleAnimationUsingKeyFrames )
                {
                    copy.Children.Add( AnimationHelper.CopyDoubleAnimationUsingKeyFrames( (DoubleAnimationUsingKeyFrames)child ) );
                }
                else if( child is ObjectAnimationUsingKeyFrames )
                {
                    copy.Children.Add( AnimationHelper.CopyObjectAnimationUsingKeyFrames( (ObjectAnimationUsingKeyFrames)child ) );
                }
            }

            return copy;
        }

        /// <summary>
        /// Copies a Double Animation
        /// </summary>
        /// <param name="source">Animation to copy</param>
        /// <returns>Copied Double Animation</returns>
        public static DoubleAnimation CopyDoubleAnimation( DoubleAnimation source )
        {
            // From, To and By are nullable and are assigned as they stand. A source that leaves
            // From null, and so starts from the current value, does the same in the copy.
            // EasingFunction is assigned from the source rather than rebuilt.
            DoubleAnimation copy = new DoubleAnimation()
            {
                AutoReverse = source.AutoReverse,
                BeginTime = source.BeginTime,
                By = source.By,
                Duration = source.Duration,
                EasingFunction = source.EasingFunction,
                FillBehavior = source.FillBehavior,
                From = source.From,
                RepeatBehavior = source.RepeatBehavior,
                SpeedRatio = source.SpeedRatio,
                To = source.To
            };

            // TargetName and TargetProperty are attached properties, not members of the animation,
            // so they are read and written through GetValue and SetValue. Without these two lines
            // the copy would not know which element and property to animate once it is placed in a
            // storyboard.
            copy.SetValue( Storyboard.TargetNameProperty, source.GetValue( Storyboard.TargetNameProperty ) );
            copy.SetValue( Storyboard.TargetPropertyProperty, source.GetValue( Storyboard.TargetPropertyProperty ) );

            return copy;
        }

        /// <summary>
        /// Copies a Double Animation Using Key Frames
        /// </summary>
        /// <param name="source">Animation to copy</param>
        /// <returns>Copied Double Animation Using Key Frames</returns>
        public static DoubleAnimationUsingKeyFrames CopyDoubleAnimationUsingKeyFrames( DoubleAnimationUsingKeyFrames source )
        {
            DoubleAnimationUsingKeyFrames copy = new DoubleAnimationUsingKeyFrames();
            copy.AutoReverse = source.AutoReverse;
            copy.BeginTime = source.BeginTime;
            copy.Duration = source.Duration;
            copy.FillBehavior = source.FillBehavior;
            copy.RepeatBehavior = source.RepeatBehavior;
            copy.SpeedRatio = source.SpeedRatio;
            copy.SetValue( Storyboard.TargetNameProperty, source.GetValue( Storyboard.TargetNameProperty ) );
            copy.SetValue( Storyboard.TargetPropertyProperty, source.GetValue( Storyboard.TargetPropertyProperty ) );

            // Each frame is rebuilt as a new frame of the same kind, with its KeyTime and Value.
            // Frames of other kinds, such as easing frames, are skipped. For example, frames at
            // 0s, 1s and 2s, where the middle one is of another kind, give a copy with only the 0s
            // and 2s frames.
            for( int i = 0; i < source.KeyFrames.Count; i++ )
            {
                var kf = source.KeyFrames[i];

                if( kf is DiscreteDoubleKeyFrame )
                {
                    var ddkf = new DiscreteDoubleKeyFrame();
                    ddkf.KeyTime = kf.KeyTime;
                    ddkf.Value = kf.Value;
                    copy.KeyFrames.Add( ddkf );
                }
                else if( kf is LinearDoubleKeyFrame )
                {
                    var ldkf = new LinearDoubleKeyFrame();
                    ldkf.KeyTime = kf.KeyTime;
                    ldkf.Value = kf.Value;
                    copy.KeyFrames.Add( ldkf );
                }
                else if( kf is SplineDoubleKeyFrame )
                {
                    var sdkf = new SplineDoubleKeyFrame();
                    sdkf.KeyTime = kf.KeyTime;
                    sdkf.Value = kf.Value;
                    // Only spline frames carry a KeySpline, so the frame is cast back to
                    // SplineDoubleKeyFrame to read it.
                    sdkf.KeySpline = ((SplineDoubleKeyFrame)kf).KeySpline;
                    copy.KeyFrames.Add( sdkf );
                }
            }

            return copy;
        }

        /// <summary>
        /// Copies an object animation with its timing settings and its target. Each
        /// DiscreteObjectKeyFrame is rebuilt with the same KeyTime and Value, and frames of other
        /// kinds are not carried over.
        /// </summary>
        public static ObjectAnimationUsingKeyFrames CopyObjectAnimationUsingKeyFrames( ObjectAnimationUsingKeyFrames source )
        {
            ObjectAnimationUsingKeyFrames copy = new ObjectAnimationUsingKeyFrames();
            copy.AutoReverse = source.AutoReverse;
            copy.BeginTime = source.BeginTime;
            copy.Duration = source.Duration;
            copy.FillBehavior = source.FillBehavior;
            copy.RepeatBehavior = source.RepeatBehavior;
            copy.SpeedRatio = source.SpeedRatio;
            copy.SetValue( Storyboard.TargetNameProperty, source.GetValue( Storyboard.TargetNameProperty ) );
            copy.SetValue( Storyboard.TargetPropertyProperty, source.GetValue( Storyboard.TargetPropertyProperty ) );

            for( int i = 0; i < source.KeyFrames.Count; i++ )
            {
                var kf = source.KeyFrames[i];

                if( kf is DiscreteObjectKeyFrame )
                {
                    var dokf = new DiscreteObjectKeyFrame();
                    dokf.KeyTime = kf.KeyTime;
                    dokf.Value = kf.Value;
                    copy.KeyFrames.Add( dokf );
                }
            }

            return copy;
        }
    }
}
