/*
 * A list cell that shows a label and a text value and, when tapped, runs an optional command and
 * then, if prompts are enabled, asks the user for a new value through a text or date dialog.
 * Bindable properties carry the label, text, typed value, commands and prompt settings. The tap
 * handler reads these properties and writes the chosen result back into Text and Value before
 * running the value-changed command. When the binding context is a ViewModelBase, its IsBusy flag
 * blocks overlapping taps while a prompt is open. Changes to Text raise a change notice for the
 * masked TextPassword so a password display stays current.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Windows.Input;
using JalteTo.Mobile.Core.Exceptions;
using JalteTo.Mobile.Core.Services;
using JalteTo.Mobile.Core.Resources;
using Acr.UserDialogs;
using JalteTo.Mobile.Core.Base;

namespace JalteTo.Mobile.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CustomViewCell : ViewCell
    {
        #region Properties

        public static BindableProperty LabelProperty =
            BindableProperty.Create("Label",
                typeof(string),
                typeof(CustomViewCell),
                null,
                BindingMode.OneWay
            );

        public string Label
        {
            get { return (string)GetValue(LabelProperty); }
            set { SetValue(LabelProperty, value); }
        }

        /// <summary>
        /// Binds two-way so that a value the prompt writes into Text flows back to the bound
        /// source; its change callback keeps TextPassword in step.
        /// </summary>
        public static BindableProperty TextProperty =
            BindableProperty.Create("Text",
                typeof(string),
                typeof(CustomViewCell),
                null,
                BindingMode.TwoWay,
                propertyChanged: OnTextChanged
            );

        public static BindableProperty CommandTappedProperty =
            BindableProperty.Create("CommandTapped",
                typeof(ICommand),
                typeof(CustomViewCell),
                null,
                BindingMode.OneWay
            );

        public static BindableProperty CommandTappedParameterProperty =
            BindableProperty.Create("CommandTappedParameter",
                typeof(object),
                typeof(CustomViewCell),
                null,
                BindingMode.OneWay
            );

        public static BindableProperty InputTypeProperty =
            BindableProperty.Create("InputType",
                typeof(InputType),
                typeof(CustomViewCell),
                InputType.Default,
                BindingMode.OneWay
            );

        public static BindableProperty IsPromptEnabledProperty =
            BindableProperty.Create("IsPromptEnabled",
                typeof(bool),
                typeof(CustomViewCell),
                true,
                BindingMode.OneWay
            );

        public static BindableProperty IsPasswordProperty =
            BindableProperty.Create("IsPassword",
                typeof(bool),
                typeof(CustomViewCell),
                false,
                BindingMode.OneWay
            );

        public static BindableProperty CommandValueChangedProperty =
            BindableProperty.Create("CommandValueChanged",
                typeof(ICommand),
                typeof(CustomViewCell),
                null,
                BindingMode.OneWay
            );

        /// <summary>
        /// The constructor sets this to Text, so a cell prompts for a string unless a binding or
        /// setter picks Date.
        /// </summary>
        public static BindableProperty PromptTypeProperty =
            BindableProperty.Create("PromptType",
                typeof(CustomViewCellPromptType),
                typeof(CustomViewCell),
                null,
                BindingMode.OneWay
            );

        /// <summary>
        /// Holds the typed result: the string for text prompts and the picked DateTime for date
        /// prompts, which the date prompt reads back as its starting date.
        /// </summary>
        public static BindableProperty ValueProperty =
            BindableProperty.Create("Value",
                typeof(object),
                typeof(CustomViewCell),
                null,
                BindingMode.OneWay
            );
        #endregion

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set
            {
                SetValue(TextProperty, value);
            }
        }

        /// <summary>
        /// Returns ten asterisks whatever the real length, and an empty string when Text is null or
        /// empty, so the display never reveals how long the value is.
        /// </summary>
        public string TextPassword { get { if (!string.IsNullOrEmpty(Text)) return "**********"; else return string.Empty; } }

        public ICommand CommandTapped
        {
            get { return (ICommand)GetValue(CommandTappedProperty); }
            set { SetValue(CommandTappedProperty, value); }
        }

        public object CommandTappedParameter
        {
            get { return GetValue(CommandTappedParameterProperty); }
            set { SetValue(CommandTappedParameterProperty, value); }
        }

        public InputType InputType
        {
            get { return (InputType)GetValue(InputTypeProperty); }
            set { SetValue(InputTypeProperty, value); }
        }

        public bool IsPromptEnabled
        {
            get { return (bool)GetValue(IsPromptEnabledProperty); }
            set { SetValue(IsPromptEnabledProperty, value); }
        }

        public bool IsPassword
        {
            get { return (bool)GetValue(IsPasswordProperty); }
            set { SetValue(IsPasswordProperty, value); }
        }

        public ICommand CommandValueChanged
        {
            get { return (ICommand)GetValue(CommandValueChangedProperty); }
            set { SetValue(CommandValueChangedProperty, value); }
        }

        public CustomViewCellPromptType PromptType
        {
            get { return (CustomViewCellPromptType)GetValue(PromptTypeProperty); }
            set { SetValue(PromptTypeProperty, value); }
        }

        public object Value
        {
            get { return GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        /// <summary>
        /// TextPassword has no bindable property of its own, so nothing would notify its bindings
        /// when Text changes; this callback raises that notice, but only when IsPassword is set.
        /// Any exception is passed to the shared handler rather than thrown into the binding
        /// system.
        /// </summary>
        private static void OnTextChanged(BindableObject bindable, object oldValue, object newValue)
        {
            try
            {
                var control = (CustomViewCell)bindable;

                if (control != null)
                {
                    if (control.IsPassword)
                    {
                        control.OnPropertyChanged("TextPassword");
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }

        public CustomViewCell()
        {
            try
            {
                InitializeComponent();
                PromptType = CustomViewCellPromptType.Text;

                // Removing the handler before adding it keeps it attached to this cell exactly
                // once.
                Tapped -= CustomViewCell_Tapped;
                Tapped += CustomViewCell_Tapped;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// Runs CommandTapped first, then, when prompts are enabled, shows the dialog for
        /// PromptType and stores the answer. Exceptions go to the shared handler, and the finally
        /// block releases the view model's busy flag.
        /// </summary>
        private async void CustomViewCell_Tapped(object sender, EventArgs e)
        {
            ViewModelBase VM = null;

            if (BindingContext is ViewModelBase)
            {
                VM = (ViewModelBase)BindingContext;
            }

            // A second tap while an earlier prompt is still awaited finds IsBusy set and returns
            // here, so no command runs and no second dialog opens.
            if (VM != null && VM.IsBusy)
            {
                return;
            }

            try
            {
                // The view model is marked busy only when a prompt will follow; a cell with
                // prompts disabled runs CommandTapped without touching IsBusy.
                if (VM != null && IsPromptEnabled)
                {
                    VM.IsBusy = true;
                }

                // The same CommandTappedParameter is used for both the CanExecute check and the
                // call.
                if (CommandTapped != null && CommandTapped.CanExecute(CommandTappedParameter))
                {
                    CommandTapped.Execute(CommandTappedParameter);
                }

                if (IsPromptEnabled)
                {
                    switch (PromptType)
                    {
                        case CustomViewCellPromptType.Text:
                            var result = await CoreMessageDialog.PromptStringAsync(null,
                                Label,
                                AppResources.Accept,
                                AppResources.Cancel,
                                Text,
                                InputType
                            );

                            // A null result means the dialog was cancelled, so Text, Value and the
                            // command stay untouched; an empty string is still accepted as a new
                            // value.
                            if (result != null)
                            {
                                Text = result;
                                Value = Text;

                                // The command receives the entered string itself.
                                if (CommandValueChanged != null && CommandValueChanged.CanExecute(result))
                                {
                                    CommandValueChanged.Execute(result);
                                }
                            }

                            break;

                        case CustomViewCellPromptType.Date:
                            DateTime? initialDate = null;

                            // A previous date pick stores a DateTime in Value, so it becomes the
                            // dialog's starting date; any other value, such as a string, leaves
                            // the start date null.
                            if (Value is DateTime)
                            {
                                initialDate = (DateTime)Value;
                            }

                            var date = await CoreMessageDialog.PromptDateAsync(Label, initialDate);

                            if (date.HasValue)
                            {
                                // Boxing the non-null DateTime? stores a plain DateTime, which is
                                // why the type check above matches on the next tap.
                                Value = date;
                                // The format gives a two-digit day, the current culture's short
                                // month name and a four-digit year, and the command below receives
                                // this text rather than the DateTime.
                                Text = date.Value.ToString("dd MMM yyyy");

                                if (CommandValueChanged != null && CommandValueChanged.CanExecute(Text))
                                {
                                    CommandValueChanged.Execute(Text);
                                }
                            }

                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
            finally
            {
                // Mirrors the condition that set IsBusy, so the flag is cleared on success, cancel
                // or exception alike.
                if (VM != null && IsPromptEnabled)
                {
                    VM.IsBusy = false;
                }
            }
        }
    }
}
