/*
 * Shows one calendar week of a selected meal type as a price grid, with one row per weekday and
 * one column per meal label plus a daily total, and the week total in the header. Window_Loaded
 * fills the meal type combo box and starts the first load; later loads come from a meal type
 * change or the week buttons. Each load runs the database queries on a BackgroundWorker and passes
 * the results to the UI thread through the Dispatcher, where fillDishplanOverviewGrid replaces the
 * grid and updates the header. While a load runs, deactivateHeaderControls disables the inputs and
 * clears databaseConnectionAvailable, so further load requests do nothing until
 * activateHeaderControls sets it again. setCurrentCalendarWeek only changes which week the next
 * load uses, while setCurrentMealTypeId after loading selects the matching combo entry and so
 * triggers a reload.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using System.Printing;
using System.Windows.Documents;
using System.Windows.Xps;
using System.Threading;
using System.Globalization;

using DorraVexBusinessObjects.Domain;
using DorraVexBusinessObjects.Persistence;
using DorraVex.Utils;

namespace DorraVex.Screens.Popups
{
    /// <summary>
    /// Interaktionslogik für DishplanCalendarWeekOverviewPopupWindow.xaml
    /// </summary>
    public partial class DishplanCalendarWeekOverviewPopupWindow : Window
    {
        /// <summary>
        /// Week shown by the grid; every load reads it, and the week buttons replace it with the
        /// week derived from the neighbouring Monday.
        /// </summary>
        private CalendarWeek CurrentWeek;
        /// <summary>
        /// False until the first Window_Loaded finishes; while false, selection changes start no
        /// load, the loading panel is not shown, and setCurrentMealTypeId only stores the id.
        /// </summary>
        private Boolean layoutCompleted = false;
        /// <summary>
        /// Set by the first background load; both branches of the DoWork handler sleep the same
        /// time, so the flag does not change the timing.
        /// </summary>
        private Boolean initializationLoadDone = false;

        /// <summary>
        /// Id of the selected meal type; 0 means none chosen yet, in which case initializeMealTypes
        /// selects the first entry.
        /// </summary>
        private int CurrentMealTypeId = 0;
        /// <summary>
        /// Serves as a busy flag: deactivateHeaderControls clears it when a load starts and
        /// activateHeaderControls sets it again, so a load request made while another is running is
        /// dropped.
        /// </summary>
        private bool databaseConnectionAvailable = true;

        /// <summary>
        /// Starts with the calendar week that contains today; setCurrentCalendarWeek can replace it
        /// before the window is shown.
        /// </summary>
        public DishplanCalendarWeekOverviewPopupWindow()
        {
            InitializeComponent();

            // Setzen der Woche, die angezeigt werden soll (initial die aktuelle Woche)
            CurrentWeek = CalendarWeek.GetCalendarWeek2(System.DateTime.Today);
        }

        /// <summary>
        /// Only replaces the stored week; the grid is not rebuilt, so a call after loading takes
        /// effect with the next load.
        /// </summary>
        public void setCurrentCalendarWeek(int year, int week)
        {
            CurrentWeek = new CalendarWeek(year, week);
        }

        /// <summary>
        /// Before loading, the id is only stored for initializeMealTypes; afterwards, selecting the
        /// matching entry raises SelectionChanged, which reloads the grid. An id with no matching
        /// entry leaves the selection unchanged.
        /// </summary>
        public void setCurrentMealTypeId(int mealTypeId)
        {
            this.CurrentMealTypeId = mealTypeId;
            if (layoutCompleted)
            {
                // In ComboBox die korrekte Auswahl treffen
                foreach (MealType mealType in MealTypeComboBox.Items)
                {
                    if (mealType.Id == CurrentMealTypeId)
                        MealTypeComboBox.SelectedItem = mealType;
                }
            }
        }

        /// <summary>
        /// Fills the combo box from all meal types and selects the stored one, or the first when
        /// none is stored. Selecting here raises SelectionChanged, which sets CurrentMealTypeId but
        /// starts no load because layoutCompleted is still false.
        /// </summary>
        private void initializeMealTypes()
        {
            // Alle Essensarten besorgen
            ICollection<MealType> mealTypeList = ((DorraVexApplication)(Application.Current)).PersistenceManager.GetMealMasterDataManager().GetAllMealTypes();

            // Essensart-Combobox füllen
            MealTypeComboBox.ItemsSource = mealTypeList;
            // Items display their Name, while SelectedValue yields the Id.
            MealTypeComboBox.DisplayMemberPath = "Name";
            MealTypeComboBox.SelectedValuePath = "Id";

            if (CurrentMealTypeId == 0)
            {
                // Erste Essensart selektieren
                MealTypeComboBox.SelectedIndex = 0;
                // Keeps the field in step with the first entry so the first load uses its id.
                CurrentMealTypeId = ((MealType)MealTypeComboBox.SelectedItem).Id;
            }
            else
            {
                // In ComboBox die korrekte Auswahl treffen
                foreach (MealType mealType in MealTypeComboBox.Items)
                {
                    if (mealType.Id == CurrentMealTypeId)
                        MealTypeComboBox.SelectedItem = mealType;
                }
            }
        }

        private void initializeDishplan()
        {
            loadDishplanOverviewAsync();
        }

        /// <summary>
        /// layoutCompleted limits the setup to the first Loaded event.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Setup runs while layoutCompleted is still false, so the combo box selection does not
            // start an extra load and the first load runs without the loading panel.
            if (layoutCompleted == false)
            {
                // ComboBoxes initialisieren
                initializeMealTypes();

                // Speiseplan initialisieren
                initializeDishplan();
            }

            // Set after setup, so later selection changes reload and later loads show the loading
            // panel.
            layoutCompleted = true;
        }

        /// <summary>
        /// Every selection change updates the id, including those made by initializeMealTypes and
        /// setCurrentMealTypeId; only after the first load may it start a new load, and that
        /// request is dropped while another load is running.
        /// </summary>
        private void MealTypeComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Aktuelle Essensart setzen
            CurrentMealTypeId = ((MealType)MealTypeComboBox.SelectedItem).Id;

            // Nicht während der initialen Erstellung des Layouts
            if (layoutCompleted == true)
            {
                // Erstellen der Menüplanansicht
                loadDishplanOverviewAsync();
            }
        }

        #region ################################################## Control Events ##################################################

        /// <summary>
        /// Steps back by asking for the Monday of week minus one; week 0 resolves to a Monday in
        /// the previous December, and GetCalendarWeek2 then derives week and year from that date
        /// instead of from the decremented number.
        /// </summary>
        private void WeekBackwardButton_Click(object sender, RoutedEventArgs e)
        {
            // Eine Woche zurück
            DateTime dishplanDate = this.getInitialDishplanDate(CurrentWeek.Week - 1, CurrentWeek.Year);
            CurrentWeek = CalendarWeek.GetCalendarWeek2(dishplanDate);

            // Speiseplan neu erstellen
            this.loadDishplanOverviewAsync();
        }

        /// <summary>
        /// Works like the backward button: a week number past the year's last week yields a Monday
        /// in the next year, and the week is derived from that date.
        /// </summary>
        private void WeekForwardButton_Click(object sender, RoutedEventArgs e)
        {
            // Eine Woche nach vorne
            DateTime dishplanDate = this.getInitialDishplanDate(CurrentWeek.Week + 1, CurrentWeek.Year);
            CurrentWeek = CalendarWeek.GetCalendarWeek2(dishplanDate);

            // Speiseplan neu erstellen
            this.loadDishplanOverviewAsync();
        }

        #endregion

        #region ################################################## Layout ##################################################

        /// <summary>
        /// Starts a background load unless one is already running. On success, the lambda
        /// dispatched by the DoWork handler restores the panel and controls; the completion handler
        /// only covers the error case, restoring them and showing the exception message.
        /// </summary>
        private void loadDishplanOverviewAsync()
        {
            if (databaseConnectionAvailable == true)
            {
                // Inaktiv-Status
                this.deactivateHeaderControls();
                this.showLoadingPopup();

                // Laden im Hintergrund per BackgroundWorker
                BackgroundWorker GetPlan = new BackgroundWorker();
                GetPlan.DoWork += new DoWorkEventHandler(this.LoadDishplanOverviewByBackgroundWorker_DoWork);
                GetPlan.RunWorkerCompleted += (s, args) =>
                {
                    if (args.Error != null)
                    {
                        this.hideLoadingPopup();
                        this.activateHeaderControls();
                        MessageBox.Show(this, args.Error.Message, this.Title, MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                };
                GetPlan.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Runs on a worker thread: it queries the meal type, its labels and the meals of the seven
        /// days starting at the week's Monday, then posts the grid rebuild to the UI thread.
        /// Exceptions thrown here arrive in args.Error of the completion handler.
        /// </summary>
        private void LoadDishplanOverviewByBackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Both branches wait 100 ms before querying; the first branch also records that the
            // initial load has happened.
            if (initializationLoadDone == false)
            {
                // Beim ersten Laden mit einer kurzen Zeitverzögerung starten
                Thread.Sleep(100);
                initializationLoadDone = true;
            }
            else
            {
                Thread.Sleep(100);
            }

            // Daten der Woche besorgen
            PersistenceManager persistenceManager = ((DorraVexApplication)(Application.Current)).PersistenceManager;
            MealMasterDataManager mealDataManager = persistenceManager.GetMealMasterDataManager();
            // If no meal type with CurrentMealTypeId exists, mealType is null and the load fails
            // further down; the worker's completion handler reports it.
            MealType mealType = (MealType)persistenceManager.Get(typeof(MealType), CurrentMealTypeId);

            // endDate is the Sunday of the same week, so the query covers Monday through Sunday.
            DateTime startDate = this.getInitialDishplanDate(CurrentWeek.Week, CurrentWeek.Year);
            DateTime endDate = startDate.AddDays(6);

            ICollection<MealLabel> mealLabels = mealDataManager.GetAllMealLabels(mealType);
            // fillDishplanOverviewGrid removes matched entries from this collection while it
            // builds the cells.
            ICollection<Meal> mealListFromDB = persistenceManager.GetMealMasterDataManager().GetMealsByTimespan(startDate, endDate, mealType);

            // WPF controls may only be used on the thread that created them, so building the grid
            // and restoring the controls go through the window's Dispatcher.
            this.Dispatcher.BeginInvoke(
                new Action(() =>
                {
                    // Menuplan ins Layout bringen
                    this.fillDishplanOverviewGrid(CurrentWeek, mealLabels, mealListFromDB, mealType);

                    // Loading-Banner wieder verstecken
                    this.hideLoadingPopup();

                    // Aktiv-Status
                    this.activateHeaderControls();
                })
            );
        }

        /// <summary>
        /// Builds a new grid: row 0 holds the headers and rows 1 to 7 Monday to Sunday; column 0
        /// holds the day names, the middle columns one meal label each and the last column the day
        /// total. Each cell price is added to its row total, and each row total to the week total
        /// shown in the header. Finally the previous grid is replaced and the header fields
        /// updated.
        /// </summary>
        private void fillDishplanOverviewGrid(CalendarWeek week, ICollection<MealLabel> mealLabels, ICollection<Meal> mealListFromDB, MealType mealType)
        {
            // ContainerForMealPlan-Grid
            Grid PlanContainerGrid = new Grid();
            PlanContainerGrid.HorizontalAlignment = HorizontalAlignment.Left;
            PlanContainerGrid.VerticalAlignment = VerticalAlignment.Top;
            PlanContainerGrid.ShowGridLines = false;
            PlanContainerGrid.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFF5F5F5"));

            // Two columns beyond the labels hold the day names and the totals; with three labels,
            // columns 0 to 4 exist and the totals sit in column 4.
            for (int x = 0; x < (mealLabels.Count + 2); x++)
            {
                ColumnDefinition column = new ColumnDefinition();
                PlanContainerGrid.ColumnDefinitions.Add(column);
            }

            // One header row plus seven days; rows of skipped days stay empty.
            for (int y = 0; y < 8; y++)
            {
                RowDefinition row = new RowDefinition();
                PlanContainerGrid.RowDefinitions.Add(row);
            }

            DateTime startDate = this.getInitialDishplanDate(week.Week, week.Year);
            // dayDate advances one day per row, while startDate stays at the Monday for the
            // header.
            DateTime dayDate = this.getInitialDishplanDate(week.Week, week.Year);
            double totalPlanCounter = 0;

            // Empty corner cell above the day names.
            TextBlock emptyDayTextBlock = new TextBlock();
            emptyDayTextBlock.Margin = new Thickness(2, 2, 2, 2);
            emptyDayTextBlock.Text = "";
            emptyDayTextBlock.FontSize = 12;
            emptyDayTextBlock.FontWeight = FontWeights.Bold;
            emptyDayTextBlock.VerticalAlignment = VerticalAlignment.Center;
            emptyDayTextBlock.TextAlignment = TextAlignment.Center;
            emptyDayTextBlock.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFFFFFFF"));
            emptyDayTextBlock.Height = 30;
            emptyDayTextBlock.Width = 130;
            Grid.SetRow(emptyDayTextBlock, 0);
            Grid.SetColumn(emptyDayTextBlock, 0);
            PlanContainerGrid.Children.Add(emptyDayTextBlock);

            // Label x goes in column x + 1, matching the price cells below it.
            for (int x = 0; x < mealLabels.Count; x++)
            {
                TextBlock labelNameTextBlock = new TextBlock();
                labelNameTextBlock.Margin = new Thickness(0, 2, 2, 2);
                labelNameTextBlock.Padding = new Thickness(4);
                labelNameTextBlock.Text = mealLabels.ElementAt<MealLabel>(x).Name;
                labelNameTextBlock.FontSize = 12;
                labelNameTextBlock.VerticalAlignment = VerticalAlignment.Center;
                labelNameTextBlock.TextAlignment = TextAlignment.Center;
                labelNameTextBlock.FontWeight = FontWeights.Bold;
                labelNameTextBlock.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFFFFFFF"));
                labelNameTextBlock.Height = 30;
                labelNameTextBlock.Width = 130;
                Grid.SetRow(labelNameTextBlock, 0);
                Grid.SetColumn(labelNameTextBlock, x + 1);
                PlanContainerGrid.Children.Add(labelNameTextBlock);
            }

            // Header of the totals column, placed after the last label column.
            TextBlock totalColumnTextBlock = new TextBlock();
            totalColumnTextBlock.Margin = new Thickness(0, 2, 2, 2);
            totalColumnTextBlock.Padding = new Thickness(4);
            totalColumnTextBlock.Text = "Gesamt";
            totalColumnTextBlock.FontSize = 12;
            totalColumnTextBlock.TextAlignment = TextAlignment.Center;
            totalColumnTextBlock.VerticalAlignment = VerticalAlignment.Center;
            totalColumnTextBlock.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFdddddd"));
            totalColumnTextBlock.FontWeight = FontWeights.Bold;
            totalColumnTextBlock.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFFFFFFF"));
            totalColumnTextBlock.Height = 30;
            totalColumnTextBlock.Width = 130;
            Grid.SetRow(totalColumnTextBlock, 0);
            Grid.SetColumn(totalColumnTextBlock, mealLabels.Count + 1);
            PlanContainerGrid.Children.Add(totalColumnTextBlock);

            // Each day is tested by looking for the first two letters of its English DayOfWeek
            // name, such as Mo for Monday or Th for Thursday, in WeekDaysCode; a day that is not
            // found is skipped and its row stays empty, but dayDate still advances.
            for (int y = 1; y < 8; y++)
            {
                // Prüfen ob der Tag beim Essenstyp generell vorgesehen ist
                if (mealType.WeekDaysCode.IndexOf(dayDate.DayOfWeek.ToString().Substring(0, 2)) == -1)
                {
                    // Tag überspringen
                    if (y < 7)
                    {
                        // The date moves on except after the seventh row, so after the loop
                        // dayDate is the Sunday.
                        dayDate = dayDate.AddDays(1);
                    }
                    continue;
                }

                // Full day name in the current culture.
                String dayName = dayDate.ToString("dddd");
                double totalRow = 0;

                TextBlock dayNameTextBlock = new TextBlock();
                dayNameTextBlock.Margin = new Thickness(2, 0, 2, 2);
                dayNameTextBlock.Padding = new Thickness(4);
                dayNameTextBlock.Text = dayName;
                dayNameTextBlock.FontSize = 12;
                dayNameTextBlock.FontWeight = FontWeights.Bold;
                dayNameTextBlock.TextAlignment = TextAlignment.Center;
                dayNameTextBlock.VerticalAlignment = VerticalAlignment.Center;
                dayNameTextBlock.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFFFFFFF"));
                dayNameTextBlock.Height = 30;
                dayNameTextBlock.Width = 130;
                Grid.SetRow(dayNameTextBlock, y);
                Grid.SetColumn(dayNameTextBlock, 0);
                PlanContainerGrid.Children.Add(dayNameTextBlock);

                for (int x = 0; x < mealLabels.Count; x++)
                {
                    // Prüfen ob die Speisung bereits aus der Datenbank geladen wurde.
                    // Wird eine Speisung in der Datenbank für den Tag + die MahlZeitart gefunden, dann die Speisung-Information gleich mit setzen
                    Meal mealFromDB = null;
                    double totalMealPriceCounter = 0; // Aufaddieren der Preise der Speisungskomponenten
                    // Linear search for the meal with this label on this day; the first match
                    // wins.
                    foreach (Meal meal in mealListFromDB)
                    {
                        if (meal.MealLabel.Id == mealLabels.ElementAt<MealLabel>(x).Id && dayDate == meal.Date)
                        {
                            mealFromDB = meal;
                            break;
                        }
                    }

                    // Matched meals are removed from the caller's collection, so later cells
                    // search fewer entries and a second meal with the same label and date is never
                    // shown.
                    if (mealFromDB != null)
                        mealListFromDB.Remove(mealFromDB);

                    // Prüfe ob Komponenten zur Mahlzeit gefunden wurden, um die Summe zu bilden
                    double priceSum1 = 0;
                    double priceSum2 = 0;
                    if (mealFromDB != null && mealFromDB.MealComponentsList != null && mealFromDB.MealComponentsList.Count > 0)
                    {
                        // Berechnung des Gesamt-Mahlzeit-Preises
                        foreach (MealComponent mealComponent in mealFromDB.MealComponentsList)
                        {
                            // Bsp.Gerichtspreis * Anzahl = Zwischenprodukt
                            int portionSize1Count = mealComponent.PortionSize1Count;
                            // Each portion price is rounded to two decimals before it is
                            // multiplied by its count, so a price of 2.346 with 10 portions adds
                            // 23.50; both portion sizes go into the same cell sum.
                            double portionPrice1 = System.Math.Round(mealComponent.DishCalculation.GetPortionSize1Price(), 2);
                            priceSum1 = priceSum1 + (portionPrice1 * portionSize1Count);

                            int portionSize2Count = mealComponent.PortionSize2Count;
                            double portionPrice2 = System.Math.Round(mealComponent.DishCalculation.GetPortionSize2Price(), 2);
                            priceSum2 = priceSum2 + (portionPrice2 * portionSize2Count);
                        }
                    }

                    // A cell without a meal or without components shows 0 and adds nothing to the
                    // row total.
                    totalMealPriceCounter = totalMealPriceCounter + priceSum1 + priceSum2;
                    totalRow = totalRow + totalMealPriceCounter;

                    TextBlock priceTextBlock = new TextBlock();
                    priceTextBlock.Margin = new Thickness(0, 0, 2, 2);
                    priceTextBlock.Padding = new Thickness(4);
                    priceTextBlock.Text = totalMealPriceCounter.ToString("0.0,0", CultureInfo.GetCultureInfo("de-DE").NumberFormat) + " €";
                    priceTextBlock.FontSize = 12;
                    priceTextBlock.FontWeight = FontWeights.Normal;
                    priceTextBlock.HorizontalAlignment = HorizontalAlignment.Right;
                    priceTextBlock.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFFFFFFF"));
                    priceTextBlock.Height = 30;
                    priceTextBlock.Width = 130;
                    priceTextBlock.TextAlignment = TextAlignment.Right;
                    priceTextBlock.VerticalAlignment = VerticalAlignment.Center;
                    Grid.SetRow(priceTextBlock, y);
                    Grid.SetColumn(priceTextBlock, x + 1);
                    PlanContainerGrid.Children.Add(priceTextBlock);
                }

                TextBlock totalPriceTextBlock = new TextBlock();
                totalPriceTextBlock.Margin = new Thickness(0, 0, 2, 2);
                totalPriceTextBlock.Padding = new Thickness(4);
                // The row total uses German grouping and a comma as decimal separator, so 1234.5
                // reads 1.234,50 €.
                totalPriceTextBlock.Text = totalRow.ToString("0,0.00", CultureInfo.GetCultureInfo("de-DE").NumberFormat) + " €";
                totalPriceTextBlock.FontSize = 12;
                totalPriceTextBlock.HorizontalAlignment = HorizontalAlignment.Right;
                totalPriceTextBlock.FontWeight = FontWeights.Normal;
                totalPriceTextBlock.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFFFFFFF"));
                totalPriceTextBlock.Height = 30;
                totalPriceTextBlock.Width = 130;
                totalPriceTextBlock.TextAlignment = TextAlignment.Right;
                totalPriceTextBlock.VerticalAlignment = VerticalAlignment.Center;
                Grid.SetRow(totalPriceTextBlock, y);
                Grid.SetColumn(totalPriceTextBlock, mealLabels.Count + 1);
                PlanContainerGrid.Children.Add(totalPriceTextBlock);

                // Skipped days add nothing to the week total.
                totalPlanCounter = totalPlanCounter + totalRow;

                // Weiter zu nächstem Tag
                if (y < 7)
                {
                    dayDate = dayDate.AddDays(1);
                }
            }

            // #### MainPart ####
            if (this.MainPart.Children != null && this.MainPart.Children.Count > 0)
            {
                // Replaces the first child of MainPart with the new grid, so repeated loads do not
                // stack grids.
                this.MainPart.Children.RemoveAt(0);
            }
            this.MainPart.Children.Add(PlanContainerGrid);

            // ####  Header  ####
            this.WeekTotalPriceTextBlock.Text = totalPlanCounter.ToString("0,0.00", CultureInfo.GetCultureInfo("de-DE").NumberFormat) + " €";
            // The range shows the Monday and, since dayDate stopped there, the Sunday, in the
            // current culture's short date format.
            this.CurrentWeekFromDateTextBox.Text = startDate.ToString("d");
            this.CurrentWeekUntilDateTextBox.Text = dayDate.ToString("d");
            this.CalendarWeekTextBox.Text = week.Week.ToString() ?? "";
            this.CalendarYearTextBox.Text = week.Year.ToString() ?? "";
        }

        /// <summary>
        /// Returns the Monday of the given week: it moves from 1 January to the year's first
        /// Monday, asks GetCalendarWeek2 which week that Monday is in, and adds the difference in
        /// weeks. If that Monday is in week 2, asking for week 5 adds 3 weeks; week numbers outside
        /// the year give Mondays in a neighbouring year.
        /// </summary>
        private DateTime getInitialDishplanDate(int week, int year)
        {
            DateTime result = new DateTime(year, 1, 1, new GregorianCalendar());
            System.Globalization.Calendar cal = CultureInfo.InvariantCulture.Calendar;

            // Korrigierter Montag herausfinden
            while (result.DayOfWeek != DayOfWeek.Monday)
            {
                // At most six steps, since one of the first seven days of the year is a Monday.
                result = cal.AddDays(result, 1);
            }

            CalendarWeek CurrentCalendarWeek = CalendarWeek.GetCalendarWeek2(result);

            // Korrektur der Woche
            result = cal.AddWeeks(result, (week - CurrentCalendarWeek.Week));

            return result;
        }

        /// <summary>
        /// Has no effect before the first Loaded event completes, so the initial load keeps
        /// MainPart visible.
        /// </summary>
        private void showLoadingPopup()
        {
            if (layoutCompleted == true)
            {
                this.LoadingPanel.Visibility = Visibility.Visible;
                this.MainPart.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Called at the end of every load, so it also runs after the initial load, when the panel
        /// was never shown.
        /// </summary>
        private void hideLoadingPopup()
        {
            this.LoadingPanel.Visibility = Visibility.Collapsed;
            this.MainPart.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Greys out the header fields and disables the inputs that can start loads; clearing the
        /// flag makes loadDishplanOverviewAsync ignore calls until activateHeaderControls runs.
        /// </summary>
        private void deactivateHeaderControls()
        {
            this.databaseConnectionAvailable = false;
            this.MealTypeComboBox.IsEnabled = false;
            this.WeekBackwardButton.IsEnabled = false;
            this.WeekForwardButton.IsEnabled = false;

            String normalInButtonColorCode = "#FFCCCCCC";
            this.CurrentWeekFromDateTextBox.Foreground = (Brush)new BrushConverter().ConvertFrom(normalInButtonColorCode);
            this.CurrentWeekUntilDateTextBox.Foreground = (Brush)new BrushConverter().ConvertFrom(normalInButtonColorCode);
            this.CalendarWeekTextBox.Foreground = (Brush)new BrushConverter().ConvertFrom(normalInButtonColorCode);
            this.CalendarYearTextBox.Foreground = (Brush)new BrushConverter().ConvertFrom(normalInButtonColorCode);
        }

        /// <summary>
        /// Reverses deactivateHeaderControls once a load ends, on success from the dispatched
        /// lambda and on error from the completion handler.
        /// </summary>
        private void activateHeaderControls()
        {
            this.databaseConnectionAvailable = true;
            this.MealTypeComboBox.IsEnabled = true;
            this.WeekBackwardButton.IsEnabled = true;
            this.WeekForwardButton.IsEnabled = true;

            String normalInButtonColorCode = "#FF555555";
            this.CurrentWeekFromDateTextBox.Foreground = (Brush)new BrushConverter().ConvertFrom(normalInButtonColorCode);
            this.CurrentWeekUntilDateTextBox.Foreground = (Brush)new BrushConverter().ConvertFrom(normalInButtonColorCode);
            this.CalendarWeekTextBox.Foreground = (Brush)new BrushConverter().ConvertFrom(normalInButtonColorCode);
            this.CalendarYearTextBox.Foreground = (Brush)new BrushConverter().ConvertFrom(normalInButtonColorCode);
        }

        #endregion
    }
}
