/*
 * A search-as-you-type picker for BaseModel items. A text entry filters a collection view, and
 * choosing a row or pressing Completed sends the chosen item back. With a caller view model the
 * item goes back through its NavigationService; otherwise it goes to a bound command. Data arrives
 * through ItemsSource or the parameterized constructor and goes to SetDataSource. SetDataSource
 * fills each item's PickerDisplayText by reflection from DisplayMemberPath, stores the list in
 * DataSource and calls FilterSearchData on the main thread. Every text change calls
 * FilterSearchData again. When AllowUnreferencedData is on and nothing matches exactly, a
 * generated placeholder row is added, and picking it or confirming unmatched text builds a new
 * BaseModelType instance that carries the typed text.
 */
using System;
using System.Linq;
using System.Collections;
using System.Windows.Input;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using JalteTo.Mobile.Core.Models.Base;
using JalteTo.Mobile.Core.Base;
using JalteTo.Mobile.Core.Exceptions;

namespace JalteTo.Mobile.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CustomAutoCompleteEntry : ContentView
    {
        #region Bindable Properties
        /// <summary>
        /// Any value that is an IEnumerable&lt;BaseModel&gt; is copied into DataSource through
        /// OnItemsSourceChanged. Sequences of other element types are stored on the property but
        /// never shown in the list.
        /// </summary>
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create
            (
                "ItemsSource",
                typeof(IEnumerable),
                typeof(CustomAutoCompleteEntry),
                defaultValue: null,
                defaultBindingMode: BindingMode.OneWay,
                propertyChanged: OnItemsSourceChanged
            );

        /// <summary>
        /// Only the parameterized constructor copies this template onto the collection view's
        /// ItemTemplate. Setting it later only stores the value, since there is no change handler.
        /// </summary>
        public static readonly BindableProperty DataTemplateProperty = BindableProperty.Create
            (
                "DataTemplate",
                typeof(DataTemplate),
                typeof(CustomAutoCompleteEntry),
                propertyChanged: null
            );

        /// <summary>
        /// Runs with the picked item only when CallerViewModel is null. When it is set, selection
        /// navigates back instead.
        /// </summary>
        public static readonly BindableProperty CommandItemSelectedProperty = BindableProperty.Create
            (
                "CommandItemSelected",
                typeof(ICommand),
                typeof(CustomAutoCompleteEntry),
                propertyChanged: null
            );

        /// <summary>
        /// Names the property that is read by reflection to fill PickerDisplayText and written on
        /// generated items. That property must exist on every item type, because GetProperty
        /// returning null makes the following call throw.
        /// </summary>
        public static readonly BindableProperty DisplayMemberPathProperty = BindableProperty.Create
            (
                "DisplayMemberPath",
                typeof(string),
                typeof(CustomAutoCompleteEntry),
                propertyChanged: null
            );

        /// <summary>
        /// The filter term that FilterSearchData reads; null, empty or whitespace shows the full
        /// DataSource.
        /// </summary>
        public static readonly BindableProperty SearchTextProperty = BindableProperty.Create
            (
                "SearchText",
                typeof(string),
                typeof(CustomAutoCompleteEntry),
                defaultValue: string.Empty,
                defaultBindingMode: BindingMode.OneWay,
                propertyChanged: null
            );

        /// <summary>
        /// Executed with a null parameter each time the search entry gains focus.
        /// </summary>
        public static readonly BindableProperty CommandSearchTextFocusedProperty = BindableProperty.Create
            (
                "CommandSearchTextFocused",
                typeof(ICommand),
                typeof(CustomAutoCompleteEntry),
                propertyChanged: null
            );

        /// <summary>
        /// Receives the new entry text on every edit, before the list is filtered again.
        /// </summary>
        public static readonly BindableProperty CommandTextChangedProperty = BindableProperty.Create
            (
                "CommandTextChanged",
                typeof(ICommand),
                typeof(CustomAutoCompleteEntry),
                propertyChanged: null
            );

        /// <summary>
        /// When true, text that matches no item can still be chosen. It appears as a placeholder
        /// row and is returned as a new BaseModelType instance.
        /// </summary>
        public static readonly BindableProperty AllowUnreferencedDataProperty = BindableProperty.Create
            (
                "AllowUnreferencedData",
                typeof(bool),
                typeof(CustomAutoCompleteEntry),
                defaultValue: true,
                propertyChanged: null
            );
        #endregion

        #region View Instances
        /// <summary>
        /// Set only by the parameterized constructor. When it is present, results go back through
        /// its NavigationService, and TxtSearch_Completed acts only in that case.
        /// </summary>
        private ViewModelBase CallerViewModel { get; set; }
        #endregion

        #region Private fields
        /// <summary>
        /// Full, unfiltered list with PickerDisplayText already filled; the collection view shows
        /// either this list or a filtered copy of it.
        /// </summary>
        private List<BaseModel> _dataSource;
        #endregion

        #region Public properties
        public List<BaseModel> DataSource
        {
            get => _dataSource;
            set => _dataSource = value;
        }

        /// <summary>
        /// A null or non-BaseModel value leaves the current DataSource and list untouched.
        /// Exceptions are logged and then thrown again to whoever set ItemsSource.
        /// </summary>
        private static void OnItemsSourceChanged(BindableObject bindable, object oldValue, object newValue)
        {
            try
            {
                var self = bindable as CustomAutoCompleteEntry;
                if (self != null)
                {
                    if (newValue is IEnumerable<BaseModel> dataSource)
                    {
                        self.SetDataSource(dataSource.ToList());
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.LogException(ex);
                throw ex;
            }
        }

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set
            {
                SetValue(ItemsSourceProperty, value);
                OnPropertyChanged("ItemsSource");
            }
        }

        public DataTemplate DataTemplate
        {
            get => (DataTemplate)GetValue(DataTemplateProperty);
            set
            {
                SetValue(DataTemplateProperty, value);
                OnPropertyChanged("DataTemplate");
            }
        }

        public ICommand CommandItemSelected
        {
            get => (ICommand)GetValue(CommandItemSelectedProperty);
            set
            {
                SetValue(CommandItemSelectedProperty, value);
                OnPropertyChanged("CommandItemSelected");
            }
        }

        public string DisplayMemberPath
        {
            get => (string)GetValue(DisplayMemberPathProperty);
            set
            {
                SetValue(DisplayMemberPathProperty, value);
                OnPropertyChanged("DisplayMemberPath");
            }
        }

        public string SearchText
        {
            get => (string)GetValue(SearchTextProperty);
            set
            {
                SetValue(SearchTextProperty, value);
                OnPropertyChanged("SearchText");
            }
        }

        public ICommand CommandSearchTextFocused
        {
            get => (ICommand)GetValue(CommandSearchTextFocusedProperty);
            set
            {
                SetValue(CommandSearchTextFocusedProperty, value);
                OnPropertyChanged("CommandSearchTextFocused");
            }
        }

        public ICommand CommandTextChanged
        {
            get => (ICommand)GetValue(CommandTextChangedProperty);
            set
            {
                SetValue(CommandTextChangedProperty, value);
                OnPropertyChanged("CommandTextChanged");
            }
        }

        public bool AllowUnreferencedData
        {
            get => (bool)GetValue(AllowUnreferencedDataProperty);
            set
            {
                SetValue(AllowUnreferencedDataProperty, value);
                OnPropertyChanged("AllowUnreferencedData");
            }
        }

        /// <summary>
        /// Exposes the inner entry so callers can reach its own properties and events.
        /// </summary>
        public CustomEntry SearchEntry => this.txtSearch;
        /// <summary>
        /// Concrete type created with Activator for unmatched text. It needs a public parameterless
        /// constructor and settable DisplayMemberPath and IsAutoCompleteGeneratedItem properties.
        /// </summary>
        private Type BaseModelType { get; set; }
        #endregion

        #region Constructor & related
        /// <summary>
        /// Constructor used from XAML. It leaves CallerViewModel and BaseModelType null, so
        /// choosing a placeholder row passes the plain BaseModel placeholder itself to
        /// CommandItemSelected.
        /// </summary>
        public CustomAutoCompleteEntry()
        {
            try
            {
                InitializeComponent();

                this.AllowUnreferencedData = true;

                // Selection
                this.collectionView.SelectionChanged -= CollectionView_SelectionChanged;
                // Removing each handler before adding it keeps exactly one subscription per event.
                this.collectionView.SelectionChanged += CollectionView_SelectionChanged;

                // Filter
                this.txtSearch.TextChanged -= TxtSearch_TextChanged;
                this.txtSearch.TextChanged += TxtSearch_TextChanged;

                this.txtSearch.Completed -= TxtSearch_Completed;
                this.txtSearch.Completed += TxtSearch_Completed;

                this.txtSearch.Focused -= TxtSearch_Focused;
                this.txtSearch.Focused += TxtSearch_Focused;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }

        public CustomAutoCompleteEntry(ViewModelBase callerViewModel, IEnumerable<BaseModel> dataSource, string displayMemberPath, DataTemplate dataTemplate = null, bool allowUnreferencedData = false, Type baseModelType = null)
        {
            try
            {
                InitializeComponent();

                // Display Member Path
                this.DisplayMemberPath = displayMemberPath;

                // Data Template
                if (dataTemplate == null)
                {
                    // Default row template shows PickerDisplayText, which SetDataSource fills for
                    // every item.
                    dataTemplate = new DataTemplate(() =>
                    {
                        Label label = new Label
                        {
                            VerticalOptions = LayoutOptions.Center
                        };
                        label.SetBinding(Label.TextProperty, "PickerDisplayText");
                        return new Grid
                        {
                            Padding = new Thickness(6, 12),
                            Children = { label }
                        };
                    });
                }
                DataTemplate = dataTemplate;
                this.collectionView.ItemTemplate = DataTemplate;

                // Base Model Type
                this.AllowUnreferencedData = allowUnreferencedData;
                this.BaseModelType = baseModelType;
                // With no explicit type, the runtime type of the first item is used. With an empty
                // list there is nothing to infer, so unreferenced input is turned off. A null
                // dataSource throws at FirstOrDefault, and the rest of the setup is skipped after
                // the handler logs it.
                if (this.AllowUnreferencedData && baseModelType == null)
                {
                    var firstItem = dataSource.FirstOrDefault();
                    if (firstItem != null)
                    {
                        this.BaseModelType = firstItem.GetType();
                    }
                    else
                    {
                        this.AllowUnreferencedData = false;
                    }
                }

                // Data Source
                SetDataSource(dataSource);

                // Binding Context
                this.CallerViewModel = callerViewModel;
                // Bindings inside the control's XAML then resolve against the caller view model.
                this.BindingContext = callerViewModel;

                // Selection
                this.collectionView.SelectionChanged -= CollectionView_SelectionChanged;
                this.collectionView.SelectionChanged += CollectionView_SelectionChanged;

                // Filter
                this.txtSearch.TextChanged -= TxtSearch_TextChanged;
                this.txtSearch.TextChanged += TxtSearch_TextChanged;

                this.txtSearch.Completed -= TxtSearch_Completed;
                this.txtSearch.Completed += TxtSearch_Completed;

                this.txtSearch.Focused -= TxtSearch_Focused;
                this.txtSearch.Focused += TxtSearch_Focused;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// Confirms typed text by returning the matching item, or a generated one, through
        /// navigation. It does nothing when there is no match and no generated item can be built.
        /// </summary>
        private async void TxtSearch_Completed(object sender, EventArgs e)
        {
            try
            {
                if (this.CallerViewModel != null)
                {
                    // Get the typed parameter and return it
                    string searchedText = this.txtSearch.Text.Trim();
                    // Both sides are trimmed and upper-cased. For example, typed "  paris "
                    // matches an item whose PickerDisplayText is "Paris", and the first such item
                    // wins.
                    BaseModel searchedParameter = this.DataSource.Where(x => x.PickerDisplayText.Trim().ToUpper() == searchedText.ToUpper()).FirstOrDefault();
                    if (searchedParameter == null && AllowUnreferencedData && BaseModelType != null)
                    {
                        // The new instance takes the trimmed SearchText, not the entry text, and
                        // is flagged as generated. If BaseModelType is not a BaseModel, the cast
                        // gives null and nothing is returned.
                        object allowedUnreferencedParameter = Activator.CreateInstance(BaseModelType);
                        allowedUnreferencedParameter.GetType().GetProperty(DisplayMemberPath).SetValue(allowedUnreferencedParameter, SearchText.Trim());
                        allowedUnreferencedParameter.GetType().GetProperty("IsAutoCompleteGeneratedItem").SetValue(allowedUnreferencedParameter, true);
                        searchedParameter = allowedUnreferencedParameter as BaseModel;
                    }

                    if (searchedParameter != null)
                        await this.CallerViewModel.NavigationService.GoBackAsync(searchedParameter, true);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// All work is queued to the main thread, so DataSource and the list change only when that
        /// work runs, not by the time this method returns. A null dataSource is ignored.
        /// </summary>
        public void SetDataSource(IEnumerable<BaseModel> dataSource)
        {
            try
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (dataSource != null)
                    {
                        dataSource = dataSource.Select(x =>
                        {
                            // Mutates the caller's own item instances. For example, with
                            // DisplayMemberPath "Name", an item whose Name is null gets an empty
                            // PickerDisplayText, which keeps the string operations in later
                            // filtering from failing.
                            x.PickerDisplayText = x.GetType().GetProperty(DisplayMemberPath).GetValue(x, null)?.ToString() ?? string.Empty;
                            return x;
                        }).ToList();

                        // Stored as a separate list, so later changes to the caller's collection
                        // do not reach DataSource.
                        DataSource = dataSource.ToList();
                        this.collectionView.ItemsSource = DataSource;

                        // Applies the current SearchText to the new data right away instead of
                        // showing everything.
                        FilterSearchData();
                    }
                });
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// The external command runs first, then the visible list is filtered again.
        /// </summary>
        private void TxtSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (this.CommandTextChanged != null && this.CommandTextChanged.CanExecute(e.NewTextValue))
                    this.CommandTextChanged.Execute(e.NewTextValue);

                FilterSearchData();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// Acts only in single-selection mode and uses the first selected element.
        /// </summary>
        private async void CollectionView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (this.collectionView.SelectionMode == SelectionMode.Single && e.CurrentSelection != null && e.CurrentSelection.Count > 0)
                {
                    // Clean the selected item and return the single-selected item
                    var item = e.CurrentSelection[0];
                    if (AllowUnreferencedData)
                    {
                        // Placeholder rows are plain BaseModel objects. Here one is replaced with
                        // a BaseModelType instance, so choosing placeholder "abc" returns a new
                        // instance whose DisplayMemberPath property is "abc" and whose
                        // IsAutoCompleteGeneratedItem is true.
                        if (item is BaseModel baseModel)
                        {
                            if (baseModel.IsAutoCompleteGeneratedItem && BaseModelType != null)
                            {
                                object allowedUnreferencedParameter = Activator.CreateInstance(BaseModelType);
                                allowedUnreferencedParameter.GetType().GetProperty(DisplayMemberPath).SetValue(allowedUnreferencedParameter, baseModel.PickerDisplayText);
                                allowedUnreferencedParameter.GetType().GetProperty("IsAutoCompleteGeneratedItem").SetValue(allowedUnreferencedParameter, true);
                                item = allowedUnreferencedParameter;
                            }
                        }
                    }

                    if (this.CallerViewModel != null)
                    {
                        // Navigation takes precedence; CommandItemSelected is consulted only when
                        // there is no caller view model.
                        await this.CallerViewModel.NavigationService.GoBackAsync(item, true);
                    }
                    else
                    {
                        if (this.CommandItemSelected != null && this.CommandItemSelected.CanExecute(item))
                        {
                            this.CommandItemSelected.Execute(item);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// Unlike the other handlers, exceptions here are logged and thrown again to the focus
        /// event's raiser.
        /// </summary>
        private void TxtSearch_Focused(object sender, FocusEventArgs e)
        {
            try
            {
                if (this.CommandSearchTextFocused != null && this.CommandSearchTextFocused.CanExecute(null))
                    this.CommandSearchTextFocused.Execute(null);
            }
            catch (Exception ex)
            {
                ExceptionHandler.LogException(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Case-insensitive substring filter on PickerDisplayText. With items Apple, Pineapple and
        /// Grape, "apple" shows Apple and Pineapple with no placeholder because one matches
        /// exactly. "app" shows the same two plus a placeholder "app" at the top.
        /// </summary>
        private void FilterSearchData()
        {
            try
            {
                if (DataSource == null)
                    return;

                if (string.IsNullOrWhiteSpace(SearchText))
                {
                    this.collectionView.ItemsSource = DataSource;
                }
                else
                {
                    var newObservableItems = DataSource.Where(p => p.PickerDisplayText.ToLower().Contains(SearchText.ToLower())).ToList();
                    // The exact-match test here is case-insensitive but not trimmed, unlike the
                    // trimmed comparison in TxtSearch_Completed.
                    if (AllowUnreferencedData && newObservableItems.Where(x => x.PickerDisplayText.ToLower() == SearchText.ToLower()).Count() == 0)
                    {
                        newObservableItems.Insert(0, new BaseModel
                        {
                            PickerDisplayText = SearchText,
                            IsAutoCompleteGeneratedItem = true
                        });
                    }
                    // A new list is assigned on every filter, so the collection view rebinds to it
                    // rather than receiving incremental changes.
                    this.collectionView.ItemsSource = newObservableItems;
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.LogException(ex);
                throw ex;
            }
        }
        #endregion
    }
}
