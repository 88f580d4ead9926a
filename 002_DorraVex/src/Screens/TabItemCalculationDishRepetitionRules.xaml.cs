/*
 * Lets the user set a repetition rule, an active flag plus a week count, on single dish
 * calculations. Dishes are listed by the category chosen in a combo box and can be narrowed by
 * search text. Selecting one reloads it through the application's PersistenceManager into the
 * form. Saving writes both values back inside a transaction and copies the flag onto the selected
 * list entry. The constructor registers the instance on the application object, refreshMasterData
 * marks the screen stale and reloads it, and layoutIsUpToDate decides whether the Loaded handler
 * initializes the combo boxes.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Animation;
using DorraVexBusinessObjects.Persistence;
using DorraVexBusinessObjects.Domain;
using DorraVex.UIControls;
using System.Collections.ObjectModel;


namespace DorraVex.Screens
{
    /// <summary>
    /// Interaktionslogik für TabItemCalculationDishRepetitionRules.xaml
    /// </summary>
    public partial class TabItemCalculationDishRepetitionRules : UserControl
    {
        public ObservableCollection<TemporaryCriticalSubstanceAssignment> TemporaryCriticalSubstanceAssignments { get; private set; }

        /// <summary>
        /// Flag, das anzeigt, ob das Layout der Detailseite aktuell
        /// ist (true) oder in der nächsten Laderunde aktuell gesetzt
        /// werden muss (false). Kann über die Main Application gesetzt
        /// werden und löst einen Refresh der Screen-Daten aus.
        /// </summary>
        private Boolean layoutIsUpToDate = false;

        /// <summary>
        /// Konstruiert den UI Screen (artikelspezifischer Ablauf) beim Schaltflächenklick des Menüs
        /// </summary>
        public TabItemCalculationDishRepetitionRules()
        {
            // Builds the XAML controls first, then publishes this instance as the application's
            // TabItemCalculationDishRepetitionRules property.
            InitializeComponent();
            ((DorraVexApplication)Application.Current).TabItemCalculationDishRepetitionRules = this;
        }

        /// <summary>
        /// Diese Funktion muss über die Mainscreen-Buttons aufgerufen werden,
        /// um den Stale-Status des Screens zu aktualisieren. Falls part === null,
        /// wird der gesamte Screen neu geladen, andernfalls nur die Abschnitte,
        /// die für die String Parameter übergeben werden können.
        /// 
        /// Folgende Part-Strings werden unterstützt:
        /// - DishCategories
        /// - DishCalculations
        /// </summary>
        /// <param name="part">Abschnitt in String-Form</param>
        public void refreshMasterData(String part)
        {
            // The flag stays false while the sections reload and is set back to true at the end.
            layoutIsUpToDate = false;

            PersistenceManager pm = ((DorraVexApplication)Application.Current).PersistenceManager;
            // With a null part both blocks run in order: categories are rebuilt and the combo
            // reset to its first entry, then the dish list is reloaded with the current search
            // text.
            if (part == null || part == "DishCategories")
            {
                this.initializeDishCategories(pm);
                this.loadDishLibrary(null);
                this.clearFormValues();

            }
            if (part == null || part == "DishCalculations")
            {
                string search = GlobalDishSearchTextBox.Text;
                // An empty box becomes null so loadDishLibrary lists every dish of the category
                // instead of searching for an empty string.
                if (search.Length == 0) search = null;
                this.loadDishLibrary(search);
                this.clearFormValues();
            }

            layoutIsUpToDate = true;
        }

       

        private void initializeDishCategories(PersistenceManager pm)
        {
            ICollection<DishCategory> dishCategories = pm.GetDishMasterDataManager().GetAllDishCatagories();

            // Pseudo-entry with Id 0 heads the list. The Insert cast requires the manager to
            // return a List<DishCategory>; any other ICollection type throws InvalidCastException.
            DishCategory dc = new DishCategory { Id = 0, Name = "Kategorie auswählen (Alle)" };
            ((List<DishCategory>)dishCategories).Insert(0, dc);

            DishLibraryComboBox.ItemsSource = dishCategories;
            DishLibraryComboBox.DisplayMemberPath = "Name";
            DishLibraryComboBox.SelectedValuePath = "Id";
            // Changing the selection here can raise DishLibraryComboBox_SelectionChanged, which
            // reloads the list and empties the search box.
            DishLibraryComboBox.SelectedIndex = 0;

            this.loadDishLibrary(null);


        }

        private void initializeWeekCountComboBox()
        {
            ICollection<WeekComboBoxEntry> col = new List<WeekComboBoxEntry>();
            // Produces 11 entries with WeekCount 0 to 10: 0 is "keine Angabe", 1 uses the singular
            // "Woche", and for example i = 3 gives "3 Wochen".
            for(int i=0;i < 11; i++)
            {
                WeekComboBoxEntry weekComboBoxEntry;
                if (i == 0)
                {
                    weekComboBoxEntry = new WeekComboBoxEntry { WeekCount = 0, Name = "keine Angabe" };
                }
                else if (i == 1)
                {
                    weekComboBoxEntry = new WeekComboBoxEntry { WeekCount = i, Name = i.ToString() + " Woche" };
                }
                else weekComboBoxEntry = new WeekComboBoxEntry { WeekCount = i, Name = i.ToString() + " Wochen" };

               
                col.Add(weekComboBoxEntry);


            }
            WeekCountComboBox.ItemsSource = col;
            WeekCountComboBox.DisplayMemberPath = "Name";
            // SelectedValue is then the int week count that validateForm and SaveButton_Click cast
            // and read.
            WeekCountComboBox.SelectedValuePath = "WeekCount";
            WeekCountComboBox.SelectedIndex = 0;
        }
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // WPF can raise Loaded more than once for the same control, so the combo boxes are
            // built only while the screen is marked stale.
            if (!layoutIsUpToDate)
            {
                PersistenceManager pm = ((DorraVexApplication)Application.Current).PersistenceManager;
                this.initializeDishCategories(pm);
                this.initializeWeekCountComboBox();
                layoutIsUpToDate = true;
            }
        }

        private void DishLibraryComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A category change always shows the full list of the new category, and the search box
            // is emptied to match.
            this.loadDishLibrary(null);
            GlobalDishSearchTextBox.Text = "";
        }

        private void DishLibraryListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            PersistenceManager pm = ((DorraVexApplication)Application.Current).PersistenceManager;

            // SelectedValue is null when the list is replaced or the selection is cleared; the
            // form then keeps its values.
            if (DishLibraryListBox.SelectedValue != null)
            {
                // The dish is fetched by Id instead of read from the list entry, because the entry
                // carries no week count.
                DishCalculation selectedDish = (DishCalculation)pm.Get(typeof(DishCalculation), (int)DishLibraryListBox.SelectedValue);

                this.fillDishFormValues(selectedDish);
            }
        }

        private void WeekCountComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only a choice made in the open dropdown touches the checkbox, so values set by
            // fillDishFormValues or clearFormValues leave it alone. Choosing 0 unchecks it and any
            // other count checks it.
            if(WeekCountComboBox.IsDropDownOpen)
            {
                if ((int)WeekCountComboBox.SelectedValue == 0)
                {
                    RuleIsActiveCheckBox.IsChecked = false;
                }
                else RuleIsActiveCheckBox.IsChecked = true;
            }
            
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {

            // Formularvalidierung
            if (!this.validateForm()) return;

            PersistenceManager pm = ((DorraVexApplication)Application.Current).PersistenceManager;
            int dishId;
            try
            {
                // The Id is parsed before BeginTransaction; non-numeric text throws and lands in
                // the catch block.
                dishId = Int32.Parse(IdTextBox.Text);

                pm.BeginTransaction();
                DishCalculation dishCalculation;
                // Updaten des Datensatzes
                if (dishId > 0)
                {
                    // Only ids above 0 are updated; for any other id nothing changes and the empty
                    // transaction is committed.
                    dishCalculation = (DishCalculation)pm.Get(typeof(DishCalculation), dishId);
                    if (dishCalculation != null && dishId > 0)
                    {
                        // IsChecked is a nullable bool; only true maps to 1, while false or null
                        // store 0.
                        int tmp = 0;
                        if (RuleIsActiveCheckBox.IsChecked == true)
                            tmp = 1;
                        
                        dishCalculation.RepetitionRuleIsActive = tmp;
                        // Without a selected week entry the stored week count is left unchanged.
                        if (WeekCountComboBox.SelectedValue != null)
                            dishCalculation.RepetitionRuleWeekCount = (int)WeekCountComboBox.SelectedValue;
                       
                        pm.Update(dishCalculation);

                    }
                    else
                    {
                        MessageBox.Show("Die Speise mit der Id '" + dishId + "' konnte nicht gefunden werden.", "Warnung", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        // The transaction begun above is rolled back before returning.
                        pm.RollbackTransaction();
                        return;
                    }
                }

                pm.CommitTransaction();
                pm.Clear();

                // The entry's flag is updated in place so the list shows the new state without a
                // reload; the week count is not mirrored because the entry has no field for it.
                DishLibraryEntry dle = (DishLibraryEntry)DishLibraryListBox.SelectedItem;
                if (dle != null)
                    dle.RepetitionRuleIsActive = RuleIsActiveCheckBox.IsChecked == true ? 1 : 0 ;

                showStatusMessage("Speichern erfolgreich", DorravexStatusMessages.SUCCESS);

            }
            catch(Exception ex)
            {
                // Any exception in the save rolls back the transaction and shows a dialog; the
                // form values stay as entered.
                pm.RollbackTransaction();
                MessageBox.Show("Beim Speichern ist ein Fehler aufgetreten: " + ex.StackTrace, "Warnung", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }

        private void loadDishLibrary(string searchstring)
        {
            // Without a category selection, for example before initializeDishCategories has set
            // ItemsSource, the list is left untouched.
            if (DishLibraryComboBox.SelectedValue == null) return;

            PersistenceManager pm = ((DorraVexApplication)Application.Current).PersistenceManager;
            DishMasterDataManager dishManager = pm.GetDishMasterDataManager();
            DishCategory dishCategory = (DishCategory)pm.Get(typeof(DishCategory), (int)DishLibraryComboBox.SelectedValue);

            ICollection<DishCalculation> results = null;
            // null lists every dish of the category; any other string runs the search within that
            // category.
            if (searchstring == null)
                results = dishManager.GetAllDishCalculations(dishCategory);
            else results = dishManager.SearchAllDishCalculations(searchstring, dishCategory);


            ObservableCollection<DishLibraryEntry> dishList = new ObservableCollection<DishLibraryEntry>();
            foreach (DishCalculation tc in results)
            {
                // Each entry copies only Id, Name and the active flag from the dish calculation.
                DishLibraryEntry entry = new DishLibraryEntry { Id = tc.Id, Name = tc.Name , RepetitionRuleIsActive = tc.RepetitionRuleIsActive};
                dishList.Add(entry);
            }

            DishLibraryListBox.ItemsSource = dishList;
            DishLibraryListBox.DisplayMemberPath = "Name";
            // SelectedValuePath makes SelectedValue the dish Id that
            // DishLibraryListBox_SelectionChanged casts to int.
            DishLibraryListBox.SelectedValuePath = "Id";

        }

        private void fillDishFormValues(DishCalculation dishCalculation)
        {
            IdTextBox.Text = dishCalculation.Id.ToString();
            NameTextBox.Text = dishCalculation.Name;
            // Only the stored value 1 counts as active.
            RuleIsActiveCheckBox.IsChecked = dishCalculation.RepetitionRuleIsActive == 1;
            WeekCountComboBox.SelectedValue = dishCalculation.RepetitionRuleWeekCount;
            
        }

        private void clearFormValues()
        {
            // An empty Id makes validateForm refuse to save until a dish is selected again.
            IdTextBox.Text = "";
            NameTextBox.Text = "";
            RuleIsActiveCheckBox.IsChecked = false;
            WeekCountComboBox.SelectedIndex = 0;
          
        }

        private void GlobalDishSearchTextBox_Search(object sender, RoutedEventArgs e)
        {
            SearchTextBox sender_searchTextBox = (SearchTextBox)e.Source;
            // Non-empty text runs a search in the current category; empty text reloads the whole
            // category.
            if (sender_searchTextBox.Text != null && sender_searchTextBox.Text.Length > 0)
            {
                this.loadDishLibrary(sender_searchTextBox.Text);
            }
            else if (sender_searchTextBox.Text.Length == 0)
            {
                this.loadDishLibrary(null);
            }
        }


        /// <summary>
        /// Prüft alle Formulared auf korrekte Eingaben
        /// </summary>
        /// <returns><c>true</c> wenn die Formularfelder gültig sind</returns>
        private Boolean validateForm()
        {
            // An empty Id means no dish is loaded in the form.
            if (IdTextBox.Text == "")
            {
                MessageBox.Show("Bitte wählen Sie eine Speise aus.", "Warnung", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return false;
            }
            // An active rule needs a week count: active with 0 is rejected and focus moves to the
            // combo, while inactive with 0 is accepted.
            if ((int)WeekCountComboBox.SelectedValue == 0 && RuleIsActiveCheckBox.IsChecked == true)
            {
                MessageBox.Show("Bitte geben Sie die Anzahl der Wochen für diese Regel an.", "Warnung", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                WeekCountComboBox.Focus();
                return false;
            }


            return true;
        }

        private void showStatusMessage(string message, string color)
        {
            // Create the animation to use for a brief "blink" to highlight the message
            // that we've set in place.  Like a double-flash for a camera.
            StatusMessage.Text = message;
            // The color string, such as DorravexStatusMessages.SUCCESS, is parsed by
            // ColorConverter into the panel background.
            StatusPanel.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString(color));
            StatusPanel.Visibility = Visibility.Visible;
            DoubleAnimation blink = DorravexStatusMessages.GetDoubleAnimation();

            // Create a timer storyboard
            Storyboard sb = new Storyboard();
            sb.Children.Add(blink);

            // Set Animation Storyboard properties
            Storyboard.SetTarget(blink, StatusPanel);
            // The blink animates the panel's Opacity through the storyboard.
            Storyboard.SetTargetProperty(blink, new PropertyPath(Control.OpacityProperty));

            // When the storyboard completes, the panel is collapsed again, so the message is shown
            // only for the length of the animation.
            EventHandler eh = delegate(object sender, EventArgs e)
            {
                StatusPanel.Visibility = Visibility.Collapsed;
            };

            sb.Completed += eh;

            // Start the animation
            sb.Begin();
        }
    }


    /// <summary>
    /// Row type for WeekCountComboBox: WeekCount is the selected value and Name is the display
    /// text.
    /// </summary>
    internal class WeekComboBoxEntry
    {
        public int WeekCount { get; set; }
        public string Name { get; set; }
    }
}
