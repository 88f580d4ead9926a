/*
 * A WPF user control that shows planned-versus-actual cost and receipt statistics for three spans
 * (the statistics year, one selected month, and the months from the year's start up to the
 * selected month) plus a year-to-date balance for a chosen day. On Loaded it fills the month and
 * year combo boxes and the date picker, which fillOverview later reads, so that setup must come
 * before any overview fill. Loads go through a BackgroundWorker whose handler waits a quarter
 * second and then queues the fill methods on the dispatcher. The fill methods run on the UI
 * thread, so the data-manager calls run there too. Two flags, layoutIsUpToDate and
 * initializationLoadDone, are shared by the event handlers, the worker handlers and the
 * loading-panel methods.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using DorraVexBusinessObjects.Domain;
using DorraVexBusinessObjects.Persistence;

namespace DorraVex.Screens
{
    /// <summary>
    /// Interaction logic for AccountingStatistics.xaml
    /// </summary>
    public partial class AccountingStatistics : UserControl
    {
        /// <summary>
        /// The statistics are laid out as a year column, a selected-month column and a
        /// start-month-to-selected-month column. Each column has per-type rows and a Sum
        /// collection. fillOverview replaces every collection and rebinds its list on each run, so
        /// old rows are dropped rather than cleared.
        /// </summary>
        public ObservableCollection<Cost> OutputsTargetYear { get; private set; }
        public ObservableCollection<Cost> SumOutputsTargetYear { get; private set; }
        public ObservableCollection<Cost> InputsYear { get; private set; }
        public ObservableCollection<Cost> SumInputsYear { get; private set; }
        public ObservableCollection<Cost> OutputsTargetMonth { get; private set; }
        public ObservableCollection<Cost> SumOutputsTargetMonth { get; private set; }
        public ObservableCollection<Cost> InputsMonth { get; private set; }
        public ObservableCollection<Cost> SumInputsMonth { get; private set; }
        public ObservableCollection<Cost> OutputsTargetMonths { get; private set; }
        public ObservableCollection<Cost> SumOutputsTargetMonths { get; private set; }
        public ObservableCollection<Cost> InputsMonths { get; private set; }
        public ObservableCollection<Cost> SumInputsMonths { get; private set; }

        public AccountingStatistics()
        {
            // Stores this instance in the application's AccountingStatistics property.
            InitializeComponent();
            ((DorraVexApplication)Application.Current).AccountingStatistics = this;
        }


        /// <summary>
        /// Becomes true once Loaded has filled the combo boxes and date picker. Until then, date
        /// changes start no load and showLoadingPopup does nothing.
        /// </summary>
        bool layoutIsUpToDate = false;
        /// <summary>
        /// Set by whichever worker handler runs first, on the worker thread. Once it is set,
        /// loadDataBySuperordinateInitEvent no longer starts a load.
        /// </summary>
        bool initializationLoadDone = false;
        /// <summary>
        /// Method controls the loading sequence of the user interface. If the initialization load works asynchron you must use this method!
        /// </summary>
        public void loadDataBySuperordinateInitEvent()
        {
            // Only the first call starts a full load; later reloads come from the refresh button
            // or the date picker.
            if (!this.initializationLoadDone)
            {
                this.fillAllValuesAsync();
            }
        }

        //-- FILLING OF STATIC CONTROLS --//

        private void initializeMonths()
        {
            ICollection<Month> months = new System.Collections.Generic.List<Month>();
            months.Add(new Month { Id = 1, Name = "Januar" });
            months.Add(new Month { Id = 2, Name = "Februar" });
            months.Add(new Month { Id = 3, Name = "März" });
            months.Add(new Month { Id = 4, Name = "April" });
            months.Add(new Month { Id = 5, Name = "Mai" });
            months.Add(new Month { Id = 6, Name = "Juni" });
            months.Add(new Month { Id = 7, Name = "Juli" });
            months.Add(new Month { Id = 8, Name = "August" });
            months.Add(new Month { Id = 9, Name = "September" });
            months.Add(new Month { Id = 10, Name = "Oktober" });
            months.Add(new Month { Id = 11, Name = "November" });
            months.Add(new Month { Id = 12, Name = "Dezember" });
            this.MonthComboBox.ItemsSource = months;
            this.MonthComboBox.DisplayMemberPath = "Name";
            // SelectedValuePath "Id" makes SelectedValue the month number 1 to 12, which
            // fillOverview casts to int.
            this.MonthComboBox.SelectedValuePath = "Id";
            this.MonthComboBox.SelectedValue = DateTime.Today.Month;
        }

        private void initializeYears()
        {
            ICollection<Year> years = new List<Year>();
            // Five entries, from three years before the current year up to one year after it.
            for (int i = DateTime.Today.Year - 3; i < DateTime.Today.Year + 2; i++)
            {
                years.Add(new Year { Id = i, Name = i.ToString() });
            }
            this.YearComboBox.ItemsSource = years;
            this.YearComboBox.DisplayMemberPath = "Name";
            this.YearComboBox.SelectedValuePath = "Id";
            // Preselects the current year, which fillOverview casts to int when building the
            // period dates.
            this.YearComboBox.SelectedValue = DateTime.Today.Year;
        }

        //-- EVENT HANDLERS --//
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire more than once in WPF, and refilling would reset the user's month
            // and year choices.
            if (!layoutIsUpToDate)
            {
                this.initializeMonths();
                this.initializeYears();

                // Set today
                this.CurrentDayDatePicker.SelectedDate = DateTime.Today;

                // The flag is set only after today's date is assigned, so the SelectedDateChanged
                // raised by that assignment starts no balance load.
                this.layoutIsUpToDate = true;
            }
        }

        private void CurrentDayDatePicker_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            if (layoutIsUpToDate)
            {
                // Date changes refresh only the balance block, not the overview.
                fillBalanceAsync();
            }
        }

        private void RefreshButton_Click(object sender, RoutedEventArgs e)
        {
            // Reloads both the overview and the balance block.
            this.fillAllValuesAsync();
        }

        //-- FILLING/REFRESHING OF DYNAMIC CONTROLS (CONTENT AMOUNTS) --//

        private bool databaseConnectionAvailable = true;

        /// <summary>
        /// Builds every row from the master data and the selected year and month. Targets come from
        /// each output type's planned yearly value spread evenly over the statistics months, and
        /// actuals come from the data manager's timespan sums.
        /// </summary>
        private void fillOverview()
        {
            this.OutputsTargetYear = new ObservableCollection<Cost>();
            this.OutputsTargetYearList.ItemsSource = OutputsTargetYear;
            this.SumOutputsTargetYear = new ObservableCollection<Cost>();
            this.SumOutputsTargetYearList.ItemsSource = SumOutputsTargetYear;
            this.InputsYear = new ObservableCollection<Cost>();
            this.InputsYearList.ItemsSource = InputsYear;
            this.SumInputsYear = new ObservableCollection<Cost>();
            this.SumInputsYearList.ItemsSource = SumInputsYear;

            this.OutputsTargetMonth = new ObservableCollection<Cost>();
            this.OutputsTargetMonthList.ItemsSource = OutputsTargetMonth;
            this.SumOutputsTargetMonth = new ObservableCollection<Cost>();
            this.SumOutputsTargetMonthList.ItemsSource = SumOutputsTargetMonth;
            this.InputsMonth = new ObservableCollection<Cost>();
            this.InputsMonthList.ItemsSource = InputsMonth;
            this.SumInputsMonth = new ObservableCollection<Cost>();
            this.SumInputsMonthList.ItemsSource = SumInputsMonth;

            this.OutputsTargetMonths = new ObservableCollection<Cost>();
            this.OutputsTargetMonthsList.ItemsSource = OutputsTargetMonths;
            this.SumOutputsTargetMonths = new ObservableCollection<Cost>();
            this.SumOutputsTargetMonthsList.ItemsSource = SumOutputsTargetMonths;
            this.InputsMonths = new ObservableCollection<Cost>();
            this.InputsMonthsList.ItemsSource = InputsMonths;
            this.SumInputsMonths = new ObservableCollection<Cost>();
            this.SumInputsMonthsList.ItemsSource = SumInputsMonths;

            PersistenceManager _persistenceManager = ((DorraVexApplication)Application.Current).PersistenceManager;
            AccountingMasterDataManager _accountingMasterDataManager = _persistenceManager.GetAccountingMasterDataManager();

            // The start month of the mandator with id 1 sets the month in which the statistics
            // year begins.
            int _startMonthForStatistics = ((Mandator)_persistenceManager.Get(typeof(Mandator), 1)).StartMonthForStatistics;
            // With start month 4 this gives 12 - 3 = 9. This count is the divisor for every
            // monthly target below.
            int _monthsBetweenYearStartAndEnd = 12 - (_startMonthForStatistics - 1); // z. B. von Januar (1) bis Dezember (12) sind immer 12 Monate dazwischen; der Startmonat ist inklusiv
            DateTime _periodYearStart = new DateTime((int)this.YearComboBox.SelectedValue, _startMonthForStatistics, 1);
            DateTime _periodMonthStart = new DateTime((int)this.YearComboBox.SelectedValue, (int)this.MonthComboBox.SelectedValue, 1);
            // The month's first day moves one month ahead and then back one day, giving the last
            // day of the selected month; the first of June becomes the 30th of June.
            DateTime _periodMonthEnd = new DateTime((int)this.YearComboBox.SelectedValue, (int)this.MonthComboBox.SelectedValue, 1);
            _periodMonthEnd = _periodMonthEnd.AddMonths(1).AddDays(-1);
            // Counts months inclusive: start month 4 and selected month 6 give 3. A selected month
            // before the start month lies before the period and counts zero.
            int _monthsPastFromStartMonth = Math.Max(0, _periodMonthStart.Month - _periodYearStart.Month + 1);

            // Description period - Create the headers for the statistics elements
            this.YearHeaderDescriptionTextBlock.Text = _monthsBetweenYearStartAndEnd.ToString() + " Monate (" + _monthsBetweenYearStartAndEnd + "/" + _monthsBetweenYearStartAndEnd.ToString() + ")";
            // The month column always represents one month out of the N statistics months.
            this.MonthHeaderDescriptionTextBlock.Text = _periodMonthStart.ToString("MMMM") + " (1/" + _monthsBetweenYearStartAndEnd.ToString() + ")";
            // Shows the range from the start month to the selected month, with the months counted
            // so far over N.
            this.MonthsHeaderDescriptionTextBlock.Text = _periodYearStart.ToString("MMMM") + " - " + _periodMonthStart.ToString("MMMM") + " (" + _monthsPastFromStartMonth.ToString() + "/" + _monthsBetweenYearStartAndEnd.ToString() + ")";

            // OutputTypes Costs per Personal and food per Portion
            ICollection<OutputType> _outputTypes = _accountingMasterDataManager.GetAllOutputTypes();
            // The yearly-target total in _sum_1_2_2_1 also sets the targets of all input sum rows
            // further down.
            float _sum_1_2_2_1 = 0.0f;  // Summe des Jahres-Soll-Wertes der Ausgabenarten
            float _sum_1_2_2_2 = 0.0f;  // Summe des Monats-Ist-Wertes der Ausgabenarten
            float _sum_1_2_2_3 = 0.0f;  // Summe des Monatsbis-Ist-Wertes der Ausgabenarten
            Cost _outputYear, _outputMonth, _outputMonths;
            foreach (OutputType _uputType in _outputTypes)
            {
                _outputYear = new Cost();
                this.OutputsTargetYear.Add(_outputYear);
                _outputMonth = new Cost();
                this.OutputsTargetMonth.Add(_outputMonth);
                _outputMonths = new Cost();
                this.OutputsTargetMonths.Add(_outputMonths);

                _outputYear.Name = _uputType.Name;
                // Per-meal types plan portions times cost per portion, so 1000 portions at 2.5
                // give 2500. Per-costs types use the planned other costs. Any other class leaves
                // TargetValue unset.
                if (_uputType.OutputClass == AccountingMasterDataManager.OUTPUT_PER_MEAL_CLASS)
                    _outputYear.TargetValue = _uputType.PlannedNumberOfPortions * _uputType.CostsPerPortion;
                else if (_uputType.OutputClass == AccountingMasterDataManager.OUTPUT_PER_COSTS_CLASS)
                    _outputYear.TargetValue = _uputType.PlannedOtherCosts;

                // The monthly target is the yearly target over N, so 2500 / 9 ≈ 277.78. Difference
                // is actual minus target, so a positive value means more was spent than planned.
                _outputMonth.TargetValue = _outputYear.TargetValue / _monthsBetweenYearStartAndEnd;
                _outputMonth.ActualValue = _accountingMasterDataManager.GetCalculatedCostsByTimespan(_periodMonthStart, _periodMonthEnd, _uputType);
                _outputMonth.Difference = _outputMonth.ActualValue - _outputMonth.TargetValue;
                _sum_1_2_2_2 += _outputMonth.ActualValue;
                // The cumulative target is the monthly share times the months so far: 2500 / 9 × 3
                // ≈ 833.33. Its actual runs from the statistics-year start to the end of the
                // selected month.
                _outputMonths.TargetValue = _outputYear.TargetValue / _monthsBetweenYearStartAndEnd * _monthsPastFromStartMonth;
                _outputMonths.ActualValue = _accountingMasterDataManager.GetCalculatedCostsByTimespan(_periodYearStart, _periodMonthEnd, _uputType);
                _outputMonths.Difference = _outputMonths.ActualValue - _outputMonths.TargetValue;
                _sum_1_2_2_3 += _outputMonths.ActualValue;

                _sum_1_2_2_1 += _outputYear.TargetValue;
            }

            // This row goes to the month column's sum: the total yearly target over N against the
            // summed month actuals.
            Cost outputSumYear = new Cost();
            outputSumYear.TargetValue = _sum_1_2_2_1 / _monthsBetweenYearStartAndEnd;
            outputSumYear.ActualValue = _sum_1_2_2_2;
            outputSumYear.Difference = outputSumYear.ActualValue - outputSumYear.TargetValue;
            this.SumOutputsTargetMonth.Add(outputSumYear);
            // The range column's sum: the cumulative share of the total target against the summed
            // range actuals.
            Cost outputSumTotal = new Cost();
            outputSumTotal.TargetValue = _sum_1_2_2_1 / _monthsBetweenYearStartAndEnd * _monthsPastFromStartMonth;
            outputSumTotal.ActualValue = _sum_1_2_2_3;
            outputSumTotal.Difference = outputSumTotal.ActualValue - outputSumTotal.TargetValue;
            this.SumOutputsTargetMonths.Add(outputSumTotal);

            // The year sum row carries only a name and the total yearly target; it has no actual
            // or difference.
            Cost sumTargetYear = new Cost();
            sumTargetYear.Name = "Leistungen gesamt";
            sumTargetYear.TargetValue = _sum_1_2_2_1;
            this.SumOutputsTargetYear.Add(sumTargetYear);

            ICollection<InputType> _inputTypes = _accountingMasterDataManager.GetAllInputTypes();
            // Each input type gets a month row and a range row holding only debit sums, while its
            // year row holds only the type name.
            foreach (InputType _creditType in _inputTypes)
            {
                Cost receiptsMonths = new Cost();
                receiptsMonths.ActualValue = _accountingMasterDataManager.GetSumDebits(_periodYearStart, _periodMonthEnd, _creditType);
                this.InputsMonths.Add(receiptsMonths);
                Cost receiptsMonth = new Cost();
                receiptsMonth.ActualValue = _accountingMasterDataManager.GetSumDebits(_periodMonthStart, _periodMonthEnd, _creditType);
                this.InputsMonth.Add(receiptsMonth);
                Cost receiptsYear = new Cost();
                receiptsYear.Name = _creditType.Name;
                this.InputsYear.Add(receiptsYear);
            }

            // Receipt sums are measured against the same output-based targets: the total yearly
            // output target over N for the month.
            Cost receiptsSumMonth = new Cost();
            receiptsSumMonth.TargetValue = _sum_1_2_2_1 / _monthsBetweenYearStartAndEnd;
            receiptsSumMonth.ActualValue = _accountingMasterDataManager.GetSumReceipts(_periodMonthStart, _periodMonthEnd);
            receiptsSumMonth.Difference = receiptsSumMonth.ActualValue - receiptsSumMonth.TargetValue;
            this.SumInputsMonth.Add(receiptsSumMonth);
            // The range receipts use the cumulative share of the output target, over the same span
            // as the range output actuals.
            Cost receiptsSumMonths = new Cost();
            receiptsSumMonths.TargetValue = _sum_1_2_2_1 / _monthsBetweenYearStartAndEnd * _monthsPastFromStartMonth;
            receiptsSumMonths.ActualValue = _accountingMasterDataManager.GetSumReceipts(_periodYearStart, _periodMonthEnd);
            receiptsSumMonths.Difference = receiptsSumMonths.ActualValue - receiptsSumMonths.TargetValue;
            this.SumInputsMonths.Add(receiptsSumMonths);
            Cost receiptsSumYear = new Cost();
            receiptsSumYear.Name = "Kosten (netto) gesamt";
            // The year input sum row shows the total yearly output target as its ActualValue, not
            // a receipts figure.
            receiptsSumYear.ActualValue = _sum_1_2_2_1;
            this.SumInputsYear.Add(receiptsSumYear);
        }

        private void fillTotalBalanceBlock()
        {
            // Nothing to compute while the date picker is cleared.
            if (!this.CurrentDayDatePicker.SelectedDate.HasValue)
            {
                return;
            }
            // The balance always starts on the first of January of the picked day's year,
            // independent of the mandator's start month.
            DateTime _currentDay = this.CurrentDayDatePicker.SelectedDate.Value;
            AccountingMasterDataManager _accountingMasterDataManager = ((DorraVexApplication)Application.Current).PersistenceManager.GetAccountingMasterDataManager();
            DateTime _periodYearStart = new DateTime(_currentDay.Year, 1, 1);
            // Passes null as the output type for the year-to-date output costs.
            float _outputSumDebits = _accountingMasterDataManager.GetCalculatedCostsByTimespan(_periodYearStart, _currentDay, null);
            float _incomingSumDebits = _accountingMasterDataManager.GetSumReceipts(_periodYearStart, _currentDay);
            // Outputs minus receipts: outputs 800 and receipts 1000 give -200, which is painted
            // red below.
            float _balance = _outputSumDebits - _incomingSumDebits;
            // The "C" format renders the amounts as currency in the current culture.
            this.TotalOutputsTextBlock.Text = _outputSumDebits.ToString("C");
            this.TotalInputsTextBlock.Text = _incomingSumDebits.ToString("C");
            this.TotalBalanceTextBlock.Text = _balance.ToString("C");
            if (_balance < 0.0f)
            {
                // Negative balances are shown in red, and zero or positive balances in grey.
                this.TotalBalanceTextBlock.Foreground = (Brush)new BrushConverter().ConvertFrom("#FFEE0000");
            }
            else
            {
                this.TotalBalanceTextBlock.Foreground = (Brush)new BrushConverter().ConvertFrom("#FF555555");
            }
        }

        //-- ASYNCHRON CONTENT LOADING METHODS --//
        private void fillAllValuesAsync()
        {
            // The worker has no completion handler; the dispatched action started from DoWork
            // hides the panel again.
            showLoadingPopup();
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += DoAllRefreshWork;
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// Same pattern as fillAllValuesAsync, but only the overview is refilled.
        /// </summary>
        private void fillOverviewAsync()
        {
            showLoadingPopup();
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += DoOverviewRefreshWork;
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// Same pattern, but only the balance block is refilled.
        /// </summary>
        private void fillBalanceAsync()
        {
            showLoadingPopup();
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += DoTotalBananceRefreshWork;
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// Runs on a worker thread. Only the flag change and the pause happen there, because the
        /// fill work is queued back to the UI thread.
        /// </summary>
        private void DoAllRefreshWork(object sender, DoWorkEventArgs args)
        {
            if (!this.initializationLoadDone)
            {
                this.initializationLoadDone = true;
            }

            // The update is queued at least a quarter second after the panel appears, so the
            // loading panel stays visible at least that long.
            Thread.Sleep(250);
            // The fill methods touch controls, which may only be accessed from the dispatcher's
            // thread.
            this.Dispatcher.BeginInvoke(new Action(() => 
            { 
                // Overview before balance; the loading panel is hidden only after both are done.
                this.fillOverview();
                this.fillTotalBalanceBlock();
                this.hideLoadingPopup();
            }));
        }

        private void DoOverviewRefreshWork(object sender, DoWorkEventArgs args)
        {
            if (!this.initializationLoadDone)
            {
                this.initializationLoadDone = true;
            }

            Thread.Sleep(250);
            // Refills only the overview, then hides the loading panel.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                this.fillOverview();
                this.hideLoadingPopup();
            }));
        }

        private void DoTotalBananceRefreshWork(object sender, DoWorkEventArgs args)
        {
            if (!this.initializationLoadDone)
            {
                this.initializationLoadDone = true;
            }

            Thread.Sleep(250);
            // Refills only the balance block, then hides the loading panel.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                this.fillTotalBalanceBlock();
                this.hideLoadingPopup();
            }));
        }

        //-- SHOWING AND HIDING OF LOADING MODUL --//

        private void showLoadingPopup()
        {
            // Before Loaded has run, the panel stays hidden and the main part stays visible, while
            // hideLoadingPopup still runs afterwards.
            if (this.layoutIsUpToDate)
            {
                this.LoadingPanel.Visibility = System.Windows.Visibility.Visible;
                this.MainPart.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Hides the panel unconditionally, so it also restores the view after a load that started
        /// before the layout was set.
        /// </summary>
        private void hideLoadingPopup()
        {
            this.LoadingPanel.Visibility = System.Windows.Visibility.Collapsed;
            this.MainPart.Visibility = System.Windows.Visibility.Visible;
        }

        //-- DE-/ACTIVATING HEADER CONTROLS --//

        private void deactivateHeaderControls()
        {
            // Marks the connection as unavailable and locks the date picker so no balance reload
            // can be started from it.
            this.databaseConnectionAvailable = false;
            this.CurrentDayDatePicker.IsEnabled = false;
        }

        private void activateHeaderControls()
        {
            // Reverses deactivateHeaderControls and re-enables date-driven balance reloads.
            this.databaseConnectionAvailable = true;
            this.CurrentDayDatePicker.IsEnabled = true;
        }

        //------------------------------------------//
        //-- GENERAL HEADER PART OF WINDOW/SCREEN --//
        //------------------------------------------//

        public void refreshMasterData(string part)
        {
            this.layoutIsUpToDate = false;


            // On return layoutIsUpToDate is true even if Loaded has not yet run, which enables the
            // date handler and the loading panel from then on.
            this.layoutIsUpToDate = true;
        }
    }
}
