/*
 * Extends the text entry with two bindable hooks: one selects the whole text on focus, and the
 * other is a command that receives each new text. The constructor wires the focus handler. Text
 * changes reach the command through the OnTextChanged override. Focus-path errors are shown to the
 * user, while text-change errors are logged and thrown on to the caller.
 */
using System;
using System.Windows.Input;
using JalteTo.Mobile.Core.Exceptions;
using Xamarin.Forms;

namespace JalteTo.Mobile.Controls
{
    public class CustomEntry : Entry
    {
        #region Bindable Values
        /// <summary>
        /// One-way and false by default, so nothing is selected on focus unless this is set.
        /// </summary>
        public static BindableProperty SelectAllOnFocusProperty =
            BindableProperty.Create(propertyName: "SelectAllOnFocus",
                                    returnType: typeof(bool),
                                    declaringType: typeof(CustomEntry),
                                    defaultValue: false,
                                    propertyChanged: null,
                                    defaultBindingMode: BindingMode.OneWay);

        /// <summary>
        /// Selects the whole text when the entry gets the focus
        /// </summary>
        public bool SelectAllOnFocus
        {
            get => (bool)GetValue(SelectAllOnFocusProperty);
            set => SetValue(SelectAllOnFocusProperty, value);
        }

        /// <summary>
        /// Runs on every text change, with the new text as parameter
        /// </summary>
        public static BindableProperty CommandTextChangedProperty =
            BindableProperty.Create(propertyName: "CommandTextChanged",
                                    returnType: typeof(ICommand),
                                    declaringType: typeof(CustomEntry),
                                    defaultValue: null,
                                    propertyChanged: null,
                                    defaultBindingMode: BindingMode.OneWay);

        public ICommand CommandTextChanged
        {
            get => (ICommand)GetValue(CommandTextChangedProperty);
            set => SetValue(CommandTextChangedProperty, value);
        }
        #endregion

        /// <summary>
        /// Removing the handler before adding it keeps at most one subscription, so the selection
        /// never runs twice for one focus.
        /// </summary>
        public CustomEntry()
        {
            try
            {
                Focused -= CustomEntry_Focused;
                Focused += CustomEntry_Focused;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }

        #region Overrides
        protected override void OnTextChanged(string oldValue, string newValue)
        {
            try
            {
                base.OnTextChanged(oldValue, newValue);

                // The base handling runs first. The command then receives the new text, but only
                // if one is bound and CanExecute accepts that same text. For example, typing 'c'
                // after 'ab' passes 'abc'.
                if (CommandTextChanged != null && CommandTextChanged.CanExecute(newValue))
                {
                    CommandTextChanged.Execute(newValue);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.LogException(ex);
                throw ex;
            }
        }
        #endregion

        #region Event handlers
        private void CustomEntry_Focused(object sender, FocusEventArgs e)
        {
            try
            {
                // Null or empty text is skipped. Otherwise the caret moves to 0 and the selection
                // spans the whole text, so 'abc' gives start 0 and length 3.
                if (SelectAllOnFocus && !string.IsNullOrEmpty(Text))
                {
                    CursorPosition = 0;
                    SelectionLength = Text.Length;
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
