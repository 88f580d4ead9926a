/*
 * Lets the user view and enter one day's credits per output type, split into portion counts and
 * cost amounts, and shows a summary of the day, the previous day, the month so far and the whole
 * month. Date changes, the refresh and save buttons, and the public reload methods all load
 * through loadFormAsync. It waits on a background worker and then rebuilds all four bound
 * collections on the UI thread from the persistence manager's data. The layoutIsUpToDate flag
 * gates both the date picker handler and the loading panel, so setting the picker in code while it
 * is false starts no load. Saving matches each edited row to an existing credit of that day by
 * output type id, or creates a new one, inside a single transaction.
 */
using System.Windows;
using System.Windows.Controls;
using System;
using DorraVexBusinessObjects.Persistence;
using System.Collections.ObjectModel;
using DorraVexBusinessObjects.Domain;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using DorraVex.UIControls;

namespace DorraVex.Screens
{
    public partial class AccountingCredits : UserControl
    {
        /// <summary>
        /// Both entry lists are replaced by new instances on every load and rebound to their list
        /// controls, so a reference held from before a load no longer reflects the screen.
        /// </summary>
        public ObservableCollection<TemporaryOutputPerPortion> TemporaryOutputsPerPortion { get; private set; }
        public ObservableCollection<TemporaryOutputPerCosts> TemporaryOutputsPerCosts { get; private set; }

        /// <summary>
        /// Read-only summary rows built by addLibraryViewObjectsPerDay; like the entry collections,
        /// they are recreated on each load.
        /// </summary>
        public ObservableCollection<TemporaryLibraryOutputPerPortion> TemporaryLibraryOutputsPerPortion { get; private set; }
        public ObservableCollection<TemporaryLibraryOutputPerCosts> TemporaryLibraryOutputsPerCosts { get; private set; }

        /// <summary>
        /// Day whose credits are shown and saved; it starts at today and is changed by the date
        /// picker and the arrow buttons.
        /// </summary>
        private DateTime CurrentDay;

        /// <summary>
        /// While false, date picker changes start no load and showLoadingPopup leaves the panels
        /// alone; UserControl_Loaded and refreshMasterData set it back to true.
        /// </summary>
        private bool layoutIsUpToDate;
        /// <summary>
        /// Set by the first background load, so loadDataBySuperordinateInitEvent starts a load only
        /// until then; it is set on the worker thread, before the UI is filled.
        /// </summary>
        private bool initializationLoadDone;
        /// <summary>
        /// Set by activateHeaderControls and deactivateHeaderControls together with the enabled
        /// state of the header controls.
        /// </summary>
        private bool databaseConnectionAvailable = true;

        /// <summary>
        /// Besides loading the XAML, stores this instance on the application object, through which
        /// the public reload methods can be reached.
        /// </summary>
        public AccountingCredits()
        {
            InitializeComponent();

            CurrentDay = DateTime.Today;

            ((DorraVexApplication)Application.Current).AccountingCredits = this;


        }

        /// <summary>
        /// Reloads only when part is null or "OutputTypes"; any other part leaves the screen
        /// unchanged. The flag is false while loadFormAsync is called, so no loading panel is
        /// shown. It is true again afterwards, even though the background load has not finished
        /// yet.
        /// </summary>
        public void refreshMasterData(string part)
        {
            layoutIsUpToDate = false;
            if (part == null || part == "OutputTypes")
                loadFormAsync();

            layoutIsUpToDate = true;

        }

        /// <summary>
        /// Starts a load only if no background load has yet set initializationLoadDone; once one
        /// has, calls do nothing.
        /// </summary>
        public void loadDataBySuperordinateInitEvent()
        {
            if (!initializationLoadDone)
                loadFormAsync();                
        }

#region Eventhandlers
        /// <summary>
        /// Sets the picker to CurrentDay only on the first load or after the flag was cleared. The
        /// flag is still false while SelectedDate is assigned, so the resulting SelectedDateChanged
        /// does not start a load of its own.
        /// </summary>
        private void UserControl_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            if (!layoutIsUpToDate)
            {
                CurrentDayDatePicker.SelectedDate = CurrentDay;
                layoutIsUpToDate = true;
            }
        }

        /// <summary>
        /// Selects the list row whose data the focused text box belongs to, and selects the
        /// existing text so typing replaces it; an empty box keeps the default focus handling.
        /// </summary>
        private void PerPortionTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            TextBox sourceTextBox = (TextBox)e.Source;
            TemporaryOutputsPerPortionList.SelectedItem = sourceTextBox.DataContext;
            if (sourceTextBox.Text != null && sourceTextBox.Text.Length > 0)
            {
                sourceTextBox.SelectAll();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Same as PerPortionTextBox_GotFocus, for the cost rows.
        /// </summary>
        private void PerCostsTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            TextBox sourceTextBox = (TextBox)e.Source;
            TemporaryOutputsPerCostsList.SelectedItem = sourceTextBox.DataContext;
            if (sourceTextBox.Text != null && sourceTextBox.Text.Length > 0)
            {
                sourceTextBox.SelectAll();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Loads the newly chosen day. It is ignored while the layout is not up to date, or when
        /// the picker is cleared to no date; CurrentDay then keeps its old value.
        /// </summary>
        private void CurrentDayDatePicker_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            if (layoutIsUpToDate && CurrentDayDatePicker.SelectedDate.HasValue)
            {
                CurrentDay = CurrentDayDatePicker.SelectedDate.Value;
                loadFormAsync();
            }
        }

        /// <summary>
        /// Moving the picker raises CurrentDayDatePicker_SelectedDateChanged, which does the
        /// reload; no load is started here directly.
        /// </summary>
        private void BackwardButton_Click(object sender, RoutedEventArgs e)
        {
            CurrentDay = CurrentDay.AddDays(-1);
            CurrentDayDatePicker.SelectedDate = CurrentDay;

        }

        /// <summary>
        /// Same as BackwardButton_Click, one day forward; from the last day of a month this moves
        /// into the next month.
        /// </summary>
        private void ForwardButton_Click(object sender, RoutedEventArgs e)
        {
            CurrentDay = CurrentDay.AddDays(1);
            CurrentDayDatePicker.SelectedDate = CurrentDay;
        }

        private void RefreshButton_Click(object sender, RoutedEventArgs e)
        {
            loadFormAsync();
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            if (!validateForm())
                return;

            /* save values */
            PersistenceManager persistenceManager = ((DorraVexApplication)Application.Current).PersistenceManager;
            // The day's credits are read once, before the transaction; each row then looks for its
            // match by output type id in this collection.
            ICollection<Credit> credits = persistenceManager.GetAccountingMasterDataManager().GetCreditsByDay(CurrentDay);

            persistenceManager.BeginTransaction();
            try
            {
                // Every row is written, including rows with a count of 0, so after a save each
                // per-portion output type has a credit for the day. New credits are not added to
                // credits, which is enough because fillFormValues puts each output type in only
                // one of the two lists.
                foreach (TemporaryOutputPerPortion tempOutput in TemporaryOutputsPerPortion)
                {
                    OutputType outputType = (OutputType)persistenceManager.Get(typeof(OutputType), tempOutput.Id);
                    Credit credit = null;
                    foreach (Credit aCredit in credits)
                    {
                        if (aCredit.OutputType.Id == outputType.Id)
                        {
                            credit = aCredit;
                            break;
                        }
                    }


                    // This type has no credit on this day yet, so one is created; existing credits
                    // are updated in place.
                    if (credit == null)
                    {
                        credit = new Credit();
                        credit.OutputType = outputType;
                    }

                    credit.Date = CurrentDay;
                    credit.OutputCount = tempOutput.OutputCount;
                    persistenceManager.SaveOrUpdate(credit);
                }

                // Cost rows are matched the same way, but only OutputCosts is written, so any
                // OutputCount on the credit is left as it was.
                foreach (TemporaryOutputPerCosts tempOutput in TemporaryOutputsPerCosts)
                {
                    OutputType outputType = (OutputType)persistenceManager.Get(typeof(OutputType), tempOutput.Id);
                    Credit credit = null;
                    foreach (Credit aCredit in credits)
                    {
                        if (aCredit.OutputType.Id == outputType.Id)
                        {
                            credit = aCredit;
                            break;
                        }
                    }


                    if (credit == null)
                    {
                        credit = new Credit();
                        credit.OutputType = outputType;
                    }

                    credit.Date = CurrentDay;
                    credit.OutputCosts = tempOutput.OutputCosts;
                    persistenceManager.SaveOrUpdate(credit);
                }

                // The status message and reload come after the commit. An exception anywhere in
                // the loops rolls back the whole save and shows its message in a dialog.
                persistenceManager.CommitTransaction();
                showStatusMessage("Speichern erfolgreich", DorravexStatusMessages.SUCCESS);

                loadFormAsync();
            }
            catch (Exception ex)
            {
                persistenceManager.RollbackTransaction();
                MessageBox.Show("Beim Speichern ist ein Fehler aufgetreten: " + ex.Message, "Warnung", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }
#endregion

#region Useful

        /// <summary>
        /// Rebuilds the entry lists for CurrentDay. Each output type gets one row, in the portion
        /// list or the cost list depending on its OutputClass, filled from that day's credit or
        /// with 0 if there is none. Types of any other class get no row. It must run on the UI
        /// thread because it sets ItemsSource.
        /// </summary>
        private void fillFormValues()
        {
                TemporaryOutputsPerPortion = new ObservableCollection<TemporaryOutputPerPortion>();
                TemporaryOutputsPerPortionList.ItemsSource = TemporaryOutputsPerPortion;
            
                TemporaryOutputsPerCosts = new ObservableCollection<TemporaryOutputPerCosts>();
                TemporaryOutputsPerCostsList.ItemsSource = TemporaryOutputsPerCosts;
            
            AccountingMasterDataManager accountingMasterDataManager = ((DorraVexApplication)Application.Current).PersistenceManager.GetAccountingMasterDataManager();

            ICollection<OutputType> outputTypes = accountingMasterDataManager.GetAllOutputTypes();
            ICollection<Credit> credits = accountingMasterDataManager.GetCreditsByDay(CurrentDay);

            foreach (OutputType outputType in outputTypes)
            {
                Credit credit = null;
                // Linear search by output type id; if a day held several credits for one type, the
                // first match wins.
                foreach (Credit foundCredit in credits)
                {
                    if (foundCredit.OutputType.Id == outputType.Id)
                    {
                        credit = foundCredit;
                        break;
                    }
                }
                if (outputType.OutputClass == AccountingMasterDataManager.OUTPUT_PER_MEAL_CLASS)
                {
                    TemporaryOutputPerPortion target = new TemporaryOutputPerPortion();
                    target.Id = outputType.Id;
                    target.OutputTypeName = outputType.Name;

                    if (credit == null)
                    {
                        target.OutputCount = 0;
                    }
                    else
                    {
                        target.OutputCount = credit.OutputCount;
                    }

                    TemporaryOutputsPerPortion.Add(target);
                }
                else if (outputType.OutputClass == AccountingMasterDataManager.OUTPUT_PER_COSTS_CLASS)
                {
                    TemporaryOutputPerCosts target = new TemporaryOutputPerCosts();
                    target.Id = outputType.Id;
                    target.OutputTypeName = outputType.Name;
                    if (credit == null)
                    {
                        target.OutputCosts = 0;
                    }
                    else
                    {
                        target.OutputCosts = credit.OutputCosts;
                    }
                    TemporaryOutputsPerCosts.Add(target);
                }
            }

        }


        /// <summary>
        /// Replaces and rebinds both summary collections, then fills them for CurrentDay.
        /// </summary>
        private void fillLibraryValues()
        {
            TemporaryLibraryOutputsPerPortion = new ObservableCollection<TemporaryLibraryOutputPerPortion>();
            TemporaryLibraryOutputsPerPortionList.ItemsSource = TemporaryLibraryOutputsPerPortion;

            TemporaryLibraryOutputsPerCosts = new ObservableCollection<TemporaryLibraryOutputPerCosts>();
            TemporaryLibraryOutputsPerCostsList.ItemsSource = TemporaryLibraryOutputsPerCosts;

            addLibraryViewObjectsPerDay(CurrentDay);    
        }

        private bool validateForm()
        {
            return true;
        }

        /// <summary>
        /// Fills the summary for day: a label for each column, one row per output type with the
        /// day's and previous day's values, the month so far up to prePreDay and the whole month,
        /// plus three totals.
        /// </summary>
        private void addLibraryViewObjectsPerDay(DateTime day)
        {
            DateTime firstdayofMonth = new DateTime(day.Year, day.Month, 1);
            // Adding a month to the first and stepping back one day gives the month's last day,
            // such as the 28th or 29th for February. The month sum therefore spans the whole
            // month, including days after day.
            DateTime lastdayOfMonth = firstdayofMonth.AddMonths(1).AddDays(-1);
            DateTime preDay = day.AddDays(-1);
            DateTime prePreDay = day.AddDays(-2);
            // The "so far" column covers the first of the month through the day before yesterday.
            // On the 1st or 2nd that end falls before the month start, so it is clamped to the
            // first. For example, on the 2nd, preDay is the 1st and prePreDay would be the last
            // day of the previous month, so it becomes the 1st. The clamped span would overlap the
            // day or the previous day, so the column then shows zero.
            bool prePreSpanEmpty = prePreDay < firstdayofMonth;
            if (prePreDay < firstdayofMonth)
            {
                prePreDay = firstdayofMonth;
            }
      
            
            CurrentDayLibraryText.Text = day.ToString("D");
            DayLabel.Text = day.ToString("d");
            PreLabel.Text = preDay.ToString("d");
            PrePreLabel.Text = firstdayofMonth.ToString("MMMM") + " bis "+prePreDay.ToString("d");
            MonthLabel.Text = firstdayofMonth.ToString("MMMM") + " Summe";


            AccountingMasterDataManager accountingMasterDataManager = ((DorraVexApplication)Application.Current).PersistenceManager.GetAccountingMasterDataManager();

            ICollection<OutputType> outputTypes = accountingMasterDataManager.GetAllOutputTypes();
            ICollection<Credit> credits = accountingMasterDataManager.GetCreditsByDay(day);
            // On the 1st, the previous-day credits come from the last day of the previous month.
            ICollection<Credit> preCredits = accountingMasterDataManager.GetCreditsByDay(day.AddDays(-1));

            foreach (OutputType outputType in outputTypes)
            {
                Credit credit = null;
                foreach (Credit foundCredit in credits)
                {
                    if (foundCredit.OutputType.Id == outputType.Id)
                    {
                        credit = foundCredit;
                        break;
                    }
                }

                Credit preCredit = null;
                foreach (Credit foundCredit in preCredits)
                {
                    if (foundCredit.OutputType.Id == outputType.Id)
                    {
                        preCredit = foundCredit;
                        break;
                    }
                }

                if (outputType.OutputClass == AccountingMasterDataManager.OUTPUT_PER_MEAL_CLASS)
                {
                    TemporaryLibraryOutputPerPortion target = new TemporaryLibraryOutputPerPortion();
                    target.Id = outputType.Id;


                    if (credit == null)
                    {
                        target.OutputCount = 0;
                        target.CalculatedOutputCosts = 0;
                    }
                    else
                    {
                        target.OutputCount = credit.OutputCount;
                        // Portion costs are derived from the count and the output type's
                        // CostsPerPortion; for example, 12 portions at 2.50 give 30.00.
                        target.CalculatedOutputCosts = credit.OutputCount * credit.OutputType.CostsPerPortion;
                    }


                    if (preCredit == null)
                    {
                        target.PreviousCount = 0;
                        target.PreviousCalculatedOutputCosts = 0;
                    }
                    else
                    {
                        target.PreviousCount = preCredit.OutputCount;
                        target.PreviousCalculatedOutputCosts = preCredit.OutputCount * preCredit.OutputType.CostsPerPortion;
                    }

                    // The month-so-far values are read from the manager for firstdayofMonth
                    // through prePreDay. For the 15th that is the 1st through the 13th, so
                    // together with the previous-day and day columns it covers the 1st through the
                    // 15th.
                    target.PrePreviousCummulatedOutputCosts = prePreSpanEmpty ? 0 : accountingMasterDataManager.GetCalculatedCostsByTimespan(firstdayofMonth, prePreDay, outputType); ;
                    target.PrePreviousCountCummulated = prePreSpanEmpty ? 0 : accountingMasterDataManager.GetCummulatedOutputCountByTimespan(firstdayofMonth, prePreDay, outputType);
                    target.CummulatedOutputCosts = accountingMasterDataManager.GetCalculatedCostsByTimespan(firstdayofMonth, lastdayOfMonth, outputType);
                    
                    TemporaryLibraryOutputsPerPortion.Add(target);
                }
                else if (outputType.OutputClass == AccountingMasterDataManager.OUTPUT_PER_COSTS_CLASS)
                {
                    TemporaryLibraryOutputPerCosts target = new TemporaryLibraryOutputPerCosts();
                    target.Id = outputType.Id;


                    // Cost-type rows take their amounts directly from OutputCosts and carry no
                    // count.
                    if (credit == null)
                    {
                        target.CalculatedOutputCosts = 0;
                    }
                    else
                    {
                        target.CalculatedOutputCosts = credit.OutputCosts;
                    }

                    if (preCredit == null)
                    {
                        target.PreviousCalculatedOutputCosts = 0;
                    }
                    else
                    {
                        target.PreviousCalculatedOutputCosts = preCredit.OutputCosts;
                    }

                    target.PrePreviousCummulatedOutputCosts = prePreSpanEmpty ? 0 : accountingMasterDataManager.GetCalculatedCostsByTimespan(firstdayofMonth, prePreDay, outputType); ;
                    target.CummulatedOutputCosts = accountingMasterDataManager.GetCalculatedCostsByTimespan(firstdayofMonth, lastdayOfMonth, outputType);

                    TemporaryLibraryOutputsPerCosts.Add(target);
                }
            }

            // The totals use CurrentDay rather than day; the only caller, fillLibraryValues,
            // passes CurrentDay, so both are the same. Null is passed in place of an output type.
            // Costs are formatted with the current culture's currency format "C".
            SumOutputCountCurrentDay.Text = accountingMasterDataManager.GetCummulatedOutputCountByTimespan(CurrentDay, CurrentDay,null).ToString() ?? "";
            SumCostsCurrentDay.Text = accountingMasterDataManager.GetCalculatedCostsByTimespan(CurrentDay, CurrentDay,null).ToString("C");
            SumCostsCurrentMonth.Text = accountingMasterDataManager.GetCalculatedCostsByTimespan(firstdayofMonth, lastdayOfMonth,null).ToString("C");
        }


#endregion

#region Async Loading
        /// <summary>
        /// Shows the loading panel, but only while layoutIsUpToDate is true, and starts a
        /// BackgroundWorker. It returns at once, so callers such as SaveButton_Click carry on
        /// before the lists are rebuilt. Overlapping calls each start their own worker, and each
        /// worker rebuilds the lists.
        /// </summary>
        private void loadFormAsync()
        {
            showLoadingPopup();

            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += new DoWorkEventHandler(DoLoadingWork);
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// Runs on a worker thread; only the flag and the wait happen here.
        /// </summary>
        private void DoLoadingWork(object sender, DoWorkEventArgs e)
        {
            #region Blocking Operation
            if (!initializationLoadDone)
                initializationLoadDone = true;

            /* Fake a longer Database Call */
            Thread.Sleep(250);
            #endregion

            #region Non Blocking Operation
            // The fill methods touch controls, so they are queued to the UI thread, and the
            // database reads inside them run there too. hideLoadingPopup runs last, after both
            // sets of lists are built.
            this.Dispatcher.BeginInvoke(new System.Action(() =>
            {
                fillFormValues();
                fillLibraryValues();
                hideLoadingPopup();
            }));
            #endregion
        }


        private void showLoadingPopup()
        {
            if (layoutIsUpToDate)
            {
                LoadingPanel.Visibility = System.Windows.Visibility.Visible;
                MainPart.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Always shows the main part again and hides the loading panel, even if showLoadingPopup
        /// did not change them.
        /// </summary>
        private void hideLoadingPopup()
        {
            LoadingPanel.Visibility = System.Windows.Visibility.Collapsed;
            MainPart.Visibility = System.Windows.Visibility.Visible;
        }
#endregion


        /// <summary>
        /// Disables date navigation and saving; RefreshButton is not touched.
        /// </summary>
        private void deactivateHeaderControls()
        {
            databaseConnectionAvailable = false;
            CurrentDayDatePicker.IsEnabled = false;
            BackwardButton.IsEnabled = false;
            ForwardButton.IsEnabled = false;

            SaveButton.IsEnabled = false;
        }

        /// <summary>
        /// Reverses deactivateHeaderControls.
        /// </summary>
        private void activateHeaderControls()
        {
            databaseConnectionAvailable = true;
            CurrentDayDatePicker.IsEnabled = true;
            BackwardButton.IsEnabled = true;
            ForwardButton.IsEnabled = true;

            SaveButton.IsEnabled = true;
        }

        /// <summary>
        /// color must be a string that ColorConverter can parse, such as a named or hex color;
        /// otherwise ConvertFromString throws. Each call builds a new storyboard that animates the
        /// panel's Opacity with the animation from DorravexStatusMessages, and the panel is hidden
        /// when it completes.
        /// </summary>
        private void showStatusMessage(string message, string color)
        {
            StatusMessage.Text = message;
            StatusPanel.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString(color));
            StatusPanel.Visibility = Visibility.Visible;

            DoubleAnimation animation = DorravexStatusMessages.GetDoubleAnimation();

            Storyboard storyboard = new Storyboard
            {
                Children = { animation }
            };

            Storyboard.SetTarget(animation, StatusPanel);
            Storyboard.SetTargetProperty(animation, new PropertyPath(UIElement.OpacityProperty));

            storyboard.Completed += (s, e) =>
            {
                StatusPanel.Visibility = Visibility.Hidden;
            };

            storyboard.Begin();
        }
    }
}
