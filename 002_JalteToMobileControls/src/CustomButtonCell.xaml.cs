/*
 * Provides a ViewCell with bindable Text, a command and its parameter. Tapping the cell runs
 * CommandTapped with CommandTappedParameter when CanExecute accepts that parameter.
 */
namespace JalteTo.Mobile.Controls {
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Windows.Input;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    using JalteTo.Mobile.Core.Exceptions;
    
    
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CustomButtonCell : Xamarin.Forms.ViewCell {

        /// <summary>
        /// Two-way, unlike the command properties, and null until set.
        /// </summary>
        public static BindableProperty TextProperty = BindableProperty.Create(
            "Text",
            typeof(string),
            typeof(CustomButtonCell),
            (object) null,
            BindingMode.TwoWay);

        public string Text
        {
            get
            {
                return (string)base.GetValue(CustomButtonCell.TextProperty);
            }
            set
            {
                base.SetValue(CustomButtonCell.TextProperty, value);
            }
        }

        public static BindableProperty CommandTappedProperty = BindableProperty.Create(
            "CommandTapped", 
            typeof(ICommand), 
            typeof(CustomButtonCell), 
            (object)null,
            BindingMode.OneWay);

        public ICommand CommandTapped
        {
            get
            {
                return (ICommand)base.GetValue(CustomButtonCell.CommandTappedProperty);
            }
            set
            {
                base.SetValue(CustomButtonCell.CommandTappedProperty, value);
            }
        }

        public static BindableProperty CommandTappedParameterProperty = BindableProperty.Create(
            "CommandTappedParameter",
            typeof(object),
            typeof(CustomButtonCell),
            (object)null,
            BindingMode.OneWay);

        /// <summary>
        /// Passed unchanged to both CanExecute and Execute; while unbound it is null, and the
        /// command receives null.
        /// </summary>
        public object CommandTappedParameter
        {
            get
            {
                return base.GetValue(CustomButtonCell.CommandTappedParameterProperty);
            }
            set
            {
                base.SetValue(CustomButtonCell.CommandTappedParameterProperty, value);
            }
        }

        /// <summary>
        /// InitializeComponent builds the layout before the tap handler is attached. A failure goes
        /// to HandleException, and if it happens in InitializeComponent, the handler is never
        /// attached.
        /// </summary>
        public CustomButtonCell()
        {
            try
            {
                this.InitializeComponent();
                // Removing before adding keeps a single subscription.
                this.Tapped -= CustomButtonCell_Tapped;
                this.Tapped += CustomButtonCell_Tapped;
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
            }
        }

        /// <summary>
        /// Without a command, or when CanExecute refuses the parameter, a tap does nothing. Errors
        /// are logged and rethrown out of the handler to whatever raised Tapped.
        /// </summary>
        private void CustomButtonCell_Tapped(object sender, EventArgs e)
        {
            try
            {
                if (CommandTapped != null)
                {
                    if (CommandTapped.CanExecute(CommandTappedParameter))
                    {
                        CommandTapped.Execute(CommandTappedParameter);
                    }
                }
            }
            catch (Exception exception)
            {
                ExceptionHandler.LogException(exception);
                throw exception;
            }
        }
    }
}
