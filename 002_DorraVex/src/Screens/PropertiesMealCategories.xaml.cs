/*
 * WPF user control for keeping the list of meal categories: it shows all categories, and lets the
 * user add a new one or edit or delete the selected one. A mode value (new or update) decides
 * which radio button, labels and delete section show, and SaveButton_Click branches on it. All
 * data goes through the application-wide PersistenceManager reached via Application.Current. Saves
 * run inside a transaction with a check that names are unique. Afterwards the list is reloaded and
 * the application is told through notifyArticleMasterDataChanged("MealCategories").
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Media;
using DorraVexBusinessObjects.Persistence;
using DorraVexBusinessObjects.Domain;

namespace DorraVex.Screens
{
	/// <summary>
	/// Interaction logic for PropertiesMealCategories.xaml
	/// </summary>
    public partial class PropertiesMealCategories : UserControl
    {

        /// <summary>
        /// Mode values are plain instance ints compared by value; currentAccessMode holds -1 until
        /// the first Loaded event switches to NEW.
        /// </summary>
        private int ACCESS_MODE_UNDEFINED=-1;
        
        private int ACCESS_MODE_NEW=0;
        private int ACCESS_MODE_UPDATE=1;

        /// <summary>
        /// Only setAccessMode changes this field, and only to NEW or UPDATE, so after loading it
        /// never returns to -1.
        /// </summary>
        private int currentAccessMode = -1;

        /// <summary>
        /// Set after the first Loaded event, so later Loaded events (for example when the control
        /// is added to the visual tree again) do not reload the list or reset the mode and form.
        /// </summary>
        private bool layoutIsUpToDate;

        public PropertiesMealCategories()
        {
            InitializeComponent();
        }

        private void initializeMealCategories(PersistenceManager pm)
        {
            // DisplayMemberPath shows each item's NameWithShortName, and SelectedValuePath "Id"
            // makes SelectedValue the category id, which EntitiesListBox_SelectionChanged casts to
            // int.
            System.Collections.Generic.ICollection<MealCategory> allCategories = pm.GetMealMasterDataManager().GetAllMealCategories();
          
                EntitiesListBox.ItemsSource = allCategories;
                EntitiesListBox.DisplayMemberPath = "NameWithShortName";
                EntitiesListBox.SelectedValuePath = "Id";
           
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (layoutIsUpToDate != true) {
                PersistenceManager persistenceManager = ((DorraVexApplication)System.Windows.Application.Current).PersistenceManager;

                // Initialize entity list
                this.initializeMealCategories(persistenceManager);
                // Set NEW mode
                this.setAccessMode(ACCESS_MODE_NEW);
                layoutIsUpToDate = true;
            }
        }

        /// <summary>
        /// Also fires when setAccessMode(NEW) calls UnselectAll; SelectedValue is then null and
        /// nothing happens. setAccessMode stores UPDATE before it checks the update radio button,
        /// so the resulting ModeNewRadioButton_Unchecked sees UPDATE and does not switch back.
        /// </summary>
        private void EntitiesListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            PersistenceManager persistenceManager = ((DorraVexApplication)System.Windows.Application.Current).PersistenceManager;

            // Check if anything is selected
            if (EntitiesListBox.SelectedValue != null)
            {
                // Set UPDATE mode
                this.setAccessMode(ACCESS_MODE_UPDATE);

                // Loads the entity again by id instead of using the list item, so the form shows
                // the stored values.
                MealCategory mealCategory = (MealCategory)persistenceManager.Get(typeof(MealCategory), (int)EntitiesListBox.SelectedValue);

                this.fillEntityFormValues(mealCategory);
            }
        }

        #region ModeRadioButton_Events

        // Change information text on check
        private void ModeUpdateRadioButton_Checked(System.Object sender, RoutedEventArgs e)
        {
            // The label can still be null when this event fires while the XAML is being loaded.
            if ((ModeInformationLabel != null))
            {
                String message = "In der Liste ändern";
                ModeInformationLabel.Content = message;
            }
        }

        private void ModeNewRadioButton_Unchecked(System.Object sender, RoutedEventArgs e)
        {
            // Acts only after loading and only while the mode is still the -1 start value.
            if ((this.IsLoaded && (this.getAccessMode() == ACCESS_MODE_UNDEFINED)))
            {
                this.setAccessMode(ACCESS_MODE_NEW);
            }
        }

        private void ModeNewRadioButton_Checked(System.Object sender, RoutedEventArgs e)
        {
            if ((ModeInformationLabel != null))
            {
                String message = "Zur Liste hinzufügen";
                ModeInformationLabel.Content = message;

                // Setting NEW mode checks this radio button, so it also clears Name and ShortName,
                // but not IdTextBox.
                this.clearEntityFormValues();
            }
        }

        #endregion
        

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            // Only an empty name fails validation, and then nothing is saved.
            if (this.validateForm() != true)
            {
                return;
            }

            if (getAccessMode() == ACCESS_MODE_UNDEFINED)
            {
                // Only shows a warning; execution goes on.
                MessageBox.Show("Access mode is undefined...");
            }

            // In UPDATE mode, set when the name or short name differs from the stored values;
            // together with success it decides whether the list is reloaded.
            bool pathOrFileHaveBeenUpdated = false;
            bool success = false;
            PersistenceManager persistenceManager = ((DorraVexApplication)System.Windows.Application.Current).PersistenceManager;

            try
            {
                MealCategory formEntity = new MealCategory();
                formEntity.Name = NameTextBox.Text;                
                formEntity.ShortName=this.ShortNameTextBox.Text;
                                

                // This duplicate lookup runs before the transaction begins, and both branches use
                // its result.
                MealCategory entityByNameInDatabase = persistenceManager.GetMealMasterDataManager().GetMealCategoryByName(formEntity.Name);
                persistenceManager.Clear();

                persistenceManager.BeginTransaction();
                if (getAccessMode() == ACCESS_MODE_NEW)
                {
                    if (entityByNameInDatabase == null)
                    {

                        persistenceManager.Save(formEntity);

                        success = true;
                    }
                    else
                    {
                        System.Windows.MessageBox.Show("Es ist bereits eine Menügruppe mit der Bezeichnung '" + formEntity.Name + "' vorhanden.", "Warnung", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        persistenceManager.RollbackTransaction();
                        return;
                    }

                }
                else if (getAccessMode() == ACCESS_MODE_UPDATE)
                {
                    // A non-numeric IdTextBox throws FormatException here, which the catch below
                    // handles with a rollback and a message.
                    formEntity.Id = Int32.Parse(this.IdTextBox.Text);

                    MealCategory entityById = (MealCategory)persistenceManager.Get(typeof(MealCategory), formEntity.Id);
                    // Example: stored "Suppen"/"SU" and form "Suppen"/"SP" set the flag, so the
                    // list is refreshed after the save.
                    if (entityById.Name != formEntity.Name || entityById.ShortName != formEntity.ShortName)
                    {
                        pathOrFileHaveBeenUpdated = true;
                    }
                    entityById.Name = formEntity.Name;
                    entityById.ShortName = formEntity.ShortName;


                    persistenceManager.Clear();

                    // Ids of 0 or below, as parsed from the text box, lead to the "not found"
                    // message.
                    if (formEntity.Id > 0)
                    {                        
                        // If the name is not in use yet or belongs to the same meal category
                        if ((entityByNameInDatabase == null) || (entityByNameInDatabase.Id == formEntity.Id))
                        {
                            persistenceManager.Update(entityById);
                            success = true;

                        }
                        else
                        {
                            System.Windows.MessageBox.Show("Es ist bereits eine andere Menügruppe mit der Bezeichnung '" + formEntity.Name + "' vorhanden. Die Änderung könnte nicht durchgeführt werden.", "Warnung", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                            persistenceManager.RollbackTransaction();
                            return;
                        }
                    }
                    else
                    {
                        System.Windows.MessageBox.Show("Die Menügruppe mit der Id '" + formEntity.Id.ToString() + "' konnte nicht gefunden werden.", "Warnung", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        persistenceManager.RollbackTransaction();
                        return;
                    }
                }
                // Reached only when no branch returned early after a rollback.
                persistenceManager.CommitTransaction();
                showStatusMessage("Speichern erfolgreich", UIControls.DorravexStatusMessages.SUCCESS);
            }
            catch (Exception ex)
            {
                persistenceManager.RollbackTransaction();
                MessageBox.Show("Beim Speichern ist ein Fehler aufgetreten: " + ex.Message, "Warnung", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }

            // Check if everything was okay
            if (pathOrFileHaveBeenUpdated || (success == true && getAccessMode() == ACCESS_MODE_NEW))
            {
                refreshEntitiesList();

                // Notify: Master data has changed
                ((DorraVexApplication)Application.Current).notifyArticleMasterDataChanged("MealCategories");
            }
            // If successful and mode new, clear form values
            if (success == true && getAccessMode() == ACCESS_MODE_NEW)
            {
                // After adding, the mode stays NEW and the form empties for the next entry.
                clearEntityFormValues();
            }
        }

        private void NewEntityButton_Click(object sender, RoutedEventArgs e)
        {
            // NewEntityButton is disabled in NEW mode, so in practice this runs from UPDATE mode
            // and puts the form back to an empty add state.
            this.setAccessMode(ACCESS_MODE_NEW);
        }

        private void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            if (IdTextBox.Text == null)
            {
                MessageBox.Show("Es wurde keine Menügruppe ausgewählt.", "Warnung", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            // The delete section is only visible in UPDATE mode, where IdTextBox was filled from
            // the selected category.
            MessageBoxResult result = MessageBox.Show("Soll die ausgewählte Menügruppe wirklich gelöscht werden?", "Löschen bestätigen", MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (result == MessageBoxResult.Yes)
            {

                int id = Int32.Parse(IdTextBox.Text);

                PersistenceManager persistenceManager = ((DorraVexApplication)System.Windows.Application.Current).PersistenceManager;

                // The transaction begins before the try, so the catch can always roll it back.
                persistenceManager.BeginTransaction();
                try
                {
                    MealCategory entityById = (MealCategory)persistenceManager.Get(typeof(MealCategory), id);


                    persistenceManager.Delete(entityById);

                    persistenceManager.CommitTransaction();
                    persistenceManager.Clear();

                    showStatusMessage("Löschen erfolgreich", UIControls.DorravexStatusMessages.SUCCESS);
                }
                catch (Exception ex)
                {
                    persistenceManager.RollbackTransaction();
                    MessageBox.Show("Beim Löschen der Menügruppe ist ein Fehler aufgetreten: " + ex.Message, "Fehler", MessageBoxButton.OK, MessageBoxImage.Error);
                }
                // Runs whether the delete succeeded or failed: it returns to NEW mode, which
                // unselects the list and hides the delete section. Then the application is
                // notified and the list is reloaded.
                this.setAccessMode(ACCESS_MODE_NEW);

                //Update list
                ((DorraVexApplication)System.Windows.Application.Current).notifyArticleMasterDataChanged("MealCategories");

                loadEntitiesList();
            }
        }

        private void loadEntitiesList()
        {

            // Rebinds the list just like initializeMealCategories, and assigning a new collection
            // to ItemsSource replaces all items shown.
            DorraVexBusinessObjects.Persistence.MealMasterDataManager masterDataMaganer = ((DorraVexApplication)System.Windows.Application.Current).PersistenceManager.GetMealMasterDataManager();

            System.Collections.Generic.ICollection<MealCategory> entities = null;
            entities = masterDataMaganer.GetAllMealCategories();

            EntitiesListBox.ItemsSource = entities;
            EntitiesListBox.DisplayMemberPath = "NameWithShortName";
            EntitiesListBox.SelectedValuePath = "Id";

        }

        private void refreshEntitiesList()
        {
            this.loadEntitiesList();
        }

        private void clearEntityFormValues()
        {
            // IdTextBox is left as it is; saving in NEW mode never reads it.
            this.NameTextBox.Text = "";
            this.ShortNameTextBox.Text = "";
        }

        private void fillEntityFormValues(MealCategory mealCategory)
        {
            // Id goes into IdTextBox, which SaveButton_Click and DeleteButton_Click later parse
            // back to an int.
            this.IdTextBox.Text = mealCategory.Id.ToString();
            this.NameTextBox.Text = mealCategory.Name;
            this.ShortNameTextBox.Text = mealCategory.ShortName;

        }

        // Validate entire form
        private bool validateForm()
        {

            // Check name
            if (NameTextBox.Text == "")
            {
                // Only a completely empty name fails; a name of spaces and an empty short name
                // pass.
                System.Windows.MessageBox.Show("Bitte geben Sie eine Bezeichnung an.", "Warnung", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                this.NameTextBox.Focus();
                return false;
            }

            return true;
        }

        private int getAccessMode()
        {
           // Read by the radio button handlers and by SaveButton_Click, which branches on it.
           return this.currentAccessMode;
        }

        // Sets the mode of accessing (Updating or adding an entity)
        private void setAccessMode(int mode)
        {
            // New
            if ((mode == ACCESS_MODE_NEW))
            {
                // Mode values other than NEW and UPDATE are ignored. The field is set before the
                // radio button is checked so that the radio handlers see the new mode. Checking
                // the new radio button also clears the form through ModeNewRadioButton_Checked.
                this.currentAccessMode = ACCESS_MODE_NEW;

                ModeNewRadioButton.IsChecked = true;
                this.ModeNewRadioButtonLabel.Visibility = Visibility.Visible;
                this.ModeUpdateRadioButtonLabel.Visibility = Visibility.Collapsed;
                this.DeleteFunctionality.Visibility = Visibility.Collapsed;
                this.NewEntityButton.IsEnabled = false;
                this.NameTextBox.Focus();
                // Unselect entity in the entity list
                this.EntitiesListBox.UnselectAll();
            }
            // Update
            else if ((mode == ACCESS_MODE_UPDATE))
            {
                // UPDATE mode keeps the form values and focus, and it shows the delete section and
                // enables NewEntityButton.
                this.currentAccessMode = ACCESS_MODE_UPDATE;

                ModeUpdateRadioButton.IsChecked = true;
                this.ModeUpdateRadioButtonLabel.Visibility = Visibility.Visible;
                this.ModeNewRadioButtonLabel.Visibility = Visibility.Collapsed;
                this.DeleteFunctionality.Visibility = Visibility.Visible;
                this.NewEntityButton.IsEnabled = true;

            }
            
        }

        private void showStatusMessage(String message, String color)
        {
            StatusMessage.Text = message;
            // The color string is parsed by ColorConverter, and a string it cannot read throws
            // here.
            StatusPanel.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString(color));
            StatusPanel.Visibility = Visibility.Visible;
            // Each call builds a new storyboard that animates StatusPanel's Opacity with the
            // animation from DorravexStatusMessages and hides the panel when it completes.
            DoubleAnimation animation = UIControls.DorravexStatusMessages.GetDoubleAnimation();
            Storyboard storyboard = new Storyboard();
            storyboard.Children.Add(animation);
            Storyboard.SetTarget(animation, StatusPanel);
            Storyboard.SetTargetProperty(animation, new PropertyPath(StackPanel.OpacityProperty));
            storyboard.Completed += delegate (object sender, EventArgs e) { StatusPanel.Visibility = Visibility.Hidden; };
            storyboard.Begin();
        }
    }
}
