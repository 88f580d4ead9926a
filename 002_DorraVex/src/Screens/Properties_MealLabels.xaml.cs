/*
 * Runs the meal label admin screen, a WPF control with a list of existing labels and one form used
 * both to add a label and to change the selected one. currentAccessMode holds which of the two the
 * form is in, and setAccessMode is the only code that changes it. Selecting a list entry loads
 * that label into the form, and SaveButton_Click validates the form before it writes anything. It
 * then rejects a name already held by another label and saves inside a transaction. Deleting a
 * label also deletes its meals in the same transaction, and results are shown in a status panel
 * that fades out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using DorraVexBusinessObjects.Domain;
using DorraVexBusinessObjects.Persistence;
using System.Globalization;
using DorraVex.UIControls;

namespace DorraVex.Screens
{
    /// <summary>
    /// Interaction logic for PropertiesMealLabels.xaml
    /// </summary>
    public partial class PropertiesMealLabels : UserControl
    {
        #region ACCESS MODES

        /// <summary>
        /// Modes for the access mode of this view.
        /// </summary>
        int ACCESS_MODE_NEW = 0;
        /// <summary>
        /// Access mode values. currentAccessMode starts at the undefined value and leaves it on the
        /// first setAccessMode call. No code here sets it back to undefined.
        /// </summary>
        int ACCESS_MODE_UPDATE = 1;
        int ACCESS_MODE_UNDEFINED = -1;
        /// <summary>
        /// Only setAccessMode assigns this field, and only with NEW or UPDATE. The undefined state
        /// therefore exists only before the first call.
        /// </summary>
        int currentAccessMode = -1;

        #endregion

        /// <summary>
        /// UserControl_Loaded does its one-time setup only while this is false. The end of that
        /// setup sets it true, and so does the end of refreshMasterData.
        /// </summary>
        bool layoutIsUpToDate = false;

        /// <summary>
        /// Writes this instance into the application object's PropertiesMealLabels property. A
        /// later construction replaces the instance held there.
        /// </summary>
        public PropertiesMealLabels()
        {
            InitializeComponent();

            ((DorraVexApplication)Application.Current).PropertiesMealLabels = this;
        }

        /// <summary>
        /// part selects which combo boxes are reloaded. null reloads both, "MealTypes" reloads only
        /// the meal types and "MealCategories" reloads only the categories. Any other string
        /// reloads nothing but still sets the flag true on exit. The meal label list is not touched
        /// here.
        /// </summary>
        public void refreshMasterData(string part)
        {
            // Reload combo boxes
            layoutIsUpToDate = false;

            PersistenceManager pm = ((DorraVexApplication)Application.Current).PersistenceManager;

            // Update Mealtypes
            if (part == null || part == "MealTypes")
            {
                initializeMealTypes(pm);
            }

            // Update meal categories
            if (part == null || part == "MealCategories")
            {
                initializeMealCategories(pm);
            }

            layoutIsUpToDate = true;
        }


        /// <summary>
        /// Initialize the list of meal labels.
        /// </summary>
        /// <param name="pm">current peristance manager</param>
        private void initializeMealLabels(PersistenceManager pm)
        {
            // Binds the list to whatever collection the manager returns. SelectedValuePath is
            // "Id", so SelectedValue is the label's int Id, which EntitiesListBox_SelectionChanged
            // casts and looks up.
            ICollection<MealLabel> mealLabels = pm.GetMealMasterDataManager().GetAllMealLabels();
            this.EntitiesListBox.ItemsSource = mealLabels;
            this.EntitiesListBox.DisplayMemberPath = "Name";
            this.EntitiesListBox.SelectedValuePath = "Id";
        }


        /// <summary>
        /// Initialize the mealtypes combo box.
        /// </summary>
        /// <param name="pm">current peristance manager</param>
        private void initializeMealTypes(PersistenceManager pm)
        {
            // SelectedValue becomes the MealType Id. SaveButton_Click casts it to int and resolves
            // it through pm.Get.
            ICollection<MealType> mealTypes = pm.GetMealMasterDataManager().GetAllMealTypes();
            this.MealTypeComboBox.ItemsSource = mealTypes;
            this.MealTypeComboBox.DisplayMemberPath = "Name";
            this.MealTypeComboBox.SelectedValuePath = "Id";
        }


        /// <summary>
        /// Initialize the mealcategories combo box.
        /// </summary>
        /// <param name="pm">current peristance manager</param>
        private void initializeMealCategories(PersistenceManager pm)
        {
            // The cast below requires GetAllMealCategories to return a List<MealCategory>. Any
            // other collection type would throw InvalidCastException there.
            ICollection<MealCategory> mealCategories = pm.GetMealMasterDataManager().GetAllMealCategories();

            //Fake "none" mealCategories
            MealCategory noCategory = new MealCategory();
            // An unsaved entry with Id 0 is placed at index 0 as the "none" choice. Its
            // SelectedValue is 0, not null, so validateForm accepts it. Both clearEntityFormValues
            // and fillEntityFormValues select index 0 to mean no category.
            noCategory.Id = 0;
            noCategory.Name = "- KEINE -";
            ((List<MealCategory>)mealCategories).Insert(0, noCategory);

            this.MealCategoryComboBox.ItemsSource = mealCategories;
            this.MealCategoryComboBox.DisplayMemberPath = "Name";
            this.MealCategoryComboBox.SelectedValuePath = "Id";
        }


        /// <summary>
        /// Invoked when the control was loaded.
        /// </summary>
        /// <param name="sender">event sender</param>
        /// <param name="e">event arguments</param>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded can be raised more than once for the same control. The flag keeps a later
            // Loaded from resetting the list, the mode and the form values.
            if (!layoutIsUpToDate)
            {
                // Get the persistance manager
                PersistenceManager pm = ((DorraVexApplication)Application.Current).PersistenceManager;

                // Initialize the table data
                this.initializeMealLabels(pm);
                // Both combo boxes must be filled before setAccessMode and any form filling,
                // because those select entries by index or Id.
                this.initializeMealTypes(pm);
                this.initializeMealCategories(pm);

                // Enable "new entity" mode per default
                this.setAccessMode(ACCESS_MODE_NEW);

                // Fill the fields with default values
                this.ComponentsTextBox.Text = ((DorraVexApplication)Application.Current).MIN_MEAL_COMPONENTS_COUNT.ToString();

                // These defaults are written after setAccessMode(NEW), so they are the values the
                // user sees first.
                this.PositionTextBox.Text = "0";
                this.DefaultCountPortionSize1TextBox.Text = "0";
                this.DefaultCountPortionSize2TextBox.Text = "0";

                layoutIsUpToDate = true;
            }
        }


        #region Controls Event Handlers

        /// <summary>
        /// Invoked when an element in the list of meal labels is selected.
        /// </summary>
        /// <param name="sender">event sender</param>
        /// <param name="e">event arguments</param>
        private void EntitiesListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Also raised when setAccessMode(NEW) calls UnselectAll and when the list's
            // ItemsSource is replaced. SelectedValue is then null and nothing happens.
            PersistenceManager pm = ((DorraVexApplication)Application.Current).PersistenceManager;

            if (this.EntitiesListBox.SelectedValue != null)
            {
                // The mode is switched before the form is filled. setAccessMode stores UPDATE
                // before it checks the update radio button, so ModeNewRadioButton_Unchecked sees a
                // defined mode and does not switch back to NEW.
                this.setAccessMode(ACCESS_MODE_UPDATE);

                // Reloads the label by its Id from the persistence manager rather than using the
                // list item. The form then shows the values the manager currently returns.
                MealLabel mealLabel = (MealLabel)pm.Get(typeof(MealLabel), (int)this.EntitiesListBox.SelectedValue);
                this.fillEntityFormValues(mealLabel);
            }
        }


        /// <summary>
        /// Invoked when the update mode radio button was checked.
        /// </summary>
        /// <param name="sender">event sender</param>
        /// <param name="e">event arguments</param>
        private void ModeUpdateRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            // Guards against the handler running while the label field is not yet assigned.
            if (this.ModeInformationLabel != null)
            {
                string info = "In der Liste ändern";
                this.ModeInformationLabel.Content = info;
            }
        }


        /// <summary>
        /// Invoked when the new mode radio button was unchecked.
        /// </summary>
        /// <param name="sender">event sender</param>
        /// <param name="e">event arguments</param>
        private void ModeNewRadioButton_Unchecked(object sender, RoutedEventArgs e)
        {
            // Restores NEW only after the control is loaded and while no mode has been set yet.
            // Once setAccessMode has run, the mode is never undefined again and this does nothing.
            if (IsLoaded && this.getAccessMode() == ACCESS_MODE_UNDEFINED)
            {
                this.setAccessMode(this.ACCESS_MODE_NEW);
            }
        }


        /// <summary>
        /// Invoked when the new mode radio button was checked.
        /// </summary>
        /// <param name="sender">event sender</param>
        /// <param name="e">event arguments</param>
        private void ModeNewRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            // Checking the new-mode radio button also clears the form, so a click on
            // NewEntityButton leaves an empty form. IdTextBox is not cleared.
            if (this.ModeInformationLabel != null)
            {
                string info = "Zur Liste hinzufügen";
                this.ModeInformationLabel.Content = info;
                this.clearEntityFormValues();
            }
        }


        /// <summary>
        /// Invoked when the save button was clicked.
        /// </summary>
        /// <param name="sender">event sender</param>
        /// <param name="e">event arguments</param>
        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            // Validate the form
            if (!this.validateForm())
            {
                // A failed validation has already shown its own warning and focused the field, so
                // nothing is saved.
                return;
            }
            // Execution continues after this message. With an undefined mode neither save branch
            // below matches.
            if (this.getAccessMode() == ACCESS_MODE_UNDEFINED)
            {
                MessageBox.Show("Access mode is undefined...");
            }

            // Control variables
            bool mealLabelNamePositionChanged = false;
            // Both flags are read after the try/catch. They decide whether the list is reloaded,
            // whether other screens are notified and whether the form is cleared.
            bool mealLabelSaved = false;

            // Get the persistance manager
            PersistenceManager pm = ((DorraVexApplication)Application.Current).PersistenceManager;

            // Any exception inside, including from int.Parse or persistence calls, rolls back and
            // is shown in the catch below.
            try
            {
                // Prepare the entity to save or change
                MealLabel mealLabel = new MealLabel();

                mealLabel.Name = this.NameTextBox.Text;
                // validateForm has already rejected a null SelectedValue for both combo boxes.
                // With the "- KEINE -" category the Id passed to pm.Get is 0.
                mealLabel.MealType = (MealType)pm.Get(typeof(MealType), (int)this.MealTypeComboBox.SelectedValue);
                mealLabel.MealCategory = (MealCategory)pm.Get(typeof(MealCategory), (int)this.MealCategoryComboBox.SelectedValue);
                
                // An empty field leaves the property at MealLabel's default. validateForm already
                // rejects an empty components field, because an empty field leaves the checked
                // value at 0, which is below 1.
                if (this.ComponentsTextBox.Text != ""){
                    mealLabel.MealComponentsCount = int.Parse(this.ComponentsTextBox.Text);
                }
                // An empty position field passes validation and is skipped here.
                if (this.PositionTextBox.Text != "")
                {
                    mealLabel.OrderPosition = int.Parse(this.PositionTextBox.Text);
                }
                // Empty count fields pass validation as 0 and are skipped here.
                if (this.DefaultCountPortionSize1TextBox.Text != "")
                {
                    mealLabel.DefaultCountPortionSize1 = int.Parse(this.DefaultCountPortionSize1TextBox.Text);
                }
                if (this.DefaultCountPortionSize2TextBox.Text != "")
                {
                    mealLabel.DefaultCountPortionSize2 = int.Parse(this.DefaultCountPortionSize2TextBox.Text);
                }

                // Prices are parsed with de-DE rules, so "3,50" becomes 3.5 and "1.234,56" becomes
                // 1234.56. If parsing failed, the out value would be 0, but validateForm has
                // already rejected unparsable prices.
                float defaultSalesPricePG1PortionSize1 = 0;
                float.TryParse(this.DefaultSalesPricePG1PortionSize1TextBox.Text,
                               NumberStyles.Any,
                               CultureInfo.CreateSpecificCulture("de-DE"),
                               out defaultSalesPricePG1PortionSize1);
                mealLabel.DefaultSalesPricePG1PortionSize1 = defaultSalesPricePG1PortionSize1;

                float defaultSalesPricePG1PortionSize2 = 0;
                float.TryParse(this.DefaultSalesPricePG1PortionSize2TextBox.Text,
                               NumberStyles.Any,
                               CultureInfo.CreateSpecificCulture("de-DE"),
                               out defaultSalesPricePG1PortionSize2);
                mealLabel.DefaultSalesPricePG1PortionSize2 = defaultSalesPricePG1PortionSize2;

                float defaultSalesPricePG2PortionSize1 = 0;
                float.TryParse(this.DefaultSalesPricePG2PortionSize1TextBox.Text,
                               NumberStyles.Any,
                               CultureInfo.CreateSpecificCulture("de-DE"),
                               out defaultSalesPricePG2PortionSize1);
                mealLabel.DefaultSalesPricePG2PortionSize1 = defaultSalesPricePG2PortionSize1;

                float defaultSalesPricePG2PortionSize2 = 0;
                float.TryParse(this.DefaultSalesPricePG2PortionSize2TextBox.Text,
                               NumberStyles.Any,
                               CultureInfo.CreateSpecificCulture("de-DE"),
                               out defaultSalesPricePG2PortionSize2);
                mealLabel.DefaultSalesPricePG2PortionSize2 = defaultSalesPricePG2PortionSize2;

                // The checkbox state is stored as an int flag, 1 for checked and 0 otherwise.
                mealLabel.IsActiveForTotalMealSum = (this.IsActiveForTotalMealSumCheckbox.IsChecked.Value) ? 1 : 0;


                // Looks up any label with the same name before the transaction. The branches below
                // use it to detect name clashes.
                MealLabel alreadyExistingMealLabel = pm.GetMealMasterDataManager().GetMealLabelByName(mealLabel.Name);

                pm.Clear();
                pm.BeginTransaction();

                // Save the changes
                if (this.getAccessMode() == ACCESS_MODE_NEW)
                {
                    // need to check if it is a new name
                    if (alreadyExistingMealLabel == null)
                    {
                        // In new mode a name clash is the only reason to refuse the save.
                        pm.Save(mealLabel);
                        mealLabelSaved = true;
                    }
                    else
                    {
                        // Rolling back and returning skips the list reload and the form clearing,
                        // so the user's input stays in the form.
                        MessageBox.Show("Es ist bereits eine Menülinie mit der Bezeichnung '" + mealLabel.Name + "' vorhanden.", "Warnung", MessageBoxButton.OK, MessageBoxImage.Warning);
                        pm.RollbackTransaction();
                        return;
                    }
                }
                else if (this.getAccessMode() == ACCESS_MODE_UPDATE)
                {
                    // need to check if it is a new name
                    mealLabel.Id = int.Parse(this.IdTextBox.Text);
                    // Update mode edits the stored entity, not the one built from the form. The
                    // form entity only carries the new values and the Id from IdTextBox.
                    MealLabel mealLabelToEdit = (MealLabel)pm.Get(typeof(MealLabel), mealLabel.Id);

                    // datamode needed to determin what data is changed
                    if (mealLabelToEdit.Name != mealLabel.Name)
                    {
                        // Only a change of name or position sets this flag. Other field changes do
                        // not reload the list or notify other screens.
                        mealLabelNamePositionChanged = true;
                    }
                    // OrderPosition is compared with the form value, which stays at MealLabel's
                    // default when the position field is empty.
                    if (mealLabelToEdit.OrderPosition != mealLabel.OrderPosition)
                    {
                        mealLabelNamePositionChanged = true;
                    }

                    // Copies every editable field from the form entity onto the loaded entity,
                    // which is then passed to pm.Update.
                    mealLabelToEdit.Name = mealLabel.Name;
                    mealLabelToEdit.MealType = mealLabel.MealType;
                    mealLabelToEdit.MealCategory = mealLabel.MealCategory;
                    mealLabelToEdit.MealComponentsCount = mealLabel.MealComponentsCount;
                    mealLabelToEdit.OrderPosition = mealLabel.OrderPosition;
                    mealLabelToEdit.DefaultCountPortionSize1 = mealLabel.DefaultCountPortionSize1;
                    mealLabelToEdit.DefaultCountPortionSize2 = mealLabel.DefaultCountPortionSize2;

                    mealLabelToEdit.DefaultSalesPricePG1PortionSize1 = mealLabel.DefaultSalesPricePG1PortionSize1;
                    mealLabelToEdit.DefaultSalesPricePG1PortionSize2 = mealLabel.DefaultSalesPricePG1PortionSize2;
                    mealLabelToEdit.DefaultSalesPricePG2PortionSize1 = mealLabel.DefaultSalesPricePG2PortionSize1;
                    mealLabelToEdit.DefaultSalesPricePG2PortionSize2 = mealLabel.DefaultSalesPricePG2PortionSize2;

                    mealLabelToEdit.IsActiveForTotalMealSum = mealLabel.IsActiveForTotalMealSum;
                    

                    // A second Clear happens after the loaded entity has been changed and before
                    // pm.Update is called with it.
                    pm.Clear();

                    // Ids from IdTextBox that are 0 or negative are reported as not found.
                    if (mealLabel.Id > 0)
                    {
                        // A name clash is accepted when the clashing label is the one being
                        // edited. For example, if label Id 5 keeps its name, the lookup returns Id
                        // 5 and the update proceeds. If the new name belongs to Id 7, the update
                        // is refused.
                        if (alreadyExistingMealLabel == null || alreadyExistingMealLabel.Id == mealLabel.Id)
                        {
                            pm.Update(mealLabelToEdit);
                            mealLabelSaved = true;
                        }
                        else
                        {
                            // Rolls back and returns, so no flags take effect and the form keeps
                            // the edited values.
                            MessageBox.Show("Es ist bereits eine andere Menülinie mit der Bezeichnung '" + mealLabel.Name + "' vorhanden. Die Änderung könnte nicht durchgeführt werden.", "Warnung", MessageBoxButton.OK, MessageBoxImage.Warning);
                            pm.RollbackTransaction();
                            return;
                        }
                    }
                    else
                    {
                        MessageBox.Show("Die Menülinie mit der Id '" + mealLabel.Id.ToString() + "' konnte nicht gefunden werden.", "Warnung", MessageBoxButton.OK, MessageBoxImage.Warning);
                        pm.RollbackTransaction();
                        return;
                    }
                }

                // Commit runs only after one of the mode branches stored its entity. Every
                // rejection path has already rolled back and returned.
                pm.CommitTransaction();

                // notification message
                this.showStatusMessage(@"Speichern erfolgreich", DorravexStatusMessages.SUCCESS);
            }
            catch (Exception ex)
            {
                // The error is shown to the user, not thrown again. Flags that were already set
                // before the exception are still read below.
                pm.RollbackTransaction();
                MessageBox.Show("Beim Speichern ist ein Fehler aufgetreten: " + ex.Message, "Warnung", MessageBoxButton.OK, MessageBoxImage.Warning);
            }

            /*
             * Reload list after add
             */
            if (mealLabelNamePositionChanged
                 || (mealLabelSaved && this.getAccessMode() == ACCESS_MODE_NEW))
                {
                    // Reloads the list and tells the application that "MealLabels" data changed.
                    // This happens after a new label is added, or after an edit that changed its
                    // name or position.
                    this.refreshEntitiesList();
                    ((DorraVexApplication)Application.Current).notifyArticleMasterDataChanged("MealLabels");
                }

            // Only a successful add clears the form. After an update the edited values stay
            // visible.
            if (mealLabelSaved && this.getAccessMode() == ACCESS_MODE_NEW)
            {
                this.clearEntityFormValues();
            }
        }


        /// <summary>
        /// Invoked when the new entity button was clicked.
        /// </summary>
        /// <param name="sender">event sender</param>
        /// <param name="e">event arguments</param>
        private void NewEntityButton_Click(object sender, RoutedEventArgs e)
        {
            // Checking the new-mode radio button inside setAccessMode clears the form, and
            // UnselectAll removes the list selection.
            this.setAccessMode(ACCESS_MODE_NEW);
        }


        /// <summary>
        /// Invoked when the delete button was clicked.
        /// </summary>
        /// <param name="sender">event sender</param>
        /// <param name="e">event arguments</param>
        private void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            // The delete controls are visible only in update mode, where IdTextBox has been filled
            // from a selected label.
            if (this.IdTextBox.Text != null)
            {
                string question = "Soll die ausgewählte Menülinie wirklich gelöscht werden? Bei diesem Vorgang werden ebenfalls auch alle Einträge für diese Menüline in Speiseplänen gelöscht.";
                if (MessageBox.Show(question, "Löschen bestätigen", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    // int.Parse runs outside the try block below.
                    int id = int.Parse(this.IdTextBox.Text);

                    PersistenceManager pm = ((DorraVexApplication)Application.Current).PersistenceManager;
                    // One transaction covers deleting the label's meals and the label itself, so a
                    // failure rolls back all of them together.
                    pm.BeginTransaction();

                    try
                    {
                        // Delete mealLabel
                        MealLabel mealLabel = (MealLabel)pm.Get(typeof(MealLabel), id);

                        // Delete MealEntries
                        ICollection<Meal> mealEntries = pm.GetMealMasterDataManager().GetAllMeals(mealLabel);
                        // Each meal is removed through the meal manager, passing the same
                        // persistence manager. The loop steps through the collection by index with
                        // ElementAt.
                        for (int i = 0; i < mealEntries.Count; ++i)
                        {
                            pm.GetMealMasterDataManager().DeleteMeal(mealEntries.ElementAt(i), pm);
                        }

                        // The label is deleted only after all of its meals have been deleted.
                        pm.Delete(mealLabel);

                        pm.CommitTransaction();
                        // Clear runs only after a successful commit.
                        pm.Clear();

                        this.showStatusMessage(@"Löschen erfolgreich", DorravexStatusMessages.SUCCESS);
                    }
                    catch (Exception ex)
                    {
                        // After a rollback the code still switches to new mode, reloads the list
                        // and sends the change notification.
                        pm.RollbackTransaction();
                        MessageBox.Show("Beim Löschen der Menülinie ist ein Fehler aufgetreten: " + ex.Message, "Fehler", MessageBoxButton.OK, MessageBoxImage.Error);
                    }


                    // After deletion switch to create mode again
                    this.setAccessMode(ACCESS_MODE_NEW);

                    // Reload entity list
                    this.loadEntitiesList();
                    ((DorraVexApplication)Application.Current).notifyArticleMasterDataChanged("MealLabels");
                }
            }
            else
            {
                
                // Shown when IdTextBox.Text is null.
                MessageBox.Show("Es wurde keine Menülinie ausgewählt.", "Warnung", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }
        #endregion


        #region Private helper methods

        /// <summary>
        /// Invokes a reload of the displayed meal labels.
        /// </summary>
        private void loadEntitiesList()
        {
            // Uses the application's persistence manager directly and binds the list the same way
            // as initializeMealLabels. Replacing ItemsSource raises SelectionChanged, which
            // ignores a null selection.
            MealMasterDataManager masterDataManager = ((DorraVexApplication)Application.Current).PersistenceManager.GetMealMasterDataManager();
            ICollection<MealLabel> resultList = null;

            resultList = masterDataManager.GetAllMealLabels();

            this.EntitiesListBox.ItemsSource = resultList;
            this.EntitiesListBox.DisplayMemberPath = "Name";
            this.EntitiesListBox.SelectedValuePath = "Id";
        }


        /// <summary>
        /// Delegates to loadEntitiesList and is what SaveButton_Click calls after a save.
        /// </summary>
        private void refreshEntitiesList()
        {
            this.loadEntitiesList();
        }


        /// <summary>
        /// Clears the entity form.
        /// </summary>
        private void clearEntityFormValues()
        {
            // Resets the form to the same defaults as the first load. Prices are also set to
            // "0,00" in German notation so they pass validateForm.
            this.NameTextBox.Text = "";
            // Index -1 leaves no meal type selected, so validateForm makes the user choose one.
            this.MealTypeComboBox.SelectedIndex = -1;
            // Index 0 is the "- KEINE -" entry inserted by initializeMealCategories.
            this.MealCategoryComboBox.SelectedIndex = 0;
            this.ComponentsTextBox.Text = ((DorraVexApplication)Application.Current).MIN_MEAL_COMPONENTS_COUNT.ToString();
            this.PositionTextBox.Text = "0";
            this.DefaultCountPortionSize1TextBox.Text = "0";
            this.DefaultCountPortionSize2TextBox.Text = "0";
            this.DefaultSalesPricePG1PortionSize1TextBox.Text = "0,00";
            this.DefaultSalesPricePG1PortionSize2TextBox.Text = "0,00";
            this.DefaultSalesPricePG2PortionSize1TextBox.Text = "0,00";
            this.DefaultSalesPricePG2PortionSize2TextBox.Text = "0,00";
            this.IsActiveForTotalMealSumCheckbox.IsChecked = true;
        }


        /// <summary>
        /// Fills the entity form with data.
        /// </summary>
        /// <param name="mealLabel">mealLabel</param>
        private void fillEntityFormValues(MealLabel mealLabel)
        {
            // IdTextBox is only written here. SaveButton_Click in update mode and
            // DeleteButton_Click read the Id back from it.
            this.IdTextBox.Text = mealLabel.Id.ToString();
            this.NameTextBox.Text = mealLabel.Name;
            // Selects the type by Id. MealType is read without a null check.
            this.MealTypeComboBox.SelectedValue = mealLabel.MealType.Id;
            // A label without a category shows the "- KEINE -" entry at index 0.
            if (mealLabel.MealCategory != null)
            {
                this.MealCategoryComboBox.SelectedValue = mealLabel.MealCategory.Id;
            }
            else
            {
                this.MealCategoryComboBox.SelectedIndex = 0;
            }
            this.ComponentsTextBox.Text = mealLabel.MealComponentsCount.ToString();
            this.PositionTextBox.Text = mealLabel.OrderPosition.ToString();
            this.DefaultCountPortionSize1TextBox.Text = mealLabel.DefaultCountPortionSize1.ToString();
            this.DefaultCountPortionSize2TextBox.Text = mealLabel.DefaultCountPortionSize2.ToString();
            // The format's "." becomes the German decimal comma under de-DE, so validateForm and
            // SaveButton_Click can parse the text back with de-DE rules.
            this.DefaultSalesPricePG1PortionSize1TextBox.Text = mealLabel.DefaultSalesPricePG1PortionSize1.ToString("0.0,0", CultureInfo.GetCultureInfo("de-DE").NumberFormat);
            this.DefaultSalesPricePG1PortionSize2TextBox.Text = mealLabel.DefaultSalesPricePG1PortionSize2.ToString("0.0,0", CultureInfo.GetCultureInfo("de-DE").NumberFormat);
            this.DefaultSalesPricePG2PortionSize1TextBox.Text = mealLabel.DefaultSalesPricePG2PortionSize1.ToString("0.0,0", CultureInfo.GetCultureInfo("de-DE").NumberFormat);
            this.DefaultSalesPricePG2PortionSize2TextBox.Text = mealLabel.DefaultSalesPricePG2PortionSize2.ToString("0.0,0", CultureInfo.GetCultureInfo("de-DE").NumberFormat);
            // Only the stored value 1 checks the box. Any other value leaves it unchecked.
            this.IsActiveForTotalMealSumCheckbox.IsChecked = (mealLabel.IsActiveForTotalMealSum == 1);
        }


        /// <summary>
        /// Validates the form.
        /// </summary>
        /// <returns>true if form is valid, false otherwise.</returns>
        private bool validateForm()
        {
            // Checks run in form order. The first failure shows a warning, focuses that field and
            // returns false, so only one problem is reported per save. Only an exactly empty name
            // fails; a name made only of spaces passes.
            if (this.NameTextBox.Text == "")
            {
                MessageBox.Show("Bitte geben Sie eine Bezeichnung an.", "Warnung", MessageBoxButton.OK, MessageBoxImage.Warning);
                this.NameTextBox.Focus();
                return false;
            }

            // Check if meal was selected
            if (this.MealTypeComboBox.SelectedValue == null)
            {
                // validateForm does not confirm that the selected Id exists in storage.
                MessageBox.Show("Bitte wählen Sie eine Mahlzeit aus.", "Warnung", MessageBoxButton.OK, MessageBoxImage.Warning);
                this.MealTypeComboBox.Focus();
                return false;
            }

            // Check if meal category was selected
            if (this.MealCategoryComboBox.SelectedValue == null)
            {
                // Normally the category box holds at least the "- KEINE -" entry. It is null only
                // when nothing is selected.
                MessageBox.Show("Bitte wählen Sie eine Menügruppe aus.", "Warnung", MessageBoxButton.OK, MessageBoxImage.Warning);
                this.MealCategoryComboBox.Focus();
                return false;
            }

            // Check if the position is an integer
            int orderPositionVal = 0;
            // The position may be empty or any integer that parses under de-DE with
            // NumberStyles.Any. There is no range check.
            if (this.PositionTextBox.Text != "" &&
                !int.TryParse(this.PositionTextBox.Text,
                     NumberStyles.Any,
                     CultureInfo.CreateSpecificCulture("de-DE"),
                     out orderPositionVal))
            {
                MessageBox.Show("Bitte geben Sie einen korrekten Wert für Position ein (Ganzzahl).", "Warnung", MessageBoxButton.OK, MessageBoxImage.Warning);
                this.PositionTextBox.Focus();
                return false;
            }

            // Check if the components is an integer
            int componentsVal = 0;
            // && binds tighter than ||, so the range test applies even when the text is empty. For
            // example, "" leaves componentsVal 0, which fails 0 < 1; "12" parses but fails 12 >
            // 10; "abc" fails to parse. Only 1 to 10 passes.
            if (this.ComponentsTextBox.Text != "" &&
                !int.TryParse(this.ComponentsTextBox.Text,
                     NumberStyles.Any,
                     CultureInfo.CreateSpecificCulture("de-DE"),
                     out componentsVal) || componentsVal < 1 || componentsVal > 10)
            {
                MessageBox.Show("Bitte geben Sie einen korrekten Wert für Komponenten ein (Ganzzahl zwischen 1 und 10).", "Warnung", MessageBoxButton.OK, MessageBoxImage.Warning);
                this.ComponentsTextBox.Focus();
                return false;
            }
            
            // Check if the DefaultCountPortionSize1 is an integer between 0 and 1000000
            int amountPS1int = 0;
            // Same precedence as above. An empty field leaves 0, which passes the 0 to 1000000
            // range check. "-3" fails the lower bound and "2000000" fails the upper bound.
            if (this.DefaultCountPortionSize1TextBox.Text != "" &&
                !int.TryParse(this.DefaultCountPortionSize1TextBox.Text,
                     NumberStyles.Any,
                     CultureInfo.CreateSpecificCulture("de-DE"),
                     out amountPS1int) || amountPS1int < 0 || amountPS1int > 1000000)
            {
                MessageBox.Show("Bitte geben Sie einen korrekten Wert für die Anzahl der Portionen (Groß) ein (Ganzzahl).", "Warnung", MessageBoxButton.OK, MessageBoxImage.Warning);
                this.DefaultCountPortionSize1TextBox.Focus();
                return false;
            }

            // Check if the DefaultCountPortionSize2 is an integer between 0 and 1000000
            int amountPS2int = 0;
            // Same rule for the second portion size. An empty field passes as 0.
            if (this.DefaultCountPortionSize2TextBox.Text != "" &&
                !int.TryParse(this.DefaultCountPortionSize2TextBox.Text,
                     NumberStyles.Any,
                     CultureInfo.CreateSpecificCulture("de-DE"),
                     out amountPS2int) || amountPS2int < 0 || amountPS2int > 1000000)
            {
                MessageBox.Show("Bitte geben Sie einen korrekten Wert für die Anzahl der Portionen (Klein) ein (Ganzzahl).", "Warnung", MessageBoxButton.OK, MessageBoxImage.Warning);
                this.DefaultCountPortionSize2TextBox.Focus();
                return false;
            }

            // Check if DefaultSalesPricePG1PortionSize1 is a number
            float vsPriceint = 0;
            // Prices have no range check but must parse. An empty field fails, because TryParse
            // returns false for an empty string.
            if (!float.TryParse(this.DefaultSalesPricePG1PortionSize1TextBox.Text,
                                NumberStyles.Any,
                                CultureInfo.CreateSpecificCulture("de-DE"),
                                out vsPriceint))
            {
                MessageBox.Show("Bitte geben Sie korrekten Verkaufpreis für PG1 groß an.", "Warnung", MessageBoxButton.OK, MessageBoxImage.Warning);
                this.DefaultSalesPricePG1PortionSize1TextBox.Focus();
                return false;
            }

            // Check if DefaultSalesPricePG1PortionSize2 is a number
            vsPriceint = 0;
            // Reuses the same variable, which is reset to 0 before each price check.
            if (!float.TryParse(this.DefaultSalesPricePG1PortionSize2TextBox.Text,
                                NumberStyles.Any,
                                CultureInfo.CreateSpecificCulture("de-DE"),
                                out vsPriceint))
            {
                MessageBox.Show("Bitte geben Sie korrekten Verkaufpreis für PG1 klein an.", "Warnung", MessageBoxButton.OK, MessageBoxImage.Warning);
                this.DefaultSalesPricePG1PortionSize2TextBox.Focus();
                return false;
            }

            // Check if DefaultSalesPricePG2PortionSize1 is a number
            vsPriceint = 0;
            // The same de-DE parsing rules apply as for the first price group.
            if (!float.TryParse(this.DefaultSalesPricePG2PortionSize1TextBox.Text,
                                NumberStyles.Any,
                                CultureInfo.CreateSpecificCulture("de-DE"),
                                out vsPriceint))
            {
                MessageBox.Show("Bitte geben Sie korrekten Verkaufpreis für PG2 groß an.", "Warnung", MessageBoxButton.OK, MessageBoxImage.Warning);
                this.DefaultSalesPricePG2PortionSize1TextBox.Focus();
                return false;
            }

            // Check if DefaultSalesPricePG2PortionSize2 is a number
            vsPriceint = 0;
            // The last check. If it passes, every field has been accepted.
            if (!float.TryParse(this.DefaultSalesPricePG2PortionSize2TextBox.Text,
                                NumberStyles.Any,
                                CultureInfo.CreateSpecificCulture("de-DE"),
                                out vsPriceint))
            {
                MessageBox.Show("Bitte geben Sie korrekten Verkaufpreis für PG2 klein an.", "Warnung", MessageBoxButton.OK, MessageBoxImage.Warning);
                this.DefaultSalesPricePG2PortionSize2TextBox.Focus();
                return false;
            }
            

            // Everything is fine
            return true;
        }


        /// <summary>
        /// returns the access mode of this view.
        /// both forms (new and existing entity) are initialized on loading.
        /// </summary>
        /// <returns></returns>
        private int getAccessMode()
        {
            // Returns -1 until setAccessMode has been called once.
            return currentAccessMode;
        }


        /// <summary>
        /// Sets the new access mode of this view.
        /// depending on the mode the suitable form is enabled.
        /// the other one is disabled.
        /// </summary>
        /// <param name="mode">access mode</param>
        private void setAccessMode(int mode)
        {
            // Any mode value other than NEW or UPDATE is ignored and leaves the state unchanged.
            // In both branches the field is set before the radio button is checked, so the Checked
            // and Unchecked handlers see the new mode.
            if (mode == ACCESS_MODE_NEW)
            {
                currentAccessMode = ACCESS_MODE_NEW;

                // Checking this raises ModeNewRadioButton_Checked, which clears the form when the
                // button was not already checked.
                ModeNewRadioButton.IsChecked = true;
                ModeNewRadioButtonLabel.Visibility = Visibility.Visible;
                ModeUpdateRadioButtonLabel.Visibility = Visibility.Collapsed;

                // Hides the delete controls in new mode, so DeleteButton_Click is reachable only
                // for a selected label.
                DeleteFunctionality.Visibility = Visibility.Collapsed;
                NewEntityButton.IsEnabled = false;
                this.NameTextBox.Focus();

                // Clearing the list selection raises SelectionChanged with a null value, which
                // that handler ignores.
                this.EntitiesListBox.UnselectAll();
            }
            else if (mode == ACCESS_MODE_UPDATE)
            {
                currentAccessMode = ACCESS_MODE_UPDATE;

                // Raises ModeUpdateRadioButton_Checked, which sets the mode text. This branch does
                // not clear the form.
                ModeUpdateRadioButton.IsChecked = true;
                ModeUpdateRadioButtonLabel.Visibility = Visibility.Visible;
                ModeNewRadioButtonLabel.Visibility = Visibility.Collapsed;

                // Shows the delete controls and enables NewEntityButton so the user can return to
                // new mode.
                DeleteFunctionality.Visibility = Visibility.Visible;
                NewEntityButton.IsEnabled = true;
            }
        }


        /// <summary>
        /// color must be a string that ColorConverter can parse. Otherwise ConvertFromString throws
        /// or returns null, and the Color cast fails.
        /// </summary>
        private void showStatusMessage(String message, String color)
        {
            // Set message
            StatusMessage.Text = message;
            // The panel is made visible before the fade starts, so each call shows the panel again
            // even if an earlier fade had hidden it.
            StatusPanel.Background = new System.Windows.Media.SolidColorBrush((Color)ColorConverter.ConvertFromString(color));
            // Show it
            StatusPanel.Visibility = Visibility.Visible;

            // Configure the animation to slowly disappear.
            DoubleAnimation da = DorravexStatusMessages.GetDoubleAnimation();
            // Create a storyboard to contain the animation. 
            Storyboard storyboard = new Storyboard
            {
                Children = { da }
            };
            // The animation from DorravexStatusMessages targets the panel's Opacity property.
            Storyboard.SetTarget(da, StatusPanel);
            Storyboard.SetTargetProperty(da, new PropertyPath(OpacityProperty));

            // When the storyboard finishes, the panel is hidden so it no longer takes part in the
            // layout as a visible element.
            storyboard.Completed += (object s, EventArgs e) =>
            {
                StatusPanel.Visibility = Visibility.Hidden;
            };

            // A new storyboard is created and started on every call.
            storyboard.Begin();
            
        }

        #endregion


    }
}
