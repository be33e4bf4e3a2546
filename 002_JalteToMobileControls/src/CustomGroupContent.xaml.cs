/*
 * Shows an optional title and subtitle above a single hosted child view. Each text is stored in a
 * bindable property whose change callback sets a matching visibility flag, and the XAML presumably
 * binds to those flags. The CLR setters for Label and SubTitle also set the flags after SetValue,
 * using a trimmed check. SubContent is not bindable; its setter places the view straight into the
 * grid built by InitializeComponent.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalteTo.Mobile.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CustomGroupContent : ContentView
    {
        /// <summary>
        /// Backing field for SubContent; since it is a plain property, it can be assigned but not
        /// data-bound.
        /// </summary>
        private View _subContent;

        /// <summary>
        /// The empty-string default keeps the title hidden until a non-empty label is set; each
        /// value change runs OnLabelChanged.
        /// </summary>
        public static readonly BindableProperty LabelProperty =
            BindableProperty.Create(nameof(Label),
                typeof(string), typeof(CustomGroupContent),
                string.Empty, BindingMode.TwoWay, propertyChanged: OnLabelChanged);

        public static readonly BindableProperty SubTitleProperty =
            BindableProperty.Create(nameof(SubTitle),
                typeof(string), typeof(CustomGroupContent),
                string.Empty, BindingMode.TwoWay, propertyChanged: OnSubTitleChanged);

        public static readonly BindableProperty IsTitleVisibleProperty =
            BindableProperty.Create(nameof(IsTitleVisible),
                typeof(bool), typeof(CustomGroupContent), false, BindingMode.TwoWay);

        public static readonly BindableProperty IsSubTitleVisibleProperty =
            BindableProperty.Create(nameof(IsSubTitleVisible),
                typeof(bool), typeof(CustomGroupContent), false, BindingMode.TwoWay);

        /// <summary>
        /// Runs whenever the value changes, including through bindings that skip the CLR setter.
        /// Any non-empty string counts, so "  " makes the title visible here.
        /// </summary>
        static void OnLabelChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is CustomGroupContent customGroupContent)
            {
                if (newValue is string text && text.Length > 0)
                {
                    customGroupContent.IsTitleVisible = true;
                }
                else
                {
                    customGroupContent.IsTitleVisible = false;
                }
            }
        }

        static void OnSubTitleChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is CustomGroupContent customGroupContent)
            {
                if (newValue is string text && text.Length > 0)
                {
                    customGroupContent.IsSubTitleVisible = true;
                }
                else
                {
                    customGroupContent.IsSubTitleVisible = false;
                }
            }
        }

        public string Label
        {
            get => (string)GetValue(LabelProperty);
            set
            {
                SetValue(LabelProperty, value);
                // Runs after the change callback and overrides it with a trimmed check: for Label
                // = "  ", the callback sets true and then this line sets false.
                IsTitleVisible = value != null && value.Trim().Length > 0;
            }
        }

        public string SubTitle
        {
            get => (string)GetValue(SubTitleProperty);
            set
            {
                SetValue(SubTitleProperty, value);
                // Same override as Label: a whitespace-only subtitle ends up hidden when set
                // through this setter.
                IsSubTitleVisible = value != null && value.Trim().Length > 0;
            }
        }

        public bool IsTitleVisible
        {
            get => (bool)GetValue(IsTitleVisibleProperty);
            set => SetValue(IsTitleVisibleProperty, value);
        }

        public bool IsSubTitleVisible
        {
            get => (bool)GetValue(IsSubTitleVisibleProperty);
            set => SetValue(IsSubTitleVisibleProperty, value);
        }

        public View SubContent
        {
            get { return _subContent; }
            set
            {
                _subContent = value;
                // Clearing first keeps at most one hosted view; null leaves the grid empty.
                subContentGrid.Children.Clear();
                if (value != null)
                {
                    subContentGrid.Children.Add(value);
                }
            }
        }

        public CustomGroupContent()
        {
            InitializeComponent();
            // The flags already default to false; these lines reset them after the XAML is loaded.
            IsTitleVisible = false;
            IsSubTitleVisible = false;
        }
    }
}
