/*
 * Edits the stored meal type categories. A list box shows every category, and one form with a name
 * field either adds a new entry or changes the one picked in the list. A mode field (new or
 * update) decides what the save button does and which labels and the delete area are shown.
 * setAccessMode changes that mode and checks the matching radio button, whose Checked handler
 * updates the mode label and, for new mode, empties the name field. Saving and deleting go through
 * the application's shared PersistenceManager inside a transaction, then reload the list, notify
 * the application that master data changed and show a coloured status panel that fades out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DorraVexBusinessObjects.Domain;
using DorraVexBusinessObjects.Persistence;
using DorraVex.UIControls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace DorraVex.Screens
{
    public partial class PropertiesMealTypeCategories : UserControl
    {

        //Zugriffsmodus
        private int ACCESS_MODE_UNDEFINED = -1;
        /// <summary>
        /// Mode codes compared against currentAccessMode, with -1 meaning that no mode has been
        /// chosen yet.
        /// </summary>
        private int ACCESS_MODE_NEW = 0;
        private int ACCESS_MODE_UPDATE = 1;

        /// <summary>
        /// Starts undefined and is set to new mode by the first Loaded event; only setAccessMode
        /// writes it, and only with the new or update value.
        /// </summary>
        private int currentAccessMode = -1;
        /// <summary>
        /// WPF raises Loaded again each time the control is re-attached to the visual tree, so this
        /// flag keeps the list and mode from being set up more than once.
        /// </summary>
        private bool layoutIsUpToDate = false;

        public PropertiesMealTypeCategories()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Datenbankeinträge
        /// </summary>
        void initializeMealTypeCategories(PersistenceManager pm)
        {
            // DisplayMemberPath shows each Name, and SelectedValuePath makes SelectedValue the
            // integer Id that EntitiesListBox_SelectionChanged casts to int.
            ICollection<MealTypeCategory> mealTypeCategories = pm.GetMealMasterDataManager().GetAllMealTypeCategories();
            EntitiesListBox.ItemsSource = mealTypeCategories;
            EntitiesListBox.DisplayMemberPath = "Name";
            EntitiesListBox.SelectedValuePath = "Id";
        }

        /// <summary>
        /// Datenbankeinträge
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (layoutIsUpToDate == false)
            {
                //Daten aus der Datenbank laden
                PersistenceManager pm = ((DorraVexApplication)Application.Current).PersistenceManager;
                initializeMealTypeCategories(pm);
                // Entering new mode here also checks the new-mode radio button, whose Checked
                // handler empties the name field.
                setAccessMode(ACCESS_MODE_NEW);
                layoutIsUpToDate = true;                
            }

        }

        /// <summary>
        /// Update mode is set first, then the selected category is fetched again by Id so the form
        /// shows the stored values. When the selection is cleared, as setAccessMode does with
        /// UnselectAll, SelectedValue is null and nothing is changed.
        /// </summary>
        private void EntitiesListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            PersistenceManager pm = ((DorraVexApplication)Application.Current).PersistenceManager;

            if (EntitiesListBox.SelectedValue != null)
            {
                setAccessMode(ACCESS_MODE_UPDATE);
                MealTypeCategory mealTypeCategory = (MealTypeCategory)pm.Get(typeof(MealTypeCategory), (int)EntitiesListBox.SelectedValue);
                fillEntityFormValues(mealTypeCategory);
            }
        }

        private void ModeUpdateRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            // The label can still be null if this fires while InitializeComponent is building the
            // control, so the text is only set once the label exists.
            if (ModeInformationLabel != null)
            {
                string txt = "In der Liste ändern";
                ModeInformationLabel.Content = txt;
            }
        }

        private void ModeNewRadioButton_Unchecked(object sender, RoutedEventArgs e)
        {
            // setAccessMode stores the mode before it changes IsChecked, so a switch to update
            // mode that unchecks this button finds the mode already set; only an uncheck while the
            // mode is still undefined falls back to new mode.
            if (this.IsLoaded == true)
            {
                //Der Zugriffsmodus ist undefiniert (Rücksprung zum Ausgangsmodus)
                if (getAccessMode() == ACCESS_MODE_UNDEFINED)
                {
                    setAccessMode(ACCESS_MODE_NEW);
                }
            }
        }

        private void ModeNewRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            if (ModeInformationLabel != null)
            {
                string txt = "Zur Liste hinzufügen";
                ModeInformationLabel.Content = txt;

                // Every switch to new mode (the button, the end of a delete, or the first load)
                // starts with an empty name.
                clearEntityFormValues();
            }
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            //Die Formulareinträge prüfen
            if (validateForm() == false)
                return;

            if (getAccessMode() == ACCESS_MODE_UNDEFINED)
            {
                MessageBox.Show("Access mode is undefined...");
            }

            //Änderungen im Masterdatenbestand?
            bool dataColumnsUpdated = false;
            bool masterdataChanged = false;

            PersistenceManager pm = ((DorraVexApplication)Application.Current).PersistenceManager;

            try
            {
                // A fresh object carries the typed name in both modes; in update mode it only
                // supplies the Id and Name that are copied onto the stored entity.
                MealTypeCategory newMealTypeCategory = new MealTypeCategory();
                newMealTypeCategory.Name = this.NameTextBox.Text;

                // The duplicate lookup runs before the session is cleared and the transaction
                // begins, and its result decides both branches below.
                MealTypeCategory mealTypeCategoryWithTheSameName = pm.GetMealMasterDataManager().GetMealTypeCategoryByName(newMealTypeCategory.Name);


                //Die veränderten Werte in der Datenbank aktualisieren...
                pm.Clear();
                pm.BeginTransaction();

                if (getAccessMode() == ACCESS_MODE_NEW)
                {
                    //Es gibt noch keinen Eintrag mit dieser Bezeichnung - der Eintrag kann gespeichert werden.
                    if (mealTypeCategoryWithTheSameName == null)
                    {
                        // Saved only when no category has this name; adding 'Soup' while 'Soup'
                        // already exists shows the warning and rolls back instead.
                        pm.Save(newMealTypeCategory);
                        masterdataChanged = true;
                    }
                    else
                    {
                        MessageBox.Show("Es ist bereits eine Produktionsgruppe mit der Bezeichnung '"
                            + newMealTypeCategory.Name + "' vorhanden.", "Warnung", MessageBoxButton.OK, MessageBoxImage.Warning);
                        // The transaction begun above is rolled back before returning, and the list
                        // refresh below is skipped.
                        pm.RollbackTransaction();
                        return;
                    }
                }
                else if (getAccessMode() == ACCESS_MODE_UPDATE)
                {
                    //Basisdaten
                    newMealTypeCategory.Id = int.Parse(IdTextBox.Text);

                    // The Id is parsed from IdTextBox, which fillEntityFormValues filled; a
                    // non-numeric text makes int.Parse throw, and the catch below rolls back and
                    // shows the message.
                    MealTypeCategory oldMealTypeCategory =
                        (MealTypeCategory)pm.Get(typeof(MealTypeCategory),
                        newMealTypeCategory.Id);

                    //Hat sich der Name geändert?
                    if (oldMealTypeCategory.Name != newMealTypeCategory.Name)
                    {
                        // Only a real name change sets this flag, which later triggers the list
                        // reload; saving an unchanged name still commits but leaves the list as it
                        // is.
                        dataColumnsUpdated = true;
                    }

                    //Basisdaten
                    oldMealTypeCategory.Name = newMealTypeCategory.Name;

                    //Clear Session
                    pm.Clear();

                    // The loaded entity gets the new name and the session is cleared before
                    // Update, so Update receives an entity the session no longer holds. An Id of
                    // zero or below is reported as not found.
                    if (newMealTypeCategory.Id > 0)
                    {
                        // A category with the same name is accepted only if it is this one:
                        // renaming category 3 to 'Soup' fails while category 5 is 'Soup', but
                        // saving category 5 as 'Soup' again passes.
                        if (mealTypeCategoryWithTheSameName == null || mealTypeCategoryWithTheSameName.Id == newMealTypeCategory.Id)
                        {
                            pm.Update(oldMealTypeCategory);
                            masterdataChanged = true;
                        }
                        else
                        {
                            MessageBox.Show("Es ist bereits eine andere Produktionsgruppe mit der Bezeichnung '"
                                + newMealTypeCategory.Name + "' vorhanden. Die Änderung könnte nicht durchgeführt werden.", 
                                "Warnung", MessageBoxButton.OK, MessageBoxImage.Warning);
                            pm.RollbackTransaction();
                            return;
                        }                        
                    }
                    else
                    {
                        MessageBox.Show("Die Produktionsgruppe mit der Id '" + newMealTypeCategory.Id.ToString()
                            + "' konnte nicht gefunden werden.", "Warnung", MessageBoxButton.OK, MessageBoxImage.Warning);
                        pm.RollbackTransaction();
                        return;
                    }
                }

                // Reached after a successful save or update, or with nothing written if the mode
                // matched neither branch.
                pm.CommitTransaction();

                showStatusMessage("Speichern erfolgreich", DorravexStatusMessages.SUCCESS);

            }
            catch (Exception exception)
            {
                // Any exception in the block, such as a failed parse, lookup or commit, rolls the
                // transaction back; execution then continues to the list refresh below.
                pm.RollbackTransaction();
                MessageBox.Show("Beim Speichern ist ein Fehler aufgetreten: " + exception.Message,
                    "Warnung", MessageBoxButton.OK, MessageBoxImage.Warning);
            }


            //Liste aktualisieren
            if (dataColumnsUpdated || (masterdataChanged && getAccessMode() == ACCESS_MODE_NEW))
            {
                // Reloads only for a renamed or newly added entry; an update that keeps the same
                // name sets neither condition and skips both the reload and the notification.
                refreshEntitiesList();

                ((DorraVexApplication)Application.Current).notifyArticleMasterDataChanged("MealTypeCategories");

                //Formular "Neuen Eintrag hinzufügen" ohne weiteren Benutzereingriff ermöglichen
                if (masterdataChanged && getAccessMode() == ACCESS_MODE_NEW)
                {
                    // After a successful add the name is emptied so the next entry can be typed at
                    // once, with the form still in new mode.
                    clearEntityFormValues();
                }
            }

        }

        private void NewEntityButton_Click(object sender, RoutedEventArgs e)
        {
            setAccessMode(ACCESS_MODE_NEW);
        }

        private void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            if (IdTextBox.Text == null)
            {
                MessageBox.Show("Es wurde keine Produktionsgruppe ausgewählt.", "Warnung", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // The user must confirm before anything is read or deleted.
            MessageBoxResult result = MessageBox.Show(
                "Soll die ausgewählte Produktionsgruppe wirklich gelöscht werden?", "Löschen bestätigen",
                MessageBoxButton.YesNo, MessageBoxImage.Question);

            if (result == MessageBoxResult.Yes)
            {
                // IdTextBox holds the Id of the last category that fillEntityFormValues put into
                // the form.
                int id = int.Parse(IdTextBox.Text);
                PersistenceManager pm = ((DorraVexApplication)Application.Current).PersistenceManager;

                pm.BeginTransaction();
                
                try
                {
                    //Ist der Eintrag in keiner Mahlzeit nachgeschlagen?
                    MealTypeCategory mealTypeCategory = (MealTypeCategory)pm.Get(typeof(MealTypeCategory), id);
                    // Meal types that still reference this category block the delete.
                    ICollection<MealType> foundMealTypes = pm.GetMealMasterDataManager().GetAllMealTypes(mealTypeCategory);

                    if (foundMealTypes != null && foundMealTypes.Count > 0)
                    {
                        //Hinweis zusammensetzen
                        string mealTypeListString = "";
                        // At most five names are listed; with seven meal types the text holds five
                        // names and then a line with '...', while the message still gives the full
                        // count of seven.
                        for (int i = 0; i < foundMealTypes.Count; i++)
                        {
                            if (i < 5)
                            {
                                mealTypeListString = mealTypeListString + "\r\n" + foundMealTypes.ElementAt(i).Name;
                            }
                            else
                            {
                                mealTypeListString += "\r\n...";
                                break;
                            }
                        }

                        MessageBox.Show("Die Produktionsgruppe kann nicht gelöscht werden, da sie von den folgenden "
                            + foundMealTypes.Count +
                            " Mahlzeiten verwendet wird:" +
                            mealTypeListString, 
                            "Warnung", MessageBoxButton.OK, MessageBoxImage.Warning);
                        
                        // Nothing was written, so the transaction is committed before returning;
                        // the form keeps update mode and the list is not reloaded.
                        pm.CommitTransaction();
                        return;
                    }
                                       
                    pm.Delete(mealTypeCategory);

                    pm.CommitTransaction();
                    pm.Clear();

                    //Display status message...
                    showStatusMessage("Löschen erfolgreich", DorravexStatusMessages.SUCCESS);

                }
                catch (Exception exception) {
                    pm.RollbackTransaction();
                    MessageBox.Show("Beim Löschen der Produktionsgruppe ist ein Fehler aufgetreten: " + exception.Message,
                        "Fehler", MessageBoxButton.OK, MessageBoxImage.Error);
                        
                }

                // Runs after a successful delete and after a failed one alike: the form returns to
                // new mode, the change is announced and the list is reloaded.
                setAccessMode(ACCESS_MODE_NEW);

                ((DorraVexApplication)Application.Current).notifyArticleMasterDataChanged("MealTypeCategories");
                loadEntitiesList();
            }
        }

        /// <summary>
        /// Re-reads every category and binds it the same way initializeMealTypeCategories does, so
        /// SelectedValue stays the integer Id.
        /// </summary>
        private void loadEntitiesList()
        {
            PersistenceManager pm = ((DorraVexApplication)Application.Current).PersistenceManager;
            MealMasterDataManager mealMasterDataManager = pm.GetMealMasterDataManager();

            ICollection<MealTypeCategory> mealTypeCategories = null;

            mealTypeCategories = mealMasterDataManager.GetAllMealTypeCategories();
            

            EntitiesListBox.ItemsSource = mealTypeCategories;
            EntitiesListBox.DisplayMemberPath = "Name";
            EntitiesListBox.SelectedValuePath = "Id";
        }

        /// <summary>
        /// Used after a save and only delegates to loadEntitiesList.
        /// </summary>
        private void refreshEntitiesList()
        {
            //Liste aktualisieren

            this.loadEntitiesList();
        }

        /// <summary>
        /// Only the name is cleared; IdTextBox keeps the Id that was last loaded.
        /// </summary>
        private void clearEntityFormValues()
        {
            this.NameTextBox.Text = "";
            
        }

        /// <summary>
        /// Called on selection; the Id text written here is what save in update mode and delete
        /// read back with int.Parse.
        /// </summary>
        private void fillEntityFormValues(MealTypeCategory mealTypeCategory)
        {
            this.IdTextBox.Text = mealTypeCategory.Id.ToString();
            this.NameTextBox.Text = mealTypeCategory.Name;            
        }

        /// <summary>
        /// Prüft den Inhalt der Formulareinträge
        /// </summary>
        private bool validateForm()
        {

            //Bezeichnung
            if (this.NameTextBox.Text == "")
            {
                // Only an exactly empty name is rejected; the focus moves back to the name field
                // so it can be typed at once.
                MessageBox.Show("Bitte geben Sie eine Bezeichnung an.", "Warnung", MessageBoxButton.OK, MessageBoxImage.Warning);
                this.NameTextBox.Focus();
                return false;
            }
         
            return true;
        }

        private int getAccessMode()
        {
            return currentAccessMode;
        }

        /// <summary>
        /// The mode is stored before the controls change, so handlers triggered by IsChecked
        /// already see the new mode; any value other than new or update is ignored.
        /// </summary>
        private void setAccessMode(int mode)
        {
            if (mode == ACCESS_MODE_NEW) {

                this.currentAccessMode = ACCESS_MODE_NEW;

                // Checking this button runs ModeNewRadioButton_Checked, which sets the mode label
                // and empties the name field.
                this.ModeNewRadioButton.IsChecked = true;

                ModeNewRadioButtonLabel.Visibility = Visibility.Visible;
                ModeUpdateRadioButtonLabel.Visibility = Visibility.Collapsed;

                DeleteFunctionality.Visibility = Visibility.Collapsed;
                NewEntityButton.IsEnabled = false;

                NameTextBox.Focus();
                // Clearing the selection raises SelectionChanged with a null SelectedValue, which
                // that handler ignores, so the form is not refilled.
                EntitiesListBox.UnselectAll();
            }
            else if (mode == ACCESS_MODE_UPDATE) {
                
                this.currentAccessMode = ACCESS_MODE_UPDATE;

                ModeUpdateRadioButton.IsChecked = true;
                
                ModeUpdateRadioButtonLabel.Visibility = Visibility.Visible;
                ModeNewRadioButtonLabel.Visibility = Visibility.Collapsed;
                
                // Delete controls are visible only in update mode, where the form holds a category
                // loaded from the list.
                DeleteFunctionality.Visibility = Visibility.Visible;
                NewEntityButton.IsEnabled = true;
            }
        }

        /// <summary>
        /// The colour string is parsed with ColorConverter, so it must be a colour name or hex text
        /// that WPF understands; a value it cannot parse throws.
        /// </summary>
        private void showStatusMessage(string message, string color)
        {
            StatusMessage.Text = message;

            StatusPanel.Background = new SolidColorBrush(
                (Color)ColorConverter.ConvertFromString(color));
            StatusPanel.Visibility = Visibility.Visible;

            // Each call builds a new storyboard that runs the shared fade animation on
            // StatusPanel's opacity; when it completes, the panel is hidden again.
            var fadeOut = DorravexStatusMessages.GetDoubleAnimation();

            var storyboard = new Storyboard();
            storyboard.Children.Add(fadeOut);

            Storyboard.SetTarget(fadeOut, StatusPanel);
            Storyboard.SetTargetProperty(fadeOut,
                new PropertyPath(StackPanel.OpacityProperty));

            storyboard.Completed += delegate
            {
                StatusPanel.Visibility = Visibility.Hidden;
            };

            storyboard.Begin();
        }
    }
}
