/*
 * A Switch that runs a bound command each time it is toggled, in either direction. Any exception
 * from subscribing or from the command goes to ExceptionHandler and does not propagate.
 */
using System;
using System.Windows.Input;
using JalteTo.Mobile.Core.Exceptions;
using Xamarin.Forms;

namespace JalteTo.Mobile.Controls
{
    public class CustomSwitch : Switch
    {
        public static BindableProperty CommandSwitchedProperty = BindableProperty.Create(
                nameof(CommandSwitched),
                typeof(ICommand),
                typeof(CustomSwitch), defaultBindingMode: BindingMode.OneWay);

        public ICommand CommandSwitched
        {
            get { return (ICommand)GetValue(CommandSwitchedProperty); }
            set { SetValue(CommandSwitchedProperty, value); }
        }

        public CustomSwitch()
        {
            try
            {
                // Removing the handler before adding it keeps exactly one subscription.
                this.Toggled -= CustomSwitch_Toggled;
                this.Toggled += CustomSwitch_Toggled;
            }
            catch(Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }

        private void CustomSwitch_Toggled(object sender, ToggledEventArgs e)
        {
            try
            {
                // The command gets a null parameter, not the new toggle state, so its CanExecute
                // must accept null.
                if (CommandSwitched != null && CommandSwitched.CanExecute(null))
                {
                    CommandSwitched.Execute(null);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }
    }
}
