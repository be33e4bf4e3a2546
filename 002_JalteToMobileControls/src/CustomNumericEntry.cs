/*
 * A numeric text entry that keeps a nullable decimal Value and its displayed Text in step. While
 * the user types, the TextChanged handler reverts any edit that cannot parse as a decimal, or that
 * starts with a minus sign when PositiveOnly is set. When focus is lost, the text is checked
 * against MinValue and, if enabled, MaxValue, then snapped to MultipleValue, stored in Value, and
 * reported through the OnValueChanged event and OnValueChangedCommand. Whenever Value changes, the
 * binding context changes or entry is completed, Text is rebuilt from Value using an "N" format
 * with DecimalPlaces digits.
 */
using System;
using System.Windows.Input;
using JalteTo.Mobile.Core.Exceptions;
using JalteTo.Mobile.Core.Helpers;
using JalteTo.Mobile.Core.Services;
using Xamarin.Forms;

namespace JalteTo.Mobile.Controls
{
    public class CustomNumericEntry : CustomEntry
    {
        #region State
        /// <summary>
        /// Re-entrancy guard for the TextChanged handler: while it is false the handler returns at
        /// once, so the handler's own revert of Text does not start a second validation pass. It is
        /// public, so outside code can also switch the filtering off.
        /// </summary>
        private bool _shouldReactToTextChanged = true;

        public bool ShouldReactToTextChanged
        {
            get => _shouldReactToTextChanged;
            set => _shouldReactToTextChanged = value;
        }
        #endregion

        #region Bindable Values
        /// <summary>
        /// Digits after the decimal point, used in the "N" display format and when converting Text
        /// into Value on unfocus. When it is null, display uses plain "N", which takes the current
        /// culture's default digit count, and the unfocus conversion gets no digit count.
        /// </summary>
        public static readonly BindableProperty DecimalPlacesProperty =
            BindableProperty.Create(propertyName: "DecimalPlaces",
                                    returnType: typeof(int?),
                                    declaringType: typeof(CustomNumericEntry),
                                    defaultValue: 0,
                                    propertyChanged: null,
                                    defaultBindingMode: BindingMode.TwoWay);

        public int? DecimalPlaces
        {
            get => (int?)GetValue(DecimalPlacesProperty);
            set => SetValue(DecimalPlacesProperty, value);
        }

        public static readonly BindableProperty MaxValueProperty =
            BindableProperty.Create(propertyName: "MaxValue",
                                    returnType: typeof(decimal),
                                    declaringType: typeof(CustomNumericEntry),
                                    defaultValue: default(decimal),
                                    propertyChanged: null,
                                    defaultBindingMode: BindingMode.TwoWay);

        /// <summary>
        /// If you don't want a default maximum, leave this unset
        /// </summary>
        public decimal MaxValue
        {
            get => (decimal)GetValue(MaxValueProperty);
            set => SetValue(MaxValueProperty, value);
        }

        /// <summary>
        /// Run on unfocus after the OnValueChanged event, with Value, or 0 when null, as the
        /// argument to both CanExecute and Execute.
        /// </summary>
        public static BindableProperty OnValueChangedCommandProperty =
            BindableProperty.Create(propertyName: "OnValueChangedCommand",
                                    returnType: typeof(ICommand),
                                    declaringType: typeof(CustomNumericEntry),
                                    defaultValue: null,
                                    propertyChanged: null,
                                    defaultBindingMode: BindingMode.TwoWay);

        public ICommand OnValueChangedCommand
        {
            get => (ICommand)GetValue(OnValueChangedCommandProperty);
            set => SetValue(OnValueChangedCommandProperty, value);
        }

        /// <summary>
        /// Within this class only the unfocus handler writes it; any change, including one from a
        /// binding, runs OnValuePropertyChanged, which reformats Text.
        /// </summary>
        public static readonly BindableProperty ValueProperty =
            BindableProperty.Create(propertyName: "Value",
                                    returnType: typeof(decimal?),
                                    declaringType: typeof(CustomNumericEntry),
                                    defaultValue: null,
                                    propertyChanged: OnValuePropertyChanged,
                                    defaultBindingMode: BindingMode.TwoWay);

        public decimal? Value
        {
            get => (decimal?)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        public static readonly BindableProperty WholeNumbersProperty =
            BindableProperty.Create(propertyName: "WholeNumbers",
                                    returnType: typeof(int),
                                    declaringType: typeof(CustomNumericEntry),
                                    defaultValue: 0,
                                    propertyChanged: null,
                                    defaultBindingMode: BindingMode.TwoWay);

        public int WholeNumbers
        {
            get => (int)GetValue(WholeNumbersProperty);
            set => SetValue(WholeNumbersProperty, value);
        }

        /// <summary>
        /// Flag indicating whether or not notification messages should appear to the user.
        /// <para>
        ///     This will set the control to not show a message like:
        ///     <list type="bullet">
        ///        <item>Minimum value is X.</item>
        ///        <item>Maximum value is X.</item>
        ///        <item>The value has been rounded to X.</item>
        ///     </list>
        /// </para>
        /// </summary>
        public static readonly BindableProperty ShowMessageProperty =
            BindableProperty.Create(propertyName: "ShowMessage",
                                    returnType: typeof(bool),
                                    declaringType: typeof(CustomNumericEntry),
                                    defaultValue: false,
                                    propertyChanged: null,
                                    defaultBindingMode: BindingMode.TwoWay);

        public bool ShowMessage
        {
            get => (bool)GetValue(ShowMessageProperty);
            set => SetValue(ShowMessageProperty, value);
        }

        public static readonly BindableProperty BreakingNumberRulesIsAllowedProperty =
            BindableProperty.Create(propertyName: "BreakingNumberRulesIsAllowed",
                                    returnType: typeof(bool),
                                    declaringType: typeof(CustomNumericEntry),
                                    defaultValue: false,
                                    propertyChanged: null,
                                    defaultBindingMode: BindingMode.TwoWay);

        public bool BreakingNumberRulesIsAllowed
        {
            get => (bool)GetValue(BreakingNumberRulesIsAllowedProperty);
            set => SetValue(BreakingNumberRulesIsAllowedProperty, value);
        }

        public static readonly BindableProperty PositiveOnlyProperty =
            BindableProperty.Create(propertyName: "PositiveOnly",
                                    returnType: typeof(bool),
                                    declaringType: typeof(CustomNumericEntry),
                                    defaultValue: false,
                                    propertyChanged: null,
                                    defaultBindingMode: BindingMode.TwoWay);

        public bool PositiveOnly
        {
            get => (bool)GetValue(PositiveOnlyProperty);
            set => SetValue(PositiveOnlyProperty, value);
        }

        /// <summary>
        /// Lower bound checked on unfocus; null turns the check off. Zero is always let through, so
        /// with MinValue 10 an entry of 0 is accepted and 5 is rejected. The constructor sets it to
        /// 0, so by default every non-zero negative entry fails.
        /// </summary>
        public static readonly BindableProperty MinValueProperty =
            BindableProperty.Create(propertyName: "MinValue",
                                    returnType: typeof(decimal?),
                                    declaringType: typeof(CustomNumericEntry),
                                    defaultValue: null,
                                    propertyChanged: null,
                                    defaultBindingMode: BindingMode.TwoWay);

        public decimal? MinValue
        {
            get => (decimal?)GetValue(MinValueProperty);
            set
            {
                try
                {
                    SetValue(MinValueProperty, value);
                }
                catch(Exception ex)
                {
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Snapping only runs when this is greater than zero, so the constructor's value of 0
        /// leaves it off.
        /// </summary>
        public static readonly BindableProperty MultipleValueProperty =
            BindableProperty.Create(propertyName: "MultipleValue",
                                    returnType: typeof(decimal),
                                    declaringType: typeof(CustomNumericEntry),
                                    defaultValue: default(decimal),
                                    propertyChanged: null,
                                    defaultBindingMode: BindingMode.TwoWay);

        /// <summary>
        /// If you want the value to be a multiple of a given number like rounding, try setting the multiple as 5 which would ensure the value you set doesn't exceed maximum and is only in 5s, i.e. End value could be 55, 50, 45, 40, 35, etc.
        /// </summary>
        public decimal? MultipleValue
        {
            get => (decimal?)GetValue(MultipleValueProperty);
            set => SetValue(MultipleValueProperty, value);
        }

        /// <summary>
        /// Gates both the MaxValue rejection and the step-down after snapping to MultipleValue.
        /// Because the constructor sets MaxValue to 0, turning this on without also setting
        /// MaxValue rejects every positive entry.
        /// </summary>
        public static readonly BindableProperty CheckMaxValueProperty =
           BindableProperty.Create(propertyName: "CheckMaxValue",
                                   returnType: typeof(bool),
                                   declaringType: typeof(CustomNumericEntry),
                                   defaultValue: false,
                                   propertyChanged: null,
                                   defaultBindingMode: BindingMode.TwoWay);

        public bool CheckMaxValue
        {
            get => (bool)GetValue(CheckMaxValueProperty);
            set => SetValue(CheckMaxValueProperty, value);
        }

        /// <summary>
        /// When false, empty Text becomes a formatted zero on unfocus and a null Value displays as
        /// zero; when true, a null Value displays as empty text and empty text is left uncommitted.
        /// </summary>
        public static readonly BindableProperty AllowBlankTextProperty =
            BindableProperty.Create(propertyName: "AllowBlankText",
                                    returnType: typeof(bool),
                                    declaringType: typeof(CustomNumericEntry),
                                    defaultValue: false,
                                    propertyChanged: null,
                                    defaultBindingMode: BindingMode.TwoWay);

        public bool AllowBlankText
        {
            get => (bool)GetValue(AllowBlankTextProperty);
            set => SetValue(AllowBlankTextProperty, value);
        }
        #endregion

        #region Events
        /// <summary>
        /// Raised on every unfocus with non-empty text that passes the minimum and maximum checks,
        /// even if Value did not change.
        /// </summary>
        public event EventHandler<decimal> OnValueChanged;
        #endregion

        #region Constructor
        public CustomNumericEntry()
        {
            try
            {
                WholeNumbers = -1;
                DecimalPlaces = 0;
                ShowMessage = true;
                BreakingNumberRulesIsAllowed = false;
                HorizontalTextAlignment = TextAlignment.End;

                // Number Validation Stuff
                PositiveOnly = false;
                // Together with CheckMaxValue false and MultipleValue 0, these defaults refuse
                // negatives on unfocus, set no upper bound and do no snapping.
                MinValue = default(decimal);
                MaxValue = 0;
                MultipleValue = default(decimal);
                CheckMaxValue = false;
                Keyboard = Keyboard.Numeric;
                AllowBlankText = false;
                SelectAllOnFocus = true;

                // Removing each handler before adding it keeps at most one subscription per
                // handler.
                Unfocused -= CustomNumericEntry_Unfocused;
                Unfocused += CustomNumericEntry_Unfocused;

                // If we can react to raw text changes immediately, let's do it
                TextChanged -= CustomNumericEntry_TextChanged;
                TextChanged += CustomNumericEntry_TextChanged;

                Completed -= CustomNumericEntry_Completed;
                Completed += CustomNumericEntry_Completed;

                // Perhaps we'll be lucky and binding context will already be set
                BindingContextChanged -= CustomNumericEntry_BindingContextChanged;
                BindingContextChanged += CustomNumericEntry_BindingContextChanged;
            }
            catch(Exception ex)
            {
                throw ex;
            }
        }
        #endregion

        #region Private Functions
        /// <summary>
        /// Rebuilds Text from Value: for example, Value 1234.5 with DecimalPlaces 2 becomes
        /// 1,234.50 where commas group digits. Assigning Text raises TextChanged, so the formatted
        /// string must pass decimal.TryParse there, which its default number style allows because
        /// it accepts group separators.
        /// </summary>
        private void RefreshDisplayText()
        {
            try
            {
                if(Value != null && DecimalPlaces != null)
                {
                    Text = Value.Value.ToString("N" + DecimalPlaces.Value);
                }
                else if(Value == null && AllowBlankText)
                {
                    Text = string.Empty;
                }
                else
                {
                    // Reached when Value is null and AllowBlankText is false, in which case zero
                    // is shown. It is also reached when DecimalPlaces is null, where "N" + null
                    // yields plain "N".
                    Text = (Value ?? 0).ToString("N" + DecimalPlaces);
                }
            }
            catch(Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }
        #endregion

        #region Property changed delegates
        /// <summary>
        /// Static callback registered on ValueProperty; it recovers the owning control from the
        /// bindable and reformats its Text, so a changed Value becomes visible.
        /// </summary>
        private static void OnValuePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            try
            {
                CustomNumericEntry shvmNumericEntry = bindable as CustomNumericEntry;

                if(shvmNumericEntry != null && oldValue != newValue)
                {
                    shvmNumericEntry.RefreshDisplayText();
                }
            }
            catch(Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }
        #endregion

        #region Event handlers
        /// <summary>
        /// Reformats once bindings attach, so a Value bound before the control appears is shown.
        /// </summary>
        private void CustomNumericEntry_BindingContextChanged(object sender, EventArgs e)
        {
            try
            {
                RefreshDisplayText();
            }
            catch(Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// Only rewrites Text from the stored Value; the typed text is not parsed here, because
        /// Value is updated in the unfocus handler.
        /// </summary>
        private void CustomNumericEntry_Completed(object sender, EventArgs e)
        {
            try
            {
                RefreshDisplayText();
            }
            catch(Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }

        private void CustomNumericEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if(!ShouldReactToTextChanged)
                {
                    return;
                }

                // Cleared before any Text assignment below, so the TextChanged raised by reverting
                // Text returns at once instead of validating OldTextValue again.
                ShouldReactToTextChanged = false;

                // Blank or whitespace-only text is left alone, so the field can be cleared; the
                // unfocus handler decides what empty text becomes.
                if(e.NewTextValue != null && e.NewTextValue.Trim().Length > 0)
                {
                    bool okToChange = true;

                    // With PositiveOnly set, any text starting with a minus is refused before
                    // parsing.
                    if(e.NewTextValue.StartsWith("-") && PositiveOnly)
                    {
                        okToChange = false;
                    }
                    else
                    {
                        // && binds tighter than ||, so a lone "-" or "." skips parsing and is kept
                        // as the start of a number. With PositiveOnly set, a lone "." is parsed,
                        // fails and is reverted. Typing "a" after "12" gives "12a", which fails
                        // TryParse, so Text goes back to "12".
                        if(e.NewTextValue != "-" && e.NewTextValue != "." || PositiveOnly)
                        {
                            decimal parsed;
                            if(!decimal.TryParse(e.NewTextValue, out parsed))
                            {
                                okToChange = false;
                            }
                        }
                    }

                    if(!okToChange)
                    {
                        Text = e.OldTextValue;
                    }
                }

                ShouldReactToTextChanged = true;
            }
            catch(Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// Commits the typed text in order: fill empty text, reject out-of-range values, snap to
        /// MultipleValue, store in Value, then notify. A rejection resets Text, refocuses and
        /// returns without touching Value or raising anything. Each step reads the Text left by the
        /// one before.
        /// </summary>
        private void CustomNumericEntry_Unfocused(object sender, FocusEventArgs e)
        {
            try
            {
                // An empty format, used when DecimalPlaces is null, makes ToString produce the
                // general form without group separators.
                string numericStringFormat = "";

                if(DecimalPlaces != null)
                {
                    numericStringFormat = "N" + DecimalPlaces;
                }

                // If the user fails to enter a valid value when they attempt to navigate away,
                // default the text value to zero
                if (!AllowBlankText && Text == string.Empty)
                {
                    Text = 0.ToString(numericStringFormat);
                }

                // Text that is null, or empty with AllowBlankText true, is not checked, stored or
                // reported, so Value keeps its old value.
                if (Text != null && Text.Length > 0)
                {
                    if (MinValue != null)
                    {
                        decimal val = Functions.ToDecimal(Text);

                        // The val != 0 test exempts zero from the minimum.
                        if (val != 0 && val < MinValue.Value)
                        {
                            if(ShowMessage)
                            {
                                CoreMessageDialog.Show(
                                    Translator.Translate("MSG_MinValueIs").Replace("{0}", MinValue.Value.ToString(numericStringFormat)),
                                    "",
                                    "OK");
                            }

                            // Focus() returns the cursor to the field so the entry can be
                            // corrected; returning here skips the Value update and both
                            // notifications.
                            Text = Functions.ToDecimal("0").ToString(numericStringFormat);
                            Focus();
                            return;
                        }
                    }

                    if (CheckMaxValue)
                    {
                        // With MaxValue 100, an entry of 150 shows the translated MSG_MaxValueIs
                        // text with {0} replaced by 100.
                        if (Functions.ToDecimal(Text) > MaxValue)
                        {
                            if (ShowMessage)
                            {
                                CoreMessageDialog.Show(
                                    Translator.Translate("MSG_MaxValueIs").Replace("{0}", MaxValue.ToString(numericStringFormat)),
                                    "",
                                    "OK");
                            }

                            Text = Functions.ToDecimal("0").ToString(numericStringFormat);

                            Focus();
                            return;
                        }
                    }

                    bool hasBeenRounded = false;

                    // The > 0 test keeps both null and the default 0 out of the division.
                    if (MultipleValue != null && MultipleValue > 0)
                    {
                        decimal myFinalNumber = Functions.ToDecimal(Text);
                        decimal? rDivBy = (myFinalNumber / ((decimal)MultipleValue));


                        // A zero quotient means the entry is zero, which is left as typed.
                        if (!(rDivBy == default(decimal)))
                        {
                            decimal myOldFinalNumber = Functions.ToDecimal(Text);

                            // The quotient goes through Functions.ToDecimal with 0 places and is
                            // multiplied back by MultipleValue, giving a multiple of it.
                            myFinalNumber = Functions.ToDecimal(myFinalNumber / (decimal)MultipleValue, 0) * (decimal)MultipleValue;

                            // Snapping can push the value above MaxValue even after it passed the
                            // check above, so one multiple is taken off. For example, if 48 with
                            // MaxValue 48 and a multiple of 5 snaps to 50, it ends at 45.
                            if (CheckMaxValue && myFinalNumber > MaxValue)
                                myFinalNumber -= (decimal)MultipleValue;

                            Text = myFinalNumber.ToString(numericStringFormat);

                            // Only set when ShowMessage is true; it only decides whether the
                            // rounding message appears.
                            if (myFinalNumber != myOldFinalNumber && ShowMessage)
                                hasBeenRounded = true;
                        }
                    }

                    // When the stored value differs from the old one, setting Value runs
                    // OnValuePropertyChanged, which rewrites Text through RefreshDisplayText
                    // before the comparison below.
                    if(DecimalPlaces != null)
                    {
                        Value = Functions.ToDecimal(Text, DecimalPlaces.Value);
                    }
                    else
                    {
                        Value = Functions.ToDecimal(Text);
                    }

                    // If converting with DecimalPlaces changed the number, Text is rewritten from
                    // Value and the change counts as rounding.
                    if (Value != Functions.ToDecimal(Text))
                    {
                        Text = Value.Value.ToString(numericStringFormat);
                        hasBeenRounded = true;
                    }

                    if (hasBeenRounded && ShowMessage)
                    {
                        // {0} is filled with the final Text, so the message quotes the value
                        // exactly as displayed.
                        CoreMessageDialog.Show(
                            Translator.Translate("MSG_ValueHasBeenRounded").Replace("{0}", Text),
                            "",
                            "OK");
                    }

                    // The event fires before the command; both receive Value, or 0 when it is
                    // null.
                    if(OnValueChanged != null)
                    {
                        OnValueChanged(this, Value ?? 0);
                    }

                    if(OnValueChangedCommand != null)
                    {
                        if(OnValueChangedCommand.CanExecute(Value ?? 0))
                        {
                            OnValueChangedCommand.Execute(Value ?? 0);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }
        #endregion
    }
}
