/*
 * Names eleven easing curves: bounce, cubic, linear, sine and spring variants, in in, out and
 * sometimes in-out forms.
 */
namespace JalteTo.Mobile.Core.Animations.Base
{
    /// <summary>
    /// Easing type
    /// </summary>
    public enum EasingType
    {
        BounceIn, 
        BounceOut, 
        CubicIn, 
        CubicInOut,
        CubicOut, 
        Linear, 
        SinIn,
        SinInOut,
        SinOut,
        SpringIn,
        SpringOut,
    }
}
