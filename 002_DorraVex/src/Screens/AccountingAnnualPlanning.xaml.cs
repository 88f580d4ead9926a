/*
 * Screen for annual cost planning that loads output types into two editable lists, shows their
 * summed annual costs and saves the edits back. On first load it fills a month picker and copies
 * each output type into a per-portion or a per-costs row object, so edits touch only those copies
 * until saving. Leaving a text box starts a delayed recount of the total on the UI thread. Saving
 * writes the start month and every row back to its output type in one transaction, then tells the
 * application that annual planning data changed and shows a fading status banner.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using DorraVex.UIControls;
using DorraVexBusinessObjects.Domain;
using DorraVexBusinessObjects.Persistence;

namespace DorraVex.Screens
{
	public partial class AccountingAnnualPlanning : UserControl
	{
        public ObservableCollection<TemporaryOutputTypePerPortion> TemporaryOutputTypesPerPortion { get; private set; }
        public ObservableCollection<TemporaryOutputTypePerCosts> TemporaryOutputTypesPerCosts { get; private set; }

        private bool layoutIsUpToDate = false;

        /// <summary>
        /// Registers itself on the application object, which lets other code reach this screen, for
        /// example to call refreshMasterData.
        /// </summary>
        public AccountingAnnualPlanning()
        {
            this.InitializeComponent();
            ((DorraVexApplication)Application.Current).AccountingAnnualPlanning = this;
        }

        /// <summary>
        /// Rebuilds the lists when part is null or "OutputTypes"; any other part leaves them as
        /// they are. Either way the screen is marked up to date, so a later Loaded event won't
        /// reload it.
        /// </summary>
        public void refreshMasterData(string part)
        {
            this.layoutIsUpToDate = false;

            if (part == null || part == "OutputTypes")
            {
                fillFormValues();
            }

            this.layoutIsUpToDate = true;
        }

        /// <summary>
        /// SelectedValuePath is "Id", so the picker's selected value is the month number as an int.
        /// Setting it to the mandator's stored start month selects the matching entry. The mandator
        /// is always read with id 1.
        /// </summary>
        private void initializeMonths()
        {
            ICollection<Month> months = new List<Month>();
            months.Add(new Month() { Id = 1, Name = "Januar" });
            months.Add(new Month() { Id = 2, Name = "Februar" });
            months.Add(new Month() { Id = 3, Name = "März" });
            months.Add(new Month() { Id = 4, Name = "April" });
            months.Add(new Month() { Id = 5, Name = "Mai" });
            months.Add(new Month() { Id = 6, Name = "Juni" });
            months.Add(new Month() { Id = 7, Name = "Juli" });
            months.Add(new Month() { Id = 8, Name = "August" });
            months.Add(new Month() { Id = 9, Name = "September" });
            months.Add(new Month() { Id = 10, Name = "Oktober" });
            months.Add(new Month() { Id = 11, Name = "November" });
            months.Add(new Month() { Id = 12, Name = "Dezember" });

            this.StartMonthForStatisticsComboBox.ItemsSource = months;
            this.StartMonthForStatisticsComboBox.DisplayMemberPath = "Name";
            this.StartMonthForStatisticsComboBox.SelectedValuePath = "Id";
            Mandator mandator = (Mandator)((DorraVexApplication)Application.Current).PersistenceManager.Get(typeof(Mandator), 1);
            this.StartMonthForStatisticsComboBox.SelectedValue = mandator.StartMonthForStatistics;
        }

        /// <summary>
        /// Loaded can fire again when the control is shown again. The flag limits the month setup
        /// and list fill to the first load, or to a load after a refresh left the flag false.
        /// </summary>
        void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (!this.layoutIsUpToDate)
            {
                initializeMonths();
                fillFormValues();
                this.layoutIsUpToDate = true;
            }
        }

        /// <summary>
        /// Selects the list row whose data item backs this text box, so the row being edited is
        /// highlighted. Existing text is selected so that typing replaces it. An empty box is left
        /// alone.
        /// </summary>
        private void PerPortionTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            TextBox textBox = (TextBox)e.Source;
            this.TemporaryOutputTypesPerPortionList.SelectedItem = textBox.DataContext;
            if (textBox.Text != null && textBox.Text.Length > 0)
            {
                textBox.SelectAll();
                e.Handled = true;
            }
        }

        private void PerCostsTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            TextBox textBox = (TextBox)e.Source;
            this.TemporaryOutputTypesPerCostsList.SelectedItem = textBox.DataContext;
            if (textBox.Text != null && textBox.Text.Length > 0)
            {
                textBox.SelectAll();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Each time any bound text box loses focus, the annual total is recounted so that it
        /// follows the edits.
        /// </summary>
        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            setAnnualCosts();
        }
        
        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            // validateForm currently always returns true, so this guard never stops the save.
            if (!this.validateForm())
            {
                return;
            }

            PersistenceManager manager = ((DorraVexApplication)Application.Current).PersistenceManager;
            manager.BeginTransaction();
            try
            {
                // The start month is written only when a month is picked. With no selection the
                // mandator keeps its stored value.
                if (this.StartMonthForStatisticsComboBox.SelectedValue != null)
                {
                    Mandator mandator = (Mandator)manager.Get(typeof(Mandator), 1);
                    mandator.StartMonthForStatistics = (int)this.StartMonthForStatisticsComboBox.SelectedValue;
                    manager.Update(mandator);
                }
                
                // Each row is matched to its output type by Id. Per-portion rows write only the
                // planned portions and costs per portion, and per-costs rows write only the
                // planned other costs, so the other fields of an output type stay unchanged.
                foreach (TemporaryOutputTypePerPortion temporaryOutputType in this.TemporaryOutputTypesPerPortion)
                {
                    OutputType outputType = (OutputType)manager.Get(typeof(OutputType), temporaryOutputType.Id);
                    outputType.PlannedNumberOfPortions = temporaryOutputType.PlannedNumberOfPortions;
                    outputType.CostsPerPortion = temporaryOutputType.CostsPerPortion;
                    manager.Update(outputType);
                }

                foreach (TemporaryOutputTypePerCosts temporaryOutputType in this.TemporaryOutputTypesPerCosts)
                {
                    OutputType outputType = (OutputType)manager.Get(typeof(OutputType), temporaryOutputType.Id);
                    outputType.PlannedOtherCosts = temporaryOutputType.PlannedOtherCosts;
                    manager.Update(outputType);
                }

                // Listeners are told about the change only after the commit, under the part name
                // "AnnualPlanning".
                manager.CommitTransaction();

                ((DorraVexApplication)Application.Current).notifyArticleMasterDataChanged("AnnualPlanning");
                showStatusMessage("Speichern erfolgreich", DorravexStatusMessages.SUCCESS);
            }
            catch (Exception ex)
            {
                // The rollback drops every update made since BeginTransaction. The row copies on
                // screen keep the user's edits, so the save can be tried again.
                manager.RollbackTransaction();
                MessageBox.Show("Beim Speichern ist ein Fehler aufgetreten: " + ex.Message, "Warnung", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// New collections replace the old ones and are rebound, so a refresh drops unsaved edits.
        /// Output types whose class is neither per meal nor per costs get no row and are left out
        /// of the total.
        /// </summary>
        private void fillFormValues()
        {
            this.TemporaryOutputTypesPerPortion = new ObservableCollection<TemporaryOutputTypePerPortion>();
            this.TemporaryOutputTypesPerPortionList.ItemsSource = this.TemporaryOutputTypesPerPortion;
            this.TemporaryOutputTypesPerCosts = new ObservableCollection<TemporaryOutputTypePerCosts>();
            this.TemporaryOutputTypesPerCostsList.ItemsSource = this.TemporaryOutputTypesPerCosts;
            IList<OutputType> allOutputTypes = ((DorraVexApplication)Application.Current).PersistenceManager.GetAccountingMasterDataManager().GetAllOutputTypes();
            foreach (OutputType outputType in allOutputTypes)
            {
                if (outputType.OutputClass == AccountingMasterDataManager.OUTPUT_PER_MEAL_CLASS)
                {
                    TemporaryOutputTypePerPortion temporaryOutputType = new TemporaryOutputTypePerPortion();
                    temporaryOutputType.Id = outputType.Id;
                    temporaryOutputType.OutputTypeName = outputType.Name;
                    temporaryOutputType.CostsPerPortion = outputType.CostsPerPortion;
                    temporaryOutputType.PlannedNumberOfPortions = outputType.PlannedNumberOfPortions;
                    this.TemporaryOutputTypesPerPortion.Add(temporaryOutputType);
                }
                else if (outputType.OutputClass == AccountingMasterDataManager.OUTPUT_PER_COSTS_CLASS)
                {
                    TemporaryOutputTypePerCosts temporaryOutputType = new TemporaryOutputTypePerCosts();
                    temporaryOutputType.Id = outputType.Id;
                    temporaryOutputType.OutputTypeName = outputType.Name;
                    temporaryOutputType.PlannedOtherCosts = outputType.PlannedOtherCosts;
                    this.TemporaryOutputTypesPerCosts.Add(temporaryOutputType);
                }
            }

            this.setAnnualCosts();
        }

        private bool validateForm()
        {
            bool result = true;

            return result;
        }

        /// <summary>
        /// Each call creates a new worker, so quick focus changes can queue several recounts. Each
        /// recount sums the current rows, so the last one to run shows the latest total.
        /// </summary>
        private void setAnnualCosts()
        {
            BackgroundWorker updateCostsWorker = new BackgroundWorker();
            updateCostsWorker.DoWork += new DoWorkEventHandler(DoCostUpdateWork);
            updateCostsWorker.RunWorkerAsync();
        }

        /// <summary>
        /// The 250 ms wait runs on the worker thread, so the UI is not blocked. The sum itself is
        /// sent to the Dispatcher because it reads the bound collections and writes a UI element.
        /// Example: per-portion rows costing 100 and 50 plus a per-costs row of 30 give 180, shown
        /// in the current culture's currency format.
        /// </summary>
        private void DoCostUpdateWork(object sender, DoWorkEventArgs e)
        {
            Thread.Sleep(250);
            Dispatcher.BeginInvoke((Action)delegate()
            {
                float annualCosts = 0;
                foreach (TemporaryOutputTypePerPortion temporaryOutputType in this.TemporaryOutputTypesPerPortion)
                {
                    annualCosts += temporaryOutputType.CalculatedCosts;
                }
                foreach (TemporaryOutputTypePerCosts temporaryOutputType in this.TemporaryOutputTypesPerCosts)
                {
                    annualCosts += temporaryOutputType.CalculatedCosts;
                }
                this.AnnualCosts.Text = annualCosts.ToString("C");
            });
        }

        /// <summary>
        /// The color string is parsed by ColorConverter, so it must be a name or hex code that WPF
        /// accepts. The panel is shown at once and its opacity is animated by the shared fade
        /// animation. When the storyboard completes, the panel is hidden again.
        /// </summary>
        private void showStatusMessage(string message, string color)
        {
            StatusMessage.Text = message;
            StatusPanel.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString(color));
            StatusPanel.Visibility = Visibility.Visible;
            DoubleAnimation fadeAnimation = DorravexStatusMessages.GetDoubleAnimation();
            Storyboard storyboard = new Storyboard();
            storyboard.Children.Add(fadeAnimation);
            Storyboard.SetTarget(fadeAnimation, StatusPanel);
            Storyboard.SetTargetProperty(fadeAnimation, new PropertyPath(UIElement.OpacityProperty));
            storyboard.Completed += delegate(object s, EventArgs args)
            {
                StatusPanel.Visibility = Visibility.Hidden;
            };
            storyboard.Begin();
        }
	}
}
