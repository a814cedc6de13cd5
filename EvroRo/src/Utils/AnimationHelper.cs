/*
 * Builds two WPF storyboards that animate the ScaleX and ScaleY of a ScaleTransform, for a caller
 * to attach to an element and play. Both use linear interpolation and last 0.7 seconds, and
 * neither sets a target element. The element's RenderTransform must therefore already be a
 * ScaleTransform for the property paths to resolve.
 */
using System;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows;

namespace EvroRo.Utils
{
    public class AnimationHelper
    {
        /// <summary>   
        ///     Returns a Storyboard which will grow out the child element's height and width
        /// </summary>   
        public static Storyboard CreateExpandOut()
        {          	
            // No target or fill behaviour is set, so the caller sets the target, and after 0.7 s
            // each property keeps its last key frame value under the default HoldEnd.
            Storyboard storyboard = new Storyboard();


            // ScaleX holds at 1 until 0.45 s, then falls to 0 at 0.7 s, so the element ends with
            // no width.
            DoubleAnimationUsingKeyFrames animation1 = new DoubleAnimationUsingKeyFrames();
            animation1.BeginTime = new Nullable<TimeSpan>(TimeSpan.Parse("00:00:00"));
            // A KeySpline whose control points all lie on the diagonal gives a straight line, so
            // every key frame here interpolates linearly.
            animation1.KeyFrames.Add(new SplineDoubleKeyFrame(1, KeyTime.FromTimeSpan(TimeSpan.Parse("00:00:00")), new KeySpline(0.5, 0.5, 0.5, 0.5)));
            animation1.KeyFrames.Add(new SplineDoubleKeyFrame(1, KeyTime.FromTimeSpan(TimeSpan.Parse("00:00:00.45")), new KeySpline(0.5, 0.5, 0.5, 0.5)));
            animation1.KeyFrames.Add(new SplineDoubleKeyFrame(0, KeyTime.FromTimeSpan(TimeSpan.Parse("00:00:00.7")), new KeySpline(0.5, 0.5, 0.5, 0.5)));

            Storyboard.SetTargetProperty(animation1, new PropertyPath("(UIElement.RenderTransform).(ScaleTransform.ScaleX)"));
            storyboard.Children.Add(animation1);

            // ScaleY overshoots from 1 to 1.15 at 0.15 s, then drops to 0.2 at 0.45 s, where it
            // stays while ScaleX finishes collapsing.
            DoubleAnimationUsingKeyFrames animation2 = new DoubleAnimationUsingKeyFrames();
            animation2.BeginTime = new Nullable<TimeSpan>(TimeSpan.Parse("00:00:00"));
            animation2.KeyFrames.Add(new SplineDoubleKeyFrame(1, KeyTime.FromTimeSpan(TimeSpan.Parse("00:00:00")), new KeySpline(0.5, 0.5, 0.5, 0.5)));
            animation2.KeyFrames.Add(new SplineDoubleKeyFrame(1.15, KeyTime.FromTimeSpan(TimeSpan.Parse("00:00:00.15")), new KeySpline(0.5, 0.5, 0.5, 0.5)));
            animation2.KeyFrames.Add(new SplineDoubleKeyFrame(0.2, KeyTime.FromTimeSpan(TimeSpan.Parse("00:00:00.45")), new KeySpline(0.5, 0.5, 0.5, 0.5)));

            Storyboard.SetTargetProperty(animation2, new PropertyPath("(UIElement.RenderTransform).(ScaleTransform.ScaleY)"));
            storyboard.Children.Add(animation2);

            return storyboard;
        }      


        /// <summary>   
        ///     Returns a Storyboard which will shrink down to small point (root x/y)
        /// </summary>   
        public static Storyboard CreateExpandIn()
        {
            // This is the reverse of CreateExpandOut: width opens first, then height grows with an
            // overshoot, with the same 0.7 s total.
            Storyboard storyboard = new Storyboard();

            // ScaleX goes linearly from 0 at the start to full width 1 at 0.25 s.
            DoubleAnimationUsingKeyFrames animation1 = new DoubleAnimationUsingKeyFrames();
            animation1.BeginTime = new Nullable<TimeSpan>(TimeSpan.Parse("00:00:00"));
            animation1.KeyFrames.Add(new SplineDoubleKeyFrame(0, KeyTime.FromTimeSpan(TimeSpan.Parse("00:00:00")), new KeySpline(0.5, 0.5, 0.5, 0.5)));
            animation1.KeyFrames.Add(new SplineDoubleKeyFrame(1, KeyTime.FromTimeSpan(TimeSpan.Parse("00:00:00.25")), new KeySpline(0.5, 0.5, 0.5, 0.5)));

            Storyboard.SetTargetProperty(animation1, new PropertyPath("(UIElement.RenderTransform).(ScaleTransform.ScaleX)"));
            storyboard.Children.Add(animation1);

            // ScaleY is held at 0.2 until width is full at 0.25 s, rises to 1.15 at 0.55 s, and
            // settles back to 1 at 0.7 s.
            DoubleAnimationUsingKeyFrames animation2 = new DoubleAnimationUsingKeyFrames();
            animation2.BeginTime = new Nullable<TimeSpan>(TimeSpan.Parse("00:00:00"));
            animation2.KeyFrames.Add(new SplineDoubleKeyFrame(0.2, KeyTime.FromTimeSpan(TimeSpan.Parse("00:00:00")), new KeySpline(0.5, 0.5, 0.5, 0.5)));
            animation2.KeyFrames.Add(new SplineDoubleKeyFrame(0.2, KeyTime.FromTimeSpan(TimeSpan.Parse("00:00:00.25")), new KeySpline(0.5, 0.5, 0.5, 0.5)));
            animation2.KeyFrames.Add(new SplineDoubleKeyFrame(1.15, KeyTime.FromTimeSpan(TimeSpan.Parse("00:00:00.55")), new KeySpline(0.5, 0.5, 0.5, 0.5)));
            animation2.KeyFrames.Add(new SplineDoubleKeyFrame(1, KeyTime.FromTimeSpan(TimeSpan.Parse("00:00:00.7")), new KeySpline(0.5, 0.5, 0.5, 0.5)));
            
            Storyboard.SetTargetProperty(animation2, new PropertyPath("(UIElement.RenderTransform).(ScaleTransform.ScaleY)"));
            storyboard.Children.Add(animation2);

            return storyboard;
        } 
    }
}
