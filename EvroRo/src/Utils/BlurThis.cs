// File:    BlurThis.cs

using System;
using System.Windows.Media.Effects;
using System.Windows.Media.Animation;
using System.Windows;
using System.Windows.Controls;

namespace EvroRo.Utils
{
    /// <summary>
    /// Puts a Gaussian blur on an element, animates its radius, and removes the effect again on
    /// Dispose.
    /// </summary>
    class BlurThis : IDisposable
    {
        BlurEffect blurFX;
        UIElement _control;

        public BlurThis(UIElement control, double milliseconds)
        {
            this._control = control;

            blurFX = new System.Windows.Media.Effects.BlurEffect();
            // The animation started in the constructor replaces this radius of 4 straight away, so
            // the visible radius runs from 0 up to 1.5.
            blurFX.Radius = 4d;
            blurFX.KernelType = System.Windows.Media.Effects.KernelType.Gaussian;
            blurFX.RenderingBias = System.Windows.Media.Effects.RenderingBias.Performance;

            _control.Effect = blurFX;
            Animate(milliseconds);
        }

        /// <summary>
        /// BeginAnimation replaces any running radius animation, so calling this again restarts
        /// from 0. For example, 300 reaches 1.5 after 300 ms and then holds it.
        /// </summary>
        public void Animate(double milliseconds)
        {
            DoubleAnimation oBlurAnimCache = new DoubleAnimation(0.00d, 1.5d, new Duration(TimeSpan.FromMilliseconds(milliseconds)));
            blurFX.BeginAnimation(BlurEffect.RadiusProperty, oBlurAnimCache);
        }

        /// <summary>
        /// Clearing Effect removes the blur whatever the animation has reached.
        /// </summary>
        public void Dispose()
        {
            _control.Effect = null;
            _control = null;
        }
    }
}
