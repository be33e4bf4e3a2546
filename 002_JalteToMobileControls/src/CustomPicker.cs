/*
 * A Picker that carries extra bindable styling values and forwards selection changes to a bound
 * command. CornerRadius, BorderThickness, Padding and BorderColor are only stored here; nothing in
 * this class reads them. The constructor hooks SelectedIndexChanged, and the handler passes the
 * new SelectedIndex to CommandSelectedIndexChanged when the command is set and its CanExecute
 * allows it.
 */
using System;
using System.Windows.Input;
using JalteTo.Mobile.Core.Exceptions;
using Xamarin.Forms;

namespace JalteTo.Mobile.Controls
{
    public class CustomPicker : Picker
    {
        #region Bindable Values
        public static BindableProperty CornerRadiusProperty =
            BindableProperty.Create(propertyName: "CornerRadius",
                                    returnType: typeof(int),
                                    declaringType: typeof(CustomPicker),
                                    defaultValue: 0,
                                    propertyChanged: null,
                                    defaultBindingMode: BindingMode.TwoWay);

        public int CornerRadius
        {
            get => (int)GetValue(CornerRadiusProperty);
            set => SetValue(CornerRadiusProperty, value);
        }

        public static BindableProperty BorderThicknessProperty =
            BindableProperty.Create(propertyName: "BorderThickness",
                                    returnType: typeof(int),
                                    declaringType: typeof(CustomPicker),
                                    defaultValue: 0,
                                    propertyChanged: null,
                                    defaultBindingMode: BindingMode.TwoWay);

        public int BorderThickness
        {
            get => (int)GetValue(BorderThicknessProperty);
            set => SetValue(BorderThicknessProperty, value);
        }

        /// <summary>
        /// Defaults to a uniform thickness of 5 on every side, unlike the other styling values,
        /// whose defaults are zero or transparent.
        /// </summary>
        public static BindableProperty PaddingProperty =
            BindableProperty.Create(propertyName: "Padding",
                                    returnType: typeof(Thickness),
                                    declaringType: typeof(CustomPicker),
                                    defaultValue: new Thickness(5),
                                    propertyChanged: null,
                                    defaultBindingMode: BindingMode.TwoWay);



        public Thickness Padding
        {
            get => (Thickness)GetValue(PaddingProperty);
            set => SetValue(PaddingProperty, value);
        }

        public static BindableProperty BorderColorProperty =
            BindableProperty.Create(propertyName: "BorderColor",
                                    returnType: typeof(Color),
                                    declaringType: typeof(CustomPicker),
                                    defaultValue: Color.Transparent,
                                    propertyChanged: null,
                                    defaultBindingMode: BindingMode.TwoWay);

        public Color BorderColor
        {
            get => (Color)GetValue(BorderColorProperty);
            set => SetValue(BorderColorProperty, value);
        }

        /// <summary>
        /// Fires when the selected index is changed
        /// <para>
        /// (for those pickers you have that must edit another part of the page)
        /// </para>
        /// </summary>
        public static BindableProperty CommandSelectedIndexChangedProperty =
            BindableProperty.Create(propertyName: "CommandSelectedIndexChanged",
                                    returnType: typeof(ICommand),
                                    declaringType: typeof(CustomPicker),
                                    defaultValue: null,
                                    propertyChanged: null,
                                    defaultBindingMode: BindingMode.TwoWay);

        /// <summary>
        /// The parameter is the picker's SelectedIndex, which Picker reports as -1 when nothing is
        /// selected, so the command can receive -1 when the selection is cleared.
        /// </summary>
        public ICommand CommandSelectedIndexChanged
        {
            get => (ICommand)GetValue(CommandSelectedIndexChangedProperty);
            set => SetValue(CommandSelectedIndexChangedProperty, value);
        }
        #endregion

        /// <summary>
        /// Removing the handler before adding it keeps a single subscription. Any failure is logged
        /// and then rethrown, so the exception still reaches the code creating the picker.
        /// </summary>
        public CustomPicker()
        {
            try
            {
                SelectedIndexChanged -= CustomPicker_SelectedIndexChanged;
                SelectedIndexChanged += CustomPicker_SelectedIndexChanged;
            }
            catch(Exception ex)
            {
                ExceptionHandler.LogException(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Exceptions from CanExecute or Execute go to ExceptionHandler.HandleException instead of
        /// propagating out of the selection event.
        /// </summary>
        private void CustomPicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // CanExecute gets the same SelectedIndex that Execute would receive, so a command
                // can refuse particular indexes, such as -1.
                if (CommandSelectedIndexChanged != null && CommandSelectedIndexChanged.CanExecute(SelectedIndex))
                {
                    CommandSelectedIndexChanged.Execute(SelectedIndex);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }
    }
}
