/*
 * Fades the animation's target view to a bindable opacity value. BeginAnimation runs Xamarin.Forms
 * FadeTo over the inherited Duration, using the curve EasingHelper picks for Easing.
 * ResetAnimation snaps the target back to fully transparent at once. Both throw when no Target has
 * been set.
 */
#region using

using JalteTo.Mobile.Core.Animations.Base;
using JalteTo.Mobile.Core.Helpers;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

#endregion

namespace JalteTo.Mobile.Core.Animations
{
    /// <summary>
    /// FadeToAnimation class
    /// </summary>
    public class FadeToAnimation : AnimationBase
    {
        #region BindableProperties

        public static readonly BindableProperty OpacityProperty = BindableProperty.Create(
            propertyName: "Opacity",
            returnType: typeof(double),
            declaringType: typeof(FadeToAnimation),
            defaultValue: 0.0,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                var behavior = (FadeToAnimation)bindable;
                behavior.Opacity = (double)newValue;
            });

        #endregion

        #region Lifecycle

        #endregion

        #region Properties

        public double Opacity
        {
            get => (double)GetValue(OpacityProperty);
            set => SetValue(OpacityProperty, value);
        }
        #endregion

        #region Methods

        protected override Task BeginAnimation()
        {

            if (Target == null)
            {
                throw new NullReferenceException("Null Target property.");
            }

            // Convert.ToUInt32 turns Duration into the unsigned millisecond length FadeTo expects;
            // a negative value throws an OverflowException.
            return Target.FadeTo(Opacity, Convert.ToUInt32(Duration), EasingHelper.GetEasing(Easing));
        }

        protected override Task ResetAnimation()
        {
            if (Target == null)
            {
                throw new NullReferenceException("Null Target property.");
            }

            // A zero length with no easing applies opacity 0.0 immediately, so the next
            // BeginAnimation fades in from invisible.
            return Target.FadeTo(0.0, 0, null);
        }
        #endregion
    }
}
