/*
 * Restricts a password-style entry to digits and runs a bound command when it holds a full PIN.
 * The constructor sets a numeric keyboard, centered text, masking and a length limit of 4. Each
 * text change is checked in OnTextChanged: valid text goes to the base handler, while invalid text
 * is reverted by writing the previous value back to Text.
 */
namespace JalteTo.Mobile.Controls
{
    using System;
    using System.Text.RegularExpressions;
    using System.Windows.Input;
    using JalteTo.Mobile.Core.Exceptions;
    using JalteTo.Mobile.Core.Extensions;
    using Xamarin.Essentials;
    using Xamarin.Forms;

    public class CustomPinEntry : CustomEntry
    { 
        /// <summary>
        /// Bindable command with no default value; it runs with a null parameter, and only when
        /// CanExecute(null) returns true.
        /// </summary>
        public static BindableProperty CommandPinCompletedProperty = BindableProperty.Create(
                    "CommandPinCompleted",
                    typeof(ICommand),
                    typeof(CustomPinEntry),
                    default,
                    BindingMode.OneWay,
                    default,
                    default,
                    default,
                    default,
                    default);

        public ICommand CommandPinCompleted
        {
            get
            {
                return (ICommand)GetValue(CommandPinCompletedProperty);
            }

            set
            {
                SetValue(CommandPinCompletedProperty, value);
            }
        }

        public CustomPinEntry()
        {
            try
            {
                Keyboard = Keyboard.Numeric;
                HorizontalTextAlignment = TextAlignment.Center;
                IsPassword = true;
                // This limit matches the literal 4 tested in OnTextChanged, and the command fires
                // only at that exact length.
                MaxLength = 4;
                CharacterSpacing = 50;
                SelectAllOnFocus = true;
            }
            catch (Exception e)
            {
                // Setup failures are handled here and not rethrown, so the control is still
                // created with whichever settings were applied before the failure.
                ExceptionHandler.HandleException(e);
            }
        }

        protected override void OnTextChanged(string oldValue, string newValue)
        {
            try
            {
                bool retval = true;
                // Null text counts as empty. Exactly four digits run the base handler and then the
                // command with a null parameter; four characters that are not all digits are rejected below.
                if (newValue.EmptyIfNull().Length == 4 && Regex.IsMatch(newValue, @"^[0-9]+$"))
                {
                    base.OnTextChanged(oldValue, newValue);

                    if ((CommandPinCompleted != null) && CommandPinCompleted.CanExecute(null))
                    {
                        CommandPinCompleted.Execute(null);
                    }
                }
                else
                {
                    // Null or empty text leaves retval true, so clearing the field is accepted and
                    // passed to the base handler.
                    if (newValue.EmptyIfNull().Length > 0)
                    {
                        // Text longer than MaxLength is rejected without running the digit
                        // pattern.
                        if (newValue.Length > MaxLength)
                        {
                            retval = false;
                        }
                        else
                        {
                            retval = Regex.IsMatch(newValue, @"^[0-9]+$");
                        }
                    }

                    if (retval)
                    {
                        base.OnTextChanged(oldValue, newValue);
                    }
                    else
                    {
                        // For example, typing "a" after "12" gives "12a", which fails the digit
                        // pattern, so Text goes back to "12".
                        Text = oldValue;
                    }
                }
            }
            catch (Exception e)
            {
                // Unlike the constructor, errors here are logged and then rethrown to the caller.
                ExceptionHandler.LogException(e);
                throw;
            }
        }
    }
}
