/*
 * Gives animations declared in XAML three bindable settings: a target element, a duration and an
 * easing type. Begin and Reset hand straight to the subclass's abstract BeginAnimation and
 * ResetAnimation.
 */
#region using

using System.Threading.Tasks;
using Xamarin.Forms;

#endregion

namespace JalteTo.Mobile.Core.Animations.Base
{
    /// <summary>
    /// Base of the XAML animations: a target, a duration in milliseconds and an easing; Begin and
    /// Reset run the subclass's animation.
    /// </summary>
    public abstract class AnimationBase : BindableObject
    {
        #region BindableProperties

        public static readonly BindableProperty TargetProperty =
            BindableProperty.Create(nameof(Target), typeof(VisualElement), typeof(AnimationBase));

        /// <summary>
        /// Kept as text, defaulting to "1000". This class never parses it, so any conversion
        /// happens in the subclass.
        /// </summary>
        public static readonly BindableProperty DurationProperty =
            BindableProperty.Create(nameof(Duration), typeof(string), typeof(AnimationBase), "1000");

        /// <summary>
        /// Defaults to Linear; EasingHelper.GetEasing turns the value into a Forms easing.
        /// </summary>
        public static readonly BindableProperty EasingProperty =
            BindableProperty.Create(nameof(Easing), typeof(EasingType), typeof(AnimationBase), EasingType.Linear);

        #endregion

        #region Properties

        public VisualElement Target
        {
            get => (VisualElement)GetValue(TargetProperty);
            set => SetValue(TargetProperty, value);
        }

        public string Duration
        {
            get => (string)GetValue(DurationProperty);
            set => SetValue(DurationProperty, value);
        }

        public EasingType Easing
        {
            get => (EasingType)GetValue(EasingProperty);
            set => SetValue(EasingProperty, value);
        }

        #endregion

        #region Methods

        protected abstract Task BeginAnimation();

        protected abstract Task ResetAnimation();

        /// <summary>
        /// Returns the subclass's task without awaiting it, so callers await the running animation
        /// themselves.
        /// </summary>
        public Task Begin()
        {
            return BeginAnimation();
        }

        public Task Reset()
        {
            return ResetAnimation();
        }

        #endregion
    }
}
