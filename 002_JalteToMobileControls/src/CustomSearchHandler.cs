/*
 * Extends the Xamarin.Forms Shell search box so that a bound list of SearchHandlerModel items is
 * filtered as the user types and shown by Description. Each query change rebuilds ItemsSource from
 * DataSource. Picking a result raises OnProductSelected and then runs OnItemSelectedCommand, both
 * with the chosen model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace JalteTo.Mobile.Controls
{
    public class CustomSearchHandler: SearchHandler
    {
        public IList<SearchHandlerModel> DataSource
        {
            get { return (IList<SearchHandlerModel>)GetValue(DataSourceProperty); }
            set { SetValue(DataSourceProperty, value); }
        }

        public ICommand OnItemSelectedCommand
        {
            get { return (ICommand)GetValue(OnItemSelectedCommandProperty); }
            set { SetValue(OnItemSelectedCommandProperty, value); }
        }

        public CustomSearchHandler()
        {
            // Results show each item's Description text, the same field the query filter matches
            // against.
            DisplayMemberName = "Description";
            ShowsResults = true;
            SearchBoxVisibility = SearchBoxVisibility.Collapsible;
        }

        protected override void OnQueryChanged(string oldValue, string newValue)
        {
            base.OnQueryChanged(oldValue, newValue);

            // With no DataSource bound, ItemsSource keeps whatever it held before.
            if (DataSource != null)
            {
                // An empty or whitespace-only query shows every item. ToList makes a new list, so
                // later changes to DataSource appear only after the next query change.
                if (string.IsNullOrWhiteSpace(newValue))
                {
                    ItemsSource = DataSource.ToList();
                }
                else
                {
                    // Case-insensitive substring match: the query "app" keeps "Green Apple"
                    // because both sides are lowercased before Contains.
                    ItemsSource = (from p in DataSource
                                   where p.Description.ToLower().Contains(newValue.ToLower())
                                   select p).ToList();
                }
            }
        }

        public event EventHandler<SearchHandlerModel> OnProductSelected;

        protected override void OnItemSelected(object item)
        {
            base.OnItemSelected(item);

            if(item != null)
            {
                // Items that are not SearchHandlerModel are ignored, so neither the event nor the
                // command runs for them.
                var selectedItem = item as SearchHandlerModel;

                if(selectedItem != null)
                {
                    if(selectedItem != null && OnProductSelected != null)
                    {
                        OnProductSelected(this, selectedItem);
                    }

                    // The event fires first, then the command, and both receive the same model
                    // instance.
                    if (OnItemSelectedCommand != null && OnItemSelectedCommand.CanExecute(selectedItem))
                    {
                        OnItemSelectedCommand.Execute(selectedItem);
                    }
                }
            }
        }

        /// <summary>
        /// OneWay, so the control reads the list from its binding source and never writes it back.
        /// </summary>
        public static readonly BindableProperty DataSourceProperty = BindableProperty.Create(nameof(DataSource), typeof(IList<SearchHandlerModel>), typeof(CustomSearchHandler), null, BindingMode.OneWay);

        public static readonly BindableProperty OnItemSelectedCommandProperty = BindableProperty.Create(nameof(OnItemSelectedCommand), typeof(ICommand), typeof(CustomSearchHandler), null, BindingMode.OneWay);
    }
}
