/*
 * Lets the user choose a calendar week and year and hands them to an ICalendarWeekLoader. The
 * caller sets the starting week with setCurrentCalendarWeek, and Window_Loaded copies it into the
 * two text boxes once. Each text change reparses the boxes into CurrentWeek and enables the load
 * button only for a plausible week and year. LoadButton_Click then passes CurrentWeek to
 * ParentControl.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using DorraVex.Utils;

namespace DorraVex.Screens.Popups
{
    /// <summary>
    /// Interaction logic for CalendarWeekLoadPopupWindow.xaml
    /// </summary>

    public partial class CalendarWeekLoadPopupWindow : Window
    {
        private CalendarWeek CurrentWeek;
        public ICalendarWeekLoader _ParentControl;
        /// <summary>
        /// Set by Window_Loaded; until then setCurrentCalendarWeek only stores the week, because
        /// the text boxes are not filled yet.
        /// </summary>
        private bool layoutCompleted = false;

        public CalendarWeekLoadPopupWindow()
        {
            InitializeComponent();
        }

        #region Properties
        public ICalendarWeekLoader ParentControl
        {
            set
            {
                _ParentControl = value;
            }
            get
            {
                return _ParentControl;
            }
        }
        #endregion


        public void setCurrentCalendarWeek(int year, int week)
        {
            CurrentWeek = new CalendarWeek(year, week);
            if (layoutCompleted)
            {
                WeekTextBox.Text = CurrentWeek.Week.ToString();
                YearTextBox.Text = CurrentWeek.Year.ToString();
            }
        }

        #region Event Handlers
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // This reads CurrentWeek, so setCurrentCalendarWeek has to be called before the window
            // loads.
            if (!layoutCompleted)
            {
                WeekTextBox.Text = CurrentWeek.Week.ToString();
                YearTextBox.Text = CurrentWeek.Year.ToString();
                layoutCompleted = true;
            }
        }

        private void LoadButton_Click(object sender, RoutedEventArgs e)
        {
            // Without a parent control the click does nothing.
            if (ParentControl != null)
            {
                ParentControl.loadCalendarWeek(CurrentWeek.Year, CurrentWeek.Week);
            }
        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            checkLoadButtonAvailability();
        }
        #endregion

        #region Helper Methods
        private void checkLoadButtonAvailability()
        {
            int year = 0, week = 0;
            if (Int32.TryParse(YearTextBox.Text, out year))
            {
                // A failed parse leaves year at 0, keeps the previous CurrentWeek.Year and
                // disables the button below.
                CurrentWeek.Year = year;
            }
            if (Int32.TryParse(WeekTextBox.Text, out week))
            {
                CurrentWeek.Week = week;
            }
            // Accepts weeks 1 to 53 and years 2012 to 2099: week 53 of 2024 enables loading, while
            // week 54 or year 2011 does not, although CurrentWeek has already taken those
            // out-of-range values.
            if (week > 0 && week < 54 && year > 2011 && year < 2100)
            {
                LoadButton.IsEnabled = true;
            }
            else
            {
                LoadButton.IsEnabled = false;
            }
        }
        #endregion
    }
}
