/*
 * Lets the user pick a birth-style date from separate year, month and day lists, where the year
 * may be left empty. The constructor fills the year and month lists once. Setting the month or
 * year rebuilds the day list through RefreshDaysSource. InitializeAsync loads an incoming
 * DateTime, and Accept sends the choice back, using the SqlDateTime minimum year (1753) in both
 * directions to mean "no year". Discard returns without a result.
 */
using JalteTo.Mobile.Core.Base;
using JalteTo.Mobile.Core.Services;
using JalteTo.Mobile.Core.Exceptions;
using JalteTo.Mobile.Core.Helpers;
using JalteTo.Mobile.Core.Models;
using JalteTo.Mobile.Core.Resources;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace GaltaDor.ViewModels
{
    public class DatePickerViewModel : ViewModelBase
    {
        #region "Fields"
        private ObservableCollection<Month> _months;
        private ObservableCollection<int> _days;
        private ObservableCollection<int> _years;

        private Month _selectedMonth;
        private int? _selectedYear;
        private int? _selectedDay;
        #endregion

        #region "Properties"
        public ObservableCollection<Month> Months
        {
            get { return _months; }
            set
            {
                _months = value;
                OnPropertyChanged(nameof(Months));
            }
        }

        public ObservableCollection<int> Days
        {
            get { return _days; }
            set
            {
                _days = value;
                OnPropertyChanged(nameof(Days));
            }
        }

        public ObservableCollection<int> Years
        {
            get { return _years; }
            set
            {
                _years = value;
                OnPropertyChanged(nameof(Years));
            }
        }

        /// <summary>
        /// Each change rebuilds Days, so the current day survives only if the new month's list
        /// still contains it.
        /// </summary>
        public Month SelectedMonth
        {
            get { return _selectedMonth; }
            set
            {
                _selectedMonth = value;
                OnPropertyChanged(nameof(SelectedMonth));
                RefreshDaysSource();
            }
        }

        /// <summary>
        /// The year is also passed to GetDaysSource, so changing it alone can change the day list
        /// and drop the day.
        /// </summary>
        public int? SelectedYear
        {
            get { return _selectedYear; }
            set
            {
                _selectedYear = value;
                OnPropertyChanged(nameof(SelectedYear));
                RefreshDaysSource();
            }
        }

        /// <summary>
        /// This setter does not call RefreshDaysSource, which lets RefreshDaysSource assign the day
        /// without recursing.
        /// </summary>
        public int? SelectedDay
        {
            get { return _selectedDay; }
            set
            {
                _selectedDay = value;
                OnPropertyChanged(nameof(SelectedDay));
            }
        }

        public ICommand CommandClearYear => new Command(() =>
        {
            SelectedYear = null;
        });

        public ICommand CommandClear => new Command(() =>
        {
            Clear();
        });

        public ICommand CommandAccept => new Command(() =>
        {
            Accept();
        });

        public ICommand CommandDiscard => new Command(() =>
        {
            Discard();
        });
        #endregion

        #region "Constructor"
        public DatePickerViewModel(INavigationService navigationService) : base(navigationService)
        {
            try
            {
                // The year list runs from 1900 through the current year, as built by the helper.
                int startYear = 1900;
                int endYear = DateTime.Now.Date.Year;
                Years = new ObservableCollection<int>(Functions.GetYearsSource(startYear, endYear));

                Months = new ObservableCollection<Month>(Functions.GetMonthsSource());
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }
        #endregion

        #region "Methods"
        public override Task InitializeAsync(object navigationData)
        {
            try
            {
                // Clearing first drops any selection left from an earlier visit before the new
                // value is applied.
                Clear();

                if (navigationData is DateTime)
                {
                    DateTime date = (DateTime)navigationData;

                    // A date whose year is 1753 means "no year" and leaves SelectedYear empty,
                    // which matches what Accept produces. For example, 1753-03-15 opens as March
                    // 15 with no year.
                    if (date.Year != System.Data.SqlTypes.SqlDateTime.MinValue.Value.Year)
                    {
                        // The year is set before the month so that the month setter's day-list
                        // rebuild already uses this year; the day is set last, after Days exists
                        // for that month and year.
                        SelectedYear = date.Year;
                    }

                    // FirstOrDefault gives null when no month has this ID.
                    SelectedMonth = Months.Where(x => x.ID == date.Month).FirstOrDefault();
                    SelectedDay = date.Day;
                    
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
            return base.InitializeAsync(navigationData);
        }

        /// <summary>
        /// A result object is always sent back, and its Date stays null unless both a day and a
        /// month are chosen.
        /// </summary>
        public async void Accept()
        {
            try
            {
                DatePickerResult dateResult = new DatePickerResult();

                if (SelectedDay != null && SelectedMonth != null)
                {
                    // A missing year becomes 1753. For example, day 15 and month 3 with no year
                    // give 1753-03-15.
                    int year = SelectedYear ?? System.Data.SqlTypes.SqlDateTime.MinValue.Value.Year;
                    // DateTime throws ArgumentOutOfRangeException if the day does not exist in
                    // that month and year; the catch handles it, and no navigation happens.
                    dateResult.Date = new DateTime(year, SelectedMonth.ID, SelectedDay.Value);
                }

                await GoBackAsync(dateResult, true);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }

        public void Clear()
        {
            try
            {
                SelectedYear = null;
                SelectedMonth = null;
                SelectedDay = null;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
            
        }

        /// <summary>
        /// Sends null back rather than a DatePickerResult. Accept, by contrast, always sends a
        /// result object, even one with a null Date. IsBusy ignores repeat taps while the
        /// navigation is pending.
        /// </summary>
        private async void Discard()
        {
            if (IsBusy)
                return;

            try
            {
                IsBusy = true;
                await GoBackAsync(null, true);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        private void RefreshDaysSource()
        {
            try
            {
                // With no month, the else branch below builds a default list and clears the day.
                if (SelectedMonth != null)
                {
                    List<int> itemSource = Functions.GetDaysSource(SelectedMonth.ID, SelectedYear);

                    int? prevSelected = null;

                    if (SelectedDay != null)
                    {
                        // The day is kept only if it appears in the new list. For example, if day
                        // 31 is chosen and the month changes to one whose list lacks 31, the day
                        // is cleared.
                        if (itemSource.Contains(SelectedDay.Value))
                        {
                            prevSelected = SelectedDay;
                        }
                    }

                    // The previous day is captured before Days is replaced and reassigned
                    // afterwards, so a valid day stays selected in the new list.
                    Days = new ObservableCollection<int>(itemSource);
                    SelectedDay = prevSelected;
                }
                else
                {
                    // Builds the list for month 1 with no year.
                    Days = new ObservableCollection<int>(Functions.GetDaysSource(1, null));
                    SelectedDay = null;
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }
        #endregion
    }

    /// <summary>
    /// Carries the picked date back to the caller; Date is null when no complete day and month were
    /// chosen.
    /// </summary>
    public class DatePickerResult
    {
        public DateTime? Date { get; set; }
    }
}
