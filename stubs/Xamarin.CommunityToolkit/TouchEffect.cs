// Stand-in for the NuGet package Xamarin.CommunityToolkit: Xamarin.CommunityToolkit.Effects.TouchEffect.
// The attached command properties are held on the view; the platform (here the phone stand-in) runs them
// on a tap (GetCommand / GetCommandParameter) and on a long press (GetLongPressCommand / GetLongPressCommandParameter).
using System.Windows.Input;
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.Effects
{
    public class TouchEffect : RoutingEffect
    {
        #region Attached properties

        /// <summary>
        /// These attached properties only store their value. In the toolkit, setting one also adds
        /// a TouchEffect to the view's Effects; here nothing is added, and the host reads the
        /// commands back through the getters.
        /// </summary>
        public static readonly BindableProperty CommandProperty = BindableProperty.CreateAttached(
            "Command", typeof(ICommand), typeof(TouchEffect), default(ICommand));

        public static readonly BindableProperty CommandParameterProperty = BindableProperty.CreateAttached(
            "CommandParameter", typeof(object), typeof(TouchEffect), default(object));

        public static readonly BindableProperty LongPressCommandProperty = BindableProperty.CreateAttached(
            "LongPressCommand", typeof(ICommand), typeof(TouchEffect), default(ICommand));

        public static readonly BindableProperty LongPressCommandParameterProperty = BindableProperty.CreateAttached(
            "LongPressCommandParameter", typeof(object), typeof(TouchEffect), default(object));

        public static ICommand GetCommand(BindableObject bindable) => (ICommand)bindable.GetValue(CommandProperty);

        public static void SetCommand(BindableObject bindable, ICommand value) => bindable.SetValue(CommandProperty, value);

        public static object GetCommandParameter(BindableObject bindable) => bindable.GetValue(CommandParameterProperty);

        public static void SetCommandParameter(BindableObject bindable, object value) => bindable.SetValue(CommandParameterProperty, value);

        public static ICommand GetLongPressCommand(BindableObject bindable) => (ICommand)bindable.GetValue(LongPressCommandProperty);

        public static void SetLongPressCommand(BindableObject bindable, ICommand value) => bindable.SetValue(LongPressCommandProperty, value);

        public static object GetLongPressCommandParameter(BindableObject bindable) => bindable.GetValue(LongPressCommandParameterProperty);

        public static void SetLongPressCommandParameter(BindableObject bindable, object value) => bindable.SetValue(LongPressCommandParameterProperty, value);

        #endregion

        #region Constructors

        public TouchEffect() : base("Xamarin.CommunityToolkit.TouchEffect")
        {
        }

        #endregion
    }
}
