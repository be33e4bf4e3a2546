/*
 * Gives the multi-line editor the same four bindable styling values as the date picker: corner
 * radius, border thickness, padding and border color. No property has a change callback, so a new
 * value has no effect until whatever draws the control reads it. Each defaults to two-way binding,
 * so values set on the editor flow back to a bound source.
 */
using Xamarin.Forms;

namespace JalteTo.Mobile.Controls
{
    /// <summary>
    /// Editor with rounded corners and a border, drawn by the platform renderer
    /// </summary>
    public class CustomEditor : Editor
    {
        #region Bindable Values
        /// <summary>
        /// Defaults to 0, which means square corners unless a style or binding says otherwise.
        /// </summary>
        public static BindableProperty CornerRadiusProperty =
            BindableProperty.Create(propertyName: "CornerRadius",
                                    returnType: typeof(int),
                                    declaringType: typeof(CustomEditor),
                                    defaultValue: 0,
                                    propertyChanged: null,
                                    defaultBindingMode: BindingMode.TwoWay);

        /// <summary>
        /// Stored in CornerRadiusProperty, so XAML styles, bindings and code setters share a single
        /// value.
        /// </summary>
        public int CornerRadius
        {
            get => (int)GetValue(CornerRadiusProperty);
            set => SetValue(CornerRadiusProperty, value);
        }

        /// <summary>
        /// Defaults to 0. Together with the Transparent default of BorderColor, an unstyled editor
        /// carries no border width and no visible border color.
        /// </summary>
        public static BindableProperty BorderThicknessProperty =
            BindableProperty.Create(propertyName: "BorderThickness",
                                    returnType: typeof(int),
                                    declaringType: typeof(CustomEditor),
                                    defaultValue: 0,
                                    propertyChanged: null,
                                    defaultBindingMode: BindingMode.TwoWay);

        public int BorderThickness
        {
            get => (int)GetValue(BorderThicknessProperty);
            set => SetValue(BorderThicknessProperty, value);
        }

        /// <summary>
        /// Defaults to a Thickness of 5 on all four sides.
        /// </summary>
        public static BindableProperty PaddingProperty =
            BindableProperty.Create(propertyName: "Padding",
                                    returnType: typeof(Thickness),
                                    declaringType: typeof(CustomEditor),
                                    defaultValue: new Thickness(5),
                                    propertyChanged: null,
                                    defaultBindingMode: BindingMode.TwoWay);

        public Thickness Padding
        {
            get => (Thickness)GetValue(PaddingProperty);
            set => SetValue(PaddingProperty, value);
        }

        /// <summary>
        /// Defaults to Transparent, so a border thickness given without a color still has a fully
        /// transparent color.
        /// </summary>
        public static BindableProperty BorderColorProperty =
            BindableProperty.Create(propertyName: "BorderColor",
                                    returnType: typeof(Color),
                                    declaringType: typeof(CustomEditor),
                                    defaultValue: Color.Transparent,
                                    propertyChanged: null,
                                    defaultBindingMode: BindingMode.TwoWay);

        public Color BorderColor
        {
            get => (Color)GetValue(BorderColorProperty);
            set => SetValue(BorderColorProperty, value);
        }
        #endregion
    }
}
