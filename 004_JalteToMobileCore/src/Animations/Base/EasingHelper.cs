/*
 * Translates the EasingType enum, which XAML can set, into the matching Xamarin.Forms Easing
 * instance that drives an animation.
 */
#region using

using Xamarin.Forms;

#endregion

namespace JalteTo.Mobile.Core.Animations.Base
{
    /// <summary>
    /// Maps EasingType to the Xamarin.Forms easing of the same name.
    /// </summary>
    public static class EasingHelper
    {
        #region Methods

        public static Easing GetEasing(EasingType type)
        {
            // Each named case returns the Forms easing of the same name; for example,
            // EasingType.SinOut gives Easing.SinOut.
            switch (type)
            {
                case EasingType.BounceIn: return Easing.BounceIn;
                case EasingType.BounceOut: return Easing.BounceOut;
                case EasingType.CubicIn: return Easing.CubicIn;
                case EasingType.CubicInOut: return Easing.CubicInOut;
                case EasingType.CubicOut: return Easing.CubicOut;
                case EasingType.SinIn: return Easing.SinIn;
                case EasingType.SinInOut: return Easing.SinInOut;
                case EasingType.SinOut: return Easing.SinOut;
                case EasingType.SpringIn: return Easing.SpringIn;
                case EasingType.SpringOut: return Easing.SpringOut;
                // Linear, and any value without its own case, including numbers outside the enum's
                // names, fall back to Easing.Linear.
                default: return Easing.Linear;
            }
        }

        #endregion
    }
}
