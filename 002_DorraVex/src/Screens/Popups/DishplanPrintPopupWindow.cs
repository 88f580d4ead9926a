/*
 * Shows one calendar week of meals for a chosen meal type as a printable day-by-day plan and
 * prints it. Window_Loaded fills the meal type combo box and starts the first load; later loads
 * come from the week buttons and from combo box changes. Each load disables the header controls
 * and reads the meal labels and the week's meals on a BackgroundWorker. The dispatcher then
 * rebuilds the plan in MainPartBody and re-enables the controls. CurrentWeek and CurrentMealTypeId
 * carry the selection between the UI handlers and the worker, and layoutCompleted separates first
 * setup from later reloads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Markup;
using DorraVex.Utils;
using DorraVexBusinessObjects.Domain;
using DorraVexBusinessObjects.Persistence;
using System.ComponentModel;
using VisualPrint;
using System.Windows.Threading;
using System.Threading;

namespace DorraVex.Screens.Popups
{
    public partial class DishplanPrintPopupWindow : Window
    {
		/// <summary>
		/// Cleared by deactivateHeaderControls and set again by activateHeaderControls, so it also
		/// stops loadDishplanOverviewAsync from starting a second load while one is running.
		/// </summary>
		private bool databaseConnectionAvailable = true;
        private CalendarWeek CurrentWeek;
		/// <summary>
		/// Stays false until Window_Loaded has run its setup once. Until then, combo box changes
		/// and setCurrentMealTypeId only record the id, and the loading panel is not shown.
		/// </summary>
		private bool layoutCompleted = false;
        private bool initializationLoadDone = false;
		/// <summary>
		/// Zero means no meal type has been chosen yet, which makes initializeMealTypes pick the
		/// first item in the list.
		/// </summary>
		private int CurrentMealTypeId = 0;

        // MEAL_COMPONENTS_SEPARATOR
        private string MEAL_COMPONENTS_SEPARATOR_SIGN = "~"; 

        /// <summary>
        /// Starts on the calendar week of today; callers may replace it with setCurrentCalendarWeek
        /// before the window loads.
        /// </summary>
        public DishplanPrintPopupWindow()
        {
            InitializeComponent();
            CurrentWeek = CalendarWeek.GetCalendarWeek2(DateTime.Today);
        }

        /// <summary>
        /// Only stores the week and starts no reload, so it takes effect on the next load, such as
        /// the first one in Window_Loaded.
        /// </summary>
        public void setCurrentCalendarWeek(int year, int week)
        {
            this.CurrentWeek = new CalendarWeek(year, week);
        }

        public void setCurrentMealTypeId(int mealTypeId)
        {
            this.CurrentMealTypeId = mealTypeId;
            // Before layout, the id is only kept for initializeMealTypes. Afterwards, selecting
            // the matching item raises SelectionChanged, which reloads the plan when the selection
            // actually changes.
            if (this.layoutCompleted == true)
            {
                // MealType vorselektieren
                foreach (MealType mealType in this.MealTypeComboBox.Items)
                {
                    if (mealType.Id == this.CurrentMealTypeId)
                    {
                        this.MealTypeComboBox.SelectedItem = mealType;
                    }
                }
            }
        }

		/// <summary>
		/// Binds the combo box to every meal type, showing Name and using Id as the value.
		/// SelectionChanged fires while this runs, but layoutCompleted is still false then, so no
		/// load starts here; initializeDishplan starts the single first load.
		/// </summary>
		private void initializeMealTypes()
		{
			// comboBox 
			ICollection<MealType> mealTypeList = ((DorraVexApplication)Application.Current).PersistenceManager.GetMealMasterDataManager().GetAllMealTypes();
			this.MealTypeComboBox.ItemsSource = mealTypeList;
			this.MealTypeComboBox.DisplayMemberPath = "Name";
			this.MealTypeComboBox.SelectedValuePath = "Id";
			// Default select: First item
			if (mealTypeList.Count > 0)
			{
                // An id of 0 takes the first item and stores its id. Otherwise the item with the
                // preset id is selected, and if none matches, nothing is selected.
                if (this.CurrentMealTypeId == 0)
                {
				    this.MealTypeComboBox.SelectedIndex = 0;
                    this.CurrentMealTypeId = ((MealType)this.MealTypeComboBox.SelectedItem).Id;
                }
                else
                {
                    foreach (MealType mealType in this.MealTypeComboBox.Items)
                    {
                        if (mealType.Id == this.CurrentMealTypeId)
                        {
                            this.MealTypeComboBox.SelectedItem = mealType;
                        }
                    }
                }
			}
		}

		private void initializeDishplan()
		{
			loadDishplanOverviewAsync();
		}

		// Executed when Window not loaded: To enable the usage of the SelectedValuePath, to read the currently
        // selected Mealtype.
		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
            // Guards against running the setup twice if Loaded is raised again. The flag is set
            // only after the first load has been started, so that load shows no loading panel.
            if (this.layoutCompleted == false)
            {
                // Initialize DishplanOverview
                initializeMealTypes();
                initializeDishplan();
                this.layoutCompleted = true;
            }
		}

		private void MealTypeComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Neu aktiver Speiseart-Wert in die Variable schreiben
			MealType selectedMealType = (MealType)MealTypeComboBox.SelectedItem;
			// The id is stored even before layout is complete so the first load uses it; reloading
			// waits for layoutCompleted.
			CurrentMealTypeId = selectedMealType.Id;
			if (this.layoutCompleted == true)
			{
				this.loadDishplanOverviewAsync();
			}
		}

        private void PrintCalendarWeekButton_Click(object sender, RoutedEventArgs e)
        {
            print();
        }

        private void WeekBackwardButton_Click(object sender, RoutedEventArgs e)
        {
			// Get the Monday of the week
			DateTime monday = CalendarWeek.GetMondayOfWeekDate(this.CurrentWeek.Week-1, this.CurrentWeek.Year);

			// Calculate new calendar week
			this.CurrentWeek = CalendarWeek.GetCalendarWeek2(monday);

			// Refresh loadings
            this.loadDishplanOverviewAsync();
        }

        private void WeekForwardButton_Click(object sender, RoutedEventArgs e)
        {
			// Get the Monday of the week
			DateTime monday = CalendarWeek.GetMondayOfWeekDate(this.CurrentWeek.Week + 1, this.CurrentWeek.Year);

			// Calculate new calendar week
			this.CurrentWeek = CalendarWeek.GetCalendarWeek2(monday);

			// Refresh loadings
            this.loadDishplanOverviewAsync();
        }

		/// <summary>
		/// Runs the load off the UI thread. A successful load is finished by the action DoWork
		/// posts to the dispatcher. The completion handler only restores the panel and controls
		/// when DoWork threw; otherwise they would stay disabled and block every later load.
		/// </summary>
		private void loadDishplanOverviewAsync()
		{
			// False here means a load is still running, because deactivateHeaderControls clears
			// the flag; the request is dropped, not queued.
			if (this.databaseConnectionAvailable == false)
			{
				return;
			}
			this.deactivateHeaderControls();
			this.showLoadingPopup();

			BackgroundWorker loadStartDataByBackgroundWorker = new BackgroundWorker();
			loadStartDataByBackgroundWorker.DoWork += LoadDishplanOverviewByBackgroundWorker_DoWork;
			loadStartDataByBackgroundWorker.RunWorkerCompleted += (s, args) =>
			{
				if (args.Error != null)
				{
					this.hideLoadingPopup();
					this.activateHeaderControls();
				}
			};
			loadStartDataByBackgroundWorker.RunWorkerAsync();
		}

		private void LoadDishplanOverviewByBackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
		{
			// GUI-Update bei der ersten Ausführung erst zeitlich verzögert starten
			if (this.initializationLoadDone == false)
			{
				Thread.Sleep(100);
                this.initializationLoadDone = true;
			}
			else
			{
				Thread.Sleep(100);
			}

            PersistenceManager persistenceManager = ((DorraVexApplication)Application.Current).PersistenceManager;
            MealMasterDataManager mealManager = persistenceManager.GetMealMasterDataManager();
            
            // Daten lesen
            MealType mealType = (MealType)persistenceManager.Get(typeof(MealType), this.CurrentMealTypeId);
			ICollection<MealLabel> mealLabels = mealManager.GetAllMealLabels(mealType);

            DateTime monday = CalendarWeek.GetMondayOfWeekDate(this.CurrentWeek.Week, this.CurrentWeek.Year);
            ICollection<Meal> mealListFromDB = persistenceManager.GetMealMasterDataManager().GetMealsByTimespan(monday, monday.AddDays(6), mealType);
            
			// UI-Thread zum Rendering ansprechen (never block UI thread)
			this.Dispatcher.BeginInvoke(new Action(() =>
			{
                this.fillDishplanOverviewGrid(this.CurrentWeek, mealLabels, mealListFromDB, mealType);
				this.hideLoadingPopup();
				this.activateHeaderControls();
			}));
		}

		/// <summary>
		/// Builds a StackPanel with one Grid per served weekday plus a legend of every critical
		/// substance used, then swaps it into MainPartBody and updates the header fields. Matched
		/// meals are removed from mealListFromDB, so the passed collection is changed.
		/// </summary>
		private void fillDishplanOverviewGrid(CalendarWeek week, ICollection<MealLabel> mealLabels, ICollection<Meal> mealListFromDB, MealType mealType)
		{
            // Crticial Substances Collection
            List<CriticalSubstance> CSList = new List<CriticalSubstance>();

            // MainElement
            StackPanel mainPanel = new StackPanel();

			// Dishplan (Monday - Sunday)
			DateTime fromDate = CalendarWeek.GetMondayOfWeekDate(week.Week, week.Year);
            DateTime currentDate = CalendarWeek.GetMondayOfWeekDate(week.Week, week.Year);
			// Runs seven times, Monday to Sunday; currentDate moves one day on every pass,
			// including skipped ones.
			for (int dayNr = 1; dayNr < 8; dayNr++)
			{
                // Prüfen, ob für den Wochentag ein Menü aktiv ist
                string weekDaysCodeOfMealType = mealType.WeekDaysCode;
                // WeekDaysCode is searched for the first two letters of the English DayOfWeek
                // name. For example, a Wednesday looks for "We", and when that is absent no grid
                // is built for the day.
                if (weekDaysCodeOfMealType.IndexOf(currentDate.DayOfWeek.ToString().Substring(0, 2)) == -1)
                {
                    // Datum auf den nächsten Tag stellen
                    currentDate = currentDate.AddDays(1);
                    continue;
                }
                
                // Create Grid
                Grid dishplanGrid = new Grid();
                dishplanGrid.Margin = new Thickness(0, 0, 0, 10);
                mainPanel.Children.Add(dishplanGrid);
                dishplanGrid.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                dishplanGrid.VerticalAlignment = System.Windows.VerticalAlignment.Top;
                dishplanGrid.ShowGridLines = false;
                dishplanGrid.Background = new SolidColorBrush(System.Windows.Media.Colors.White);

                // Create the Columns
                for (int colNr = 0; colNr < 2; colNr++)
				{
					ColumnDefinition gridCol1 = new ColumnDefinition();
					dishplanGrid.ColumnDefinitions.Add(gridCol1);
				}
				
				// Create the Rows
				for (int rowNr = 0; rowNr < mealLabels.Count + 1; rowNr++)
				{
					RowDefinition gridRow = new RowDefinition();
					dishplanGrid.RowDefinitions.Add(gridRow);
				}

                // Create the Header
                String dayOfWeekSTring = currentDate.ToString("dddd");
                String dateString = currentDate.ToString("dd. MMMM");
                StackPanel headerPanel = new StackPanel();
                headerPanel.Margin = new Thickness(0, 5, 0, 5);
                TextBlock headerTextBlock = new TextBlock();
                headerTextBlock.Text = dayOfWeekSTring + ", " + dateString;
                headerTextBlock.FontSize = 14;
                headerTextBlock.FontWeight = FontWeights.Bold;
                headerPanel.Children.Add(headerTextBlock);
                Grid.SetRow(headerPanel, 0);
                Grid.SetColumn(headerPanel, 0);
                Grid.SetColumnSpan(headerPanel, 2);
                dishplanGrid.Children.Add(headerPanel);

				// Create Label-Columns
				for (int rowNr = 0; rowNr < mealLabels.Count; rowNr++)
				{

					Meal meal = null;

                    // Loop each Meal and search for the matching Mealtype and Timespan
                    foreach (Meal currentMeal in mealListFromDB)
					{
                        // Takes the first meal with this label on this date; further meals with
                        // the same label and date stay in the list.
                        if (currentMeal.MealLabel.Id == mealLabels.ElementAt(rowNr).Id && currentDate == currentMeal.Date)
						{
							meal = currentMeal;
							break;
						}
					}

                    // If this Meal has been found, remove it form the full List, to prevent duplicate column entries.
                    if (meal != null)
                    {
                        mealListFromDB.Remove(meal);
                    }

                    // Create the TexTblock Labels (Breakfast, Lunch..)
                    TextBlock mealLabelTextBlock = new TextBlock();
                    mealLabelTextBlock.Margin = new Thickness(2);
                    mealLabelTextBlock.Text = mealLabels.ElementAt(rowNr).Name + ": ";
                    mealLabelTextBlock.FontSize = 14;
                    mealLabelTextBlock.FontWeight = FontWeights.Normal;
                    mealLabelTextBlock.HorizontalAlignment = HorizontalAlignment.Left;
                    mealLabelTextBlock.TextWrapping = TextWrapping.Wrap;
                    Grid.SetRow(mealLabelTextBlock, rowNr+1);
                    Grid.SetColumn(mealLabelTextBlock, 0);
                    dishplanGrid.Children.Add(mealLabelTextBlock);

                    Border mealContainer = new Border();
                    mealContainer.BorderBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF3274ba"));
                    mealContainer.BorderThickness = new Thickness(0,0,0,0);
                    mealContainer.Padding = new Thickness(0);
                    mealContainer.Margin = new Thickness(2);

                    WrapPanel mealPanel = new WrapPanel();
                    mealPanel.HorizontalAlignment = HorizontalAlignment.Left;
                    mealPanel.VerticalAlignment = VerticalAlignment.Stretch;
                    mealContainer.Child = mealPanel;

                    // Only a meal with at least one component gets content; otherwise the row
                    // keeps an empty container beside its label.
                    if (meal != null && meal.MealComponentsList != null && meal.MealComponentsList.Count > 0)
					{
                        // TexTblock Content (Mealname)
                        TextBlock mealContentTextBlock = new TextBlock();
                        mealContentTextBlock.Margin = new Thickness(0);
                        mealContentTextBlock.Text = meal.ExportName;
                        mealContentTextBlock.FontSize = 14;
                        mealContentTextBlock.FontWeight = FontWeights.Normal;
                        mealContentTextBlock.HorizontalAlignment = HorizontalAlignment.Left;
                        mealContentTextBlock.TextWrapping = TextWrapping.Wrap;
                        mealPanel.Children.Add(mealContentTextBlock);

                        // Crticial Substances
                        List<CriticalSubstance> criticalSubstanceListByMeal = meal.GetCriticalSubstancesList();
                        criticalSubstanceListByMeal.Sort(ArticleMasterDataManager.CompareCriticalSubstances);
                        // i counts the substances already written, so every one but the last gets
                        // a trailing comma; with A, B and C the texts are "A, ", "B, " and "C".
                        int i = 0;
                        foreach (CriticalSubstance cs in criticalSubstanceListByMeal)
                        {
                            string csName = cs.IdOrShortName ?? "";
                            if (i < criticalSubstanceListByMeal.Count - 1)
                            {
                                csName += ", ";
                            }
                            TextBlock cstb = new TextBlock();
                            cstb.Margin = new Thickness(0);
                            cstb.Text = csName;
                            cstb.FontSize = 9;
                            cstb.FontWeight = FontWeights.Normal;
                            cstb.HorizontalAlignment = HorizontalAlignment.Left;
                            cstb.VerticalAlignment = VerticalAlignment.Top;
                            cstb.TextWrapping = TextWrapping.Wrap;
                            mealPanel.Children.Add(cstb);

                            // Add if does not yet exist
                            bool urlExists = false;
                            foreach (CriticalSubstance csAdded in CSList)
                            {
                                if (csAdded.Id == cs.Id)
                                {
                                    urlExists = true;
                                }
                            }
                            if (urlExists == false)
                            {
                                CSList.Add(cs);
                            }

                            i++;
                        }

                        // TexTblock Content: Size
                        TextBlock mealContentSizeTextBlock = new TextBlock();
                        mealContentSizeTextBlock.Margin = new Thickness(0);
                        // Energy is rounded to whole kcal; for example, 512.6 gives " (513 kcal)".
                        mealContentSizeTextBlock.Text = " (" + Math.Round(meal.GetKCalSize1()).ToString() + " kcal)";
                        mealContentSizeTextBlock.FontSize = 14;
                        mealContentSizeTextBlock.FontWeight = FontWeights.Normal;
                        mealContentSizeTextBlock.FontStyle = FontStyles.Italic;
                        mealContentSizeTextBlock.HorizontalAlignment = HorizontalAlignment.Left;
                        mealContentSizeTextBlock.TextWrapping = TextWrapping.Wrap;
                        mealPanel.Children.Add(mealContentSizeTextBlock);

                    }
                    Grid.SetRow(mealContainer, rowNr + 1);
                    Grid.SetColumn(mealContainer, 1);
                    dishplanGrid.Children.Add(mealContainer);
            	}

                // Next loop Date
                currentDate = currentDate.AddDays(1);

			}

            // The seven passes end on the next Monday; the week shown ends on the Sunday before.
            currentDate = currentDate.AddDays(-1);

            // The heading appears only when some meal had a substance. The legend is sorted with
            // the same comparison as the per-meal lists.
            if (CSList.Count > 0)
            {
                // Header-Text for CS
                TextBlock mealContentCSHeader = new TextBlock();
                mealContentCSHeader.Margin = new Thickness(2, 2, 5, 2);
                mealContentCSHeader.Text = "Zusatzstoffe:";
                mealContentCSHeader.FontSize = 9;
                mealContentCSHeader.FontWeight = FontWeights.Normal;
                mealContentCSHeader.HorizontalAlignment = HorizontalAlignment.Left;
                mealContentCSHeader.VerticalAlignment = VerticalAlignment.Top;
                mealContentCSHeader.TextWrapping = TextWrapping.Wrap;
                mainPanel.Children.Add(mealContentCSHeader); // Linksbündig zu den darauf folgenden
                // Sortuerung der Kritischen Substanzen
                CSList.Sort(ArticleMasterDataManager.CompareCriticalSubstances);
            }

            // WrapPanel for the CriticalSubstances
            WrapPanel CSPanel = new WrapPanel();
            
            // CriticalSubstance TexTblocks
            foreach (CriticalSubstance cs in CSList)
            {
                TextBlock mealContentCSTextBlock = new TextBlock();
                mealContentCSTextBlock.Margin = new Thickness(2, 2, 5, 2);
                mealContentCSTextBlock.Text = cs.IdOrShortName + " = " + cs.Name;
                mealContentCSTextBlock.FontSize = 9;
                mealContentCSTextBlock.FontWeight = FontWeights.Normal;
                mealContentCSTextBlock.HorizontalAlignment = HorizontalAlignment.Left;
                mealContentCSTextBlock.VerticalAlignment = VerticalAlignment.Top;
                mealContentCSTextBlock.TextWrapping = TextWrapping.Wrap;
                CSPanel.Children.Add(mealContentCSTextBlock);
            }

            // WrapPanel in MainPanel einfügen
            mainPanel.Children.Add(CSPanel);
            
            // Grid
            if (this.MainPartBody.Children != null && this.MainPartBody.Children.Count > 0)
            {
                this.MainPartBody.Children.RemoveAt(0);
            }
            this.MainPartBody.Children.Add(mainPanel);

            // TextFields
            this.CurrentWeekFromDateTextBox.Text = fromDate.ToString("d");
            this.CurrentWeekUntilDateTextBox.Text = currentDate.ToString("d");
            this.CalendarWeekTextBox.Text = week.Week.ToString() ?? "";
            this.CalendarYearTextBox.Text = week.Year.ToString() ?? "";
            // The header takes the meal type name from the combo box selection, not from the
            // mealType argument.
            this.MainPartHeaderText.Text = "(" + ((MealType)MealTypeComboBox.SelectedItem).Name + ") KW " + week.Week.ToString() + " vom " + fromDate.ToString("d") + " bis " + currentDate.ToString("d");

        }

        /// <summary>
        /// Shows the print dialog for the printable main part of the window.
        /// </summary>
        private void print()
        {
            new VisualPrintDialog(MainPart).ShowDialog();
            // workaround, after printing was finished the margin from the
            // printed container was wrong: top margin was not visible anymore
            // (Ausdruck inkl. WPF-  Darstellung ist verschoben)

            if (this.MainPart.Margin.Top == 0)
            {
                this.MainPart.Margin = new Thickness(0, 1, 0, 0);
            }
            else
            {
                this.MainPart.Margin = new Thickness(0);
            }
        }

		/// <summary>
		/// Hides the plan while the loading panel shows; the first load, started before
		/// layoutCompleted is set, makes neither change.
		/// </summary>
		private void showLoadingPopup()
		{
			// Ggfs. zum ersten Mal ist das Ladepopup noch nicht geladen.
			// Es wird dann einfach keines angezeigt.
			if (this.layoutCompleted == false)
			{
				return;
			}
			this.LoadingPanel.Visibility = Visibility.Visible;
			this.MainPart.Visibility = Visibility.Hidden;
		}
		private void hideLoadingPopup()
		{
			this.LoadingPanel.Visibility = Visibility.Hidden;
			this.MainPart.Visibility = Visibility.Visible;
		}
		/// <summary>
		/// Also clears databaseConnectionAvailable, which makes loadDishplanOverviewAsync ignore
		/// requests until the load ends. The texts turn light grey while the controls are disabled.
		/// </summary>
		private void deactivateHeaderControls()
		{
			this.databaseConnectionAvailable = false;
			this.MealTypeComboBox.IsEnabled = false;
			this.WeekBackwardButton.IsEnabled = false;
			this.WeekForwardButton.IsEnabled = false;
            this.PrintCalendarWeekButton.IsEnabled = false;
            string colorValue = "#FFCCCCCC";
            this.CurrentWeekFromDateTextBox.Foreground = (Brush)(new BrushConverter().ConvertFrom(colorValue));
            this.CurrentWeekUntilDateTextBox.Foreground = (Brush)(new BrushConverter().ConvertFrom(colorValue));
            this.CalendarWeekTextBox.Foreground = (Brush)(new BrushConverter().ConvertFrom(colorValue));
            this.CalendarYearTextBox.Foreground = (Brush)(new BrushConverter().ConvertFrom(colorValue));
		}
		/// <summary>
		/// Undoes deactivateHeaderControls and sets the texts back to dark grey. It is called from
		/// the dispatched render or from the worker's error path.
		/// </summary>
		private void activateHeaderControls()
		{
            this.databaseConnectionAvailable = true;
			this.MealTypeComboBox.IsEnabled = true;
			this.WeekBackwardButton.IsEnabled = true;
			this.WeekForwardButton.IsEnabled = true;
            this.PrintCalendarWeekButton.IsEnabled = true;
            string colorValue = "#FF555555";
            this.CurrentWeekFromDateTextBox.Foreground = (Brush)(new BrushConverter().ConvertFrom(colorValue));
            this.CurrentWeekUntilDateTextBox.Foreground = (Brush)(new BrushConverter().ConvertFrom(colorValue));
            this.CalendarWeekTextBox.Foreground = (Brush)(new BrushConverter().ConvertFrom(colorValue));
            this.CalendarYearTextBox.Foreground = (Brush)(new BrushConverter().ConvertFrom(colorValue));
		}
    }
}
