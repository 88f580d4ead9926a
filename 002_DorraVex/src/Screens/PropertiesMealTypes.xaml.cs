/*
 * Code-behind for a WPF screen that lists meal types and edits one at a time in a form. On Loaded
 * it binds the list and the category combo box through the application's PersistenceManager and
 * enters new mode; picking a list entry switches to update mode and fills the form from the stored
 * entity. currentAccessMode, set only by setAccessMode, decides whether SaveButton_Click inserts a
 * new meal type or updates the selected one; both paths run inside a persistence transaction with
 * a check that names are unique. Deleting is refused while meal labels still reference the meal
 * type. After a change the list is reloaded and the application is notified with "MealTypes".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using DorraVexBusinessObjects.Domain;
using System.Globalization;
using DorraVex.UIControls;
using DorraVexBusinessObjects.Persistence;

namespace DorraVex.Screens
{
    public partial class PropertiesMealTypes : UserControl
    {
        private int ACCESS_MODE_UNDEFINED = -1;
        private int ACCESS_MODE_UPDATE = 1;

        /// <summary>
        /// Has no initializer, so it is 0, which differs from -1 and 1; setAccessMode and
        /// SaveButton_Click compare against it.
        /// </summary>
        private int ACCESS_MODE_NEW;

        /// <summary>
        /// Starts equal to ACCESS_MODE_UNDEFINED, and setAccessMode only ever assigns NEW or
        /// UPDATE, so -1 means no mode has been set yet.
        /// </summary>
        private int currentAccessMode = -1;
        /// <summary>
        /// Lets UserControl_Loaded skip its full load; refreshMasterData sets it to true when it
        /// finishes, so a Loaded event that follows such a refresh also skips the load and the mode
        /// setup.
        /// </summary>
        private bool layoutIsUpToDate;

        /// <summary>
        /// Builds the XAML tree, then stores this instance on the application object as its
        /// PropertiesMealTypes property.
        /// </summary>
        public PropertiesMealTypes()
        {
            InitializeComponent();
            ((DorraVexApplication)Application.Current).PropertiesMealTypes = this;
        }

        /// <summary>
        /// A null part reloads everything this method handles. Only "MealTypeCategories" is
        /// matched, so any other name leaves the controls unchanged but still ends with the flag
        /// set to true.
        /// </summary>
        public void refreshMasterData(string part)
        {
            layoutIsUpToDate = false;
            var pm = ((DorraVexApplication)Application.Current).PersistenceManager;

            if (part == null || part == "MealTypeCategories")
            {
                initializeMealTypeCategories(pm);
            }
            layoutIsUpToDate = true;
        }

        private void initializeMealTypes(PersistenceManager pm)
        {
            // Lists all meal types in the box, showing each Name and using its Id as the selected
            // value, which EntitiesListBox_SelectionChanged casts to int.
            ICollection<MealType> mealTypes = pm.GetMealMasterDataManager().GetAllMealTypes();
            EntitiesListBox.ItemsSource = mealTypes;
            EntitiesListBox.DisplayMemberPath = "Name";
            EntitiesListBox.SelectedValuePath = "Id";
        }

        private void initializeMealTypeCategories(PersistenceManager pm)
        {
            // The cast below requires GetAllMealTypeCategories to return a List<MealTypeCategory>;
            // any other ICollection throws InvalidCastException.
            ICollection<MealTypeCategory> mealTypeCategories = pm.GetMealMasterDataManager().GetAllMealTypeCategories();
            // Placeholder with Id 0 at index 0 stands for no category: clearEntityFormValues
            // selects it by index 0, and fillEntityFormValues selects it by value 0 when a meal
            // type has no category.
            var keinValue = new MealTypeCategory() { Id = 0, Name = "- KEINE -" };
            ((List<MealTypeCategory>)mealTypeCategories).Insert(0, keinValue);
            MealTypeCategoryComboBox.ItemsSource = mealTypeCategories;
            MealTypeCategoryComboBox.DisplayMemberPath = "Name";
            MealTypeCategoryComboBox.SelectedValuePath = "Id";
        }

        /// <summary>
        /// WPF can raise Loaded more than once for the same control, so the flag limits the load to
        /// the first time, or to the first time after it has been cleared.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (!layoutIsUpToDate)
            {
                var pm = ((DorraVexApplication)Application.Current).PersistenceManager;

                initializeMealTypes(pm);
                initializeMealTypeCategories(pm);
                // Starting in new mode gives an empty form, a hidden delete area and a disabled
                // New button.
                setAccessMode(ACCESS_MODE_NEW);
                layoutIsUpToDate = true;
            }
        }

        private void EntitiesListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var pm = ((DorraVexApplication)Application.Current).PersistenceManager;

            // setAccessMode(ACCESS_MODE_NEW) calls UnselectAll, which raises this event with a
            // null SelectedValue; the check ignores that case instead of reloading the form.
            if (EntitiesListBox.SelectedValue != null)
            {
                setAccessMode(ACCESS_MODE_UPDATE);
                // Reads the entity through the persistence manager by the selected Id instead of
                // using the bound list item.
                var mealType = (MealType)pm.Get(typeof (MealType), (int) EntitiesListBox.SelectedValue);
                fillEntityFormValues(mealType);
            }
        }

        private void ModeUpdateRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            // Checked can fire while the XAML is still being built, before the label field is
            // assigned, hence the null check.
            if (ModeInformationLabel != null)
            {
                string text = "In der Liste ändern";
                ModeInformationLabel.Content = text;
            }
        }

        private void ModeNewRadioButton_Unchecked(object sender, RoutedEventArgs e)
        {
            // Acts only after loading, and only when no mode has been set yet, for example when
            // refreshMasterData ran before the first Loaded and the initial setAccessMode was
            // skipped.
            if (this.IsLoaded)
            {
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
                string text = "Zur Liste hinzufügen";
                ModeInformationLabel.Content = text;

                // IdTextBox is not cleared here; the new-mode save path never reads it.
                clearEntityFormValues();
            }
        }

        /// <summary>
        /// Builds a detached MealType from the form, then either saves it (new mode) or copies its
        /// values onto the stored entity (update mode), rolling back and returning early on a name
        /// clash. The list is refreshed afterwards only when something visible in it may have
        /// changed.
        /// </summary>
        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            // Validation guarantees a non-empty name, a parseable or empty position and a non-null
            // category, which the parsing and casts below rely on.
            if (!validateForm())
                return;
            if (getAccessMode() == ACCESS_MODE_UNDEFINED)
                MessageBox.Show("Access mode is undefined...");
            bool nameChanged = false, positionChanged = false, newValueSaved = false;
            var pm = ((DorraVexApplication)Application.Current).PersistenceManager;
            try
            {
                var mealTypeValues = new MealType();
                mealTypeValues.Name = NameTextBox.Text;
                mealTypeValues.DeliveryAddressText = DeliveryAddressTextBox.Text;
                mealTypeValues.MealTypeCategory =
                    (MealTypeCategory) pm.Get(typeof(MealTypeCategory), (int)MealTypeCategoryComboBox.SelectedValue);
                // An empty position leaves OrderPosition at whatever value a new MealType has.
                if (PositionTextBox.Text != "")
                {
                    mealTypeValues.OrderPosition = Int32.Parse(PositionTextBox.Text);
                }
                mealTypeValues.WeekDaysCode = getWeekdayCodeFromFormValues();
                // Looked up by the entered name before Clear and the transaction start. In new
                // mode any hit is a duplicate; in update mode only a hit with a different Id
                // counts as one.
                var oldMealType = pm.GetMealMasterDataManager().GetMealTypeByName(mealTypeValues.Name);
                pm.Clear();
                pm.BeginTransaction();
                if (getAccessMode() == ACCESS_MODE_NEW)
                {
                    if (oldMealType == null)
                    {
                        pm.Save(mealTypeValues);
                        newValueSaved = true;
                    }
                    else
                    {
                        MessageBox.Show("Es ist bereits eine Mahlzeit mit der Bezeichnung '" + mealTypeValues.Name + "' vorhanden.", "Warnung",
                            MessageBoxButton.OK, MessageBoxImage.Warning);
                        pm.RollbackTransaction();
                        return;
                    }
                }
                else if (getAccessMode() == ACCESS_MODE_UPDATE)
                {
                    mealTypeValues.Id = Int32.Parse(IdTextBox.Text);

                    var updatedMealType = (MealType)pm.Get(typeof(MealType), mealTypeValues.Id);
                    // The change flags are set before anything is written, so if an exception is
                    // thrown after this point they stay set and the list is still refreshed below.
                    if (updatedMealType.Name != mealTypeValues.Name)
                    {
                        nameChanged = true;
                    }
                    if (updatedMealType.OrderPosition != mealTypeValues.OrderPosition)
                    {
                        positionChanged = true;
                    }
                    // Copies the form values onto the loaded entity so that it keeps its identity
                    // and Id for Update.
                    updatedMealType.Name = mealTypeValues.Name;
                    updatedMealType.DeliveryAddressText = mealTypeValues.DeliveryAddressText;
                    updatedMealType.OrderPosition = mealTypeValues.OrderPosition;
                    updatedMealType.WeekDaysCode = mealTypeValues.WeekDaysCode;
                    updatedMealType.MealTypeCategory = mealTypeValues.MealTypeCategory;


                    pm.Clear();
                    if (mealTypeValues.Id > 0)
                    {
                        // Example: renaming Id 7 to a name held by Id 3 gives oldMealType.Id 3,
                        // which differs from 7, so the change is rejected; keeping Id 7's own name
                        // returns Id 7 itself and passes.
                        if (oldMealType == null || oldMealType.Id == mealTypeValues.Id)
                        {
                            pm.Update(updatedMealType);
                            newValueSaved = true;
                        }
                        else
                        {
                            MessageBox.Show("Es ist bereits eine andere Mahlzeit mit der Bezeichnung '" + mealTypeValues.Name + "' vorhanden. Die Änderung könnte nicht durchgeführt werden.", "Warnung",
                               MessageBoxButton.OK, MessageBoxImage.Warning);
                            pm.RollbackTransaction();
                            return;
                        }
                    }
                    else
                    {
                        MessageBox.Show("Die Mahlzeit mit der Id '" + mealTypeValues.Id + "' konnte nicht gefunden werden.", "Warnung",
                            MessageBoxButton.OK, MessageBoxImage.Warning);
                        pm.RollbackTransaction();
                        return;
                    }
                }
                // Reached only when the chosen branch stored something; every rejection path above
                // rolls back and returns first.
                pm.CommitTransaction();

                this.showStatusMessage("Speichern erfolgreich", DorravexStatusMessages.SUCCESS);
            }
            catch (Exception ex)
            {
                // Any exception from parsing, lookup or persistence lands here, so no partial
                // change is committed.
                pm.RollbackTransaction();
                MessageBox.Show("Beim Speichern ist ein Fehler aufgetreten: " + ex.Message, "Warnung",
                                MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            // Only name or position changes, or a newly added entry, reload the list, since the
            // list shows names; changing only the address, weekdays or category keeps the current
            // list and selection.
            if (nameChanged | positionChanged | (newValueSaved && getAccessMode() == ACCESS_MODE_NEW))
            {
                refreshEntitiesList();
                ((DorraVexApplication)Application.Current).notifyArticleMasterDataChanged("MealTypes");
            }
            // Clearing after a successful insert leaves the form in new mode, ready for the next
            // entry; after an update the edited values stay visible.
            if (newValueSaved && getAccessMode() == ACCESS_MODE_NEW)
            {
                clearEntityFormValues();
            }
        }

        private void NewEntityButton_Click(object sender, RoutedEventArgs e)
        {
            // Also clears the form through ModeNewRadioButton_Checked when that radio button
            // changes to checked, and unselects the list.
            setAccessMode(ACCESS_MODE_NEW);
        }

        private void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            if (IdTextBox.Text == null)
            {
                MessageBox.Show("Es wurde keine Mahlzeit ausgewählt.", "Warnung",
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            // Deletion needs an explicit Yes; any other answer leaves everything unchanged.
            if (MessageBox.Show("Soll die ausgewählte Mahlzeit wirklich gelöscht werden?", "Löschen bestätigen",
                                MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                var mealID = Int32.Parse(IdTextBox.Text);

                PersistenceManager pm = ((DorraVexApplication)(Application.Current)).PersistenceManager;
                pm.BeginTransaction();
                try
                {
                    var mealTypeToDelete = (MealType)pm.Get(typeof(MealType), mealID);
                    // Meal labels that reference this meal type block the delete; the check and
                    // the delete share one transaction.
                    var belongingMealLabels = pm.GetMealMasterDataManager().GetAllMealLabels(mealTypeToDelete);
                    if(belongingMealLabels != null && belongingMealLabels.Count > 0)
                    {
                        var menuNamesString = "";
                        // Lists at most five names: with seven labels, indexes 0 to 4 are added,
                        // index 5 appends "..." and stops, and the message still reports the full
                        // count of 7.
                        for (int i = 0; i < belongingMealLabels.Count; i++)
                        {
                            if(i < 5)
                            {
                                menuNamesString = menuNamesString 
                                    + "\r\n" + belongingMealLabels.ElementAt(i).Name;
                            }
                            else
                            {
                                menuNamesString = menuNamesString + "\r\n...";
                                break;
                            }
                        }
                        MessageBox.Show("Die Mahlzeit kann nicht gelöscht werden, da sie " +
                            "den folgenden " + belongingMealLabels.Count + " Menüs zugeordnet ist:" 
                            + menuNamesString, "Warnung", MessageBoxButton.OK, MessageBoxImage.Warning);
                        // Nothing was changed, so committing only closes the transaction. The
                        // return also skips the mode reset and list reload below, so the form
                        // keeps showing the selected meal type.
                        pm.CommitTransaction();
                        return;
                    }


                    pm.Delete(mealTypeToDelete);
                    pm.CommitTransaction();
                    // Clears the persistence manager's loaded state after the delete so later
                    // reads query the store again.
                    pm.Clear();
                    this.showStatusMessage("Löschen erfolgreich", DorravexStatusMessages.SUCCESS);

                }
                catch (Exception ex)
                {
                    pm.RollbackTransaction();
                    MessageBox.Show("Beim Löschen der Mahlzeit ist ein Fehler aufgetreten: " + ex.Message,
                        "Fehler", MessageBoxButton.OK, MessageBoxImage.Error);
                }
                // Runs after both a successful and a failed delete: the form returns to new mode
                // and the list is reloaded from the store.
                setAccessMode(ACCESS_MODE_NEW);
                loadEntitiesList();
                ((DorraVexApplication)Application.Current).notifyArticleMasterDataChanged("MealTypes");
            }
        }

        /// <summary>
        /// Same binding as initializeMealTypes, but with a fresh query each call, so saved and
        /// deleted entries show up.
        /// </summary>
        private void loadEntitiesList()
        {
            var pm = ((DorraVexApplication)Application.Current).PersistenceManager;
            MealMasterDataManager mm = pm.GetMealMasterDataManager();

            ICollection<MealType> mealTypes = null;
            mealTypes = mm.GetAllMealTypes();
            EntitiesListBox.ItemsSource = mealTypes;
            EntitiesListBox.DisplayMemberPath = "Name";
            EntitiesListBox.SelectedValuePath = "Id";
        }


        private void refreshEntitiesList()
        {
            loadEntitiesList();
        }

        /// <summary>
        /// Resets every input except IdTextBox; index 0 of the category box is the "- KEINE -"
        /// placeholder that initializeMealTypeCategories inserted.
        /// </summary>
        private void clearEntityFormValues()
        {
            NameTextBox.Text = "";
            PositionTextBox.Text = "";
            DeliveryAddressTextBox.Text = "";
            MondayCheckBox.IsChecked = false;
            TuesdayCheckBox.IsChecked = false;
            WednesdayCheckBox.IsChecked = false;
            ThursdayCheckBox.IsChecked = false;
            FridayCheckBox.IsChecked = false;
            SaturdayCheckBox.IsChecked = false;
            SundayCheckBox.IsChecked = false;
            MealTypeCategoryComboBox.SelectedIndex = 0;
        }

        /// <summary>
        /// Copies a stored meal type into the form. WeekDaysCode must not be null, because IndexOf
        /// is called on it.
        /// </summary>
        private void fillEntityFormValues(MealType mealType)
        {
            IdTextBox.Text = mealType.Id.ToString();
            NameTextBox.Text = mealType.Name;
            PositionTextBox.Text = mealType.OrderPosition.ToString() ?? "";
            DeliveryAddressTextBox.Text = mealType.DeliveryAddressText != null ? mealType.DeliveryAddressText : "";

            // A meal type without a category selects the placeholder with Id 0.
            if (mealType.MealTypeCategory != null)
            {
                MealTypeCategoryComboBox.SelectedValue = mealType.MealTypeCategory.Id;
            }
            else
            {
                MealTypeCategoryComboBox.SelectedValue = 0;
            }

            // Each day is found by substring search; for example, "MoWeFr" checks Monday,
            // Wednesday and Friday. Every code is an uppercase letter followed by a lowercase one,
            // so the joint between two adjacent codes never forms a false match.
            if (mealType.WeekDaysCode.IndexOf("Mo") > -1)
            {
                MondayCheckBox.IsChecked = true;
            }
            else
            {
                MondayCheckBox.IsChecked = false;
            }
            if (mealType.WeekDaysCode.IndexOf("Tu") > -1)
            {
                TuesdayCheckBox.IsChecked = true;
            }
            else
            {
                TuesdayCheckBox.IsChecked = false;
            }
            if (mealType.WeekDaysCode.IndexOf("We") > -1)
            {
                WednesdayCheckBox.IsChecked = true;
            }
            else
            {
                WednesdayCheckBox.IsChecked = false;
            }
            if (mealType.WeekDaysCode.IndexOf("Th") > -1)
            {
                ThursdayCheckBox.IsChecked = true;
            }
            else
            {
                ThursdayCheckBox.IsChecked = false;
            }
            if (mealType.WeekDaysCode.IndexOf("Fr") > -1)
            {
                FridayCheckBox.IsChecked = true;
            }
            else
            {
                FridayCheckBox.IsChecked = false;
            }
            if (mealType.WeekDaysCode.IndexOf("Sa") > -1)
            {
                SaturdayCheckBox.IsChecked = true;
            }
            else
            {
                SaturdayCheckBox.IsChecked = false;
            }
            if (mealType.WeekDaysCode.IndexOf("Su") > -1)
            {
                SundayCheckBox.IsChecked = true;
            }
            else
            {
                SundayCheckBox.IsChecked = false;
            }
        }

        /// <summary>
        /// Concatenates two-letter codes in fixed Monday-to-Sunday order, whatever order the boxes
        /// were ticked in; Tuesday and Saturday give "TuSa", and no ticks give an empty string.
        /// fillEntityFormValues reads the same codes back.
        /// </summary>
        private string getWeekdayCodeFromFormValues()
        {

            var weekdayCode = "";

            // IsChecked is a nullable bool, so comparing with true treats an indeterminate (null)
            // box as unchecked.
            if (MondayCheckBox.IsChecked == true)
            {
                weekdayCode += "Mo";
            }
            if (TuesdayCheckBox.IsChecked == true)
            {
                weekdayCode += "Tu";
            }
            if (WednesdayCheckBox.IsChecked == true)
            {
                weekdayCode += "We";
            }
            if (ThursdayCheckBox.IsChecked == true)
            {
                weekdayCode += "Th";
            }
            if (FridayCheckBox.IsChecked == true)
            {
                weekdayCode += "Fr";
            }
            if (SaturdayCheckBox.IsChecked == true)
            {
                weekdayCode += "Sa";
            }
            if (SundayCheckBox.IsChecked == true)
            {
                weekdayCode += "Su";
            }

            // Writes the code to the console output.
            System.Console.WriteLine("weekdayCode:" + weekdayCode);
            return weekdayCode;
        }

        /// <summary>
        /// Stops at the first failing check, shows a warning, moves focus to that control and
        /// returns false; it returns true only when all three checks pass.
        /// </summary>
        private bool validateForm()
        {
            // Only an exactly empty name fails; whitespace-only names pass.
            if (NameTextBox.Text == "")
            {
                MessageBox.Show("Bitte geben Sie eine Bezeichnung an.", "Warnung",
                                MessageBoxButton.OK, MessageBoxImage.Warning);
                NameTextBox.Focus();
                return false;
            }

            int position = 0;
            // The position is optional. With NumberStyles.Any and the de-DE culture, separators
            // such as "1.000" are accepted as 1000. The parsed value is discarded;
            // SaveButton_Click parses the text again.
            if (PositionTextBox.Text != "" && !int.TryParse(PositionTextBox.Text, NumberStyles.Any, CultureInfo.CreateSpecificCulture("de-DE"), out position))
            {
                MessageBox.Show("Bitte geben Sie einen korrekten Wert für Position ein (Ganzzahl).", "Warnung",
                                MessageBoxButton.OK, MessageBoxImage.Warning);
                PositionTextBox.Focus();
                return false;
            }
            // The placeholder has Id 0, so choosing it passes this check; only a box with no
            // selection fails.
            if (MealTypeCategoryComboBox.SelectedValue == null)
            {
                MessageBox.Show("Bitte wählen Sie einen Wert bei Produktionsgruppe aus.", "Warnung",
                                MessageBoxButton.OK, MessageBoxImage.Warning);
                MealTypeCategoryComboBox.Focus();
                return false;
            }          
            return true;
        }

        private int getAccessMode()
        {
            return currentAccessMode;
        }

        /// <summary>
        /// Switches the form between new and update mode by setting the field and the radio
        /// buttons, labels, delete area and New button together. Any other value, including -1,
        /// changes nothing.
        /// </summary>
        private void setAccessMode(int mode)
        {
            if (mode == ACCESS_MODE_NEW)
            {
                currentAccessMode = ACCESS_MODE_NEW;
                // Checking this radio button can run ModeNewRadioButton_Checked, which clears the
                // form.
                ModeNewRadioButton.IsChecked = true;
                ModeNewRadioButtonLabel.Visibility = System.Windows.Visibility.Visible;
                ModeUpdateRadioButtonLabel.Visibility = System.Windows.Visibility.Hidden;

                DeleteFunctionality.Visibility = System.Windows.Visibility.Hidden;
                NewEntityButton.IsEnabled = false;
                NameTextBox.Focus();
                // Unselecting raises SelectionChanged with a null value, which
                // EntitiesListBox_SelectionChanged ignores.
                EntitiesListBox.UnselectAll();
            }
            else if (mode == ACCESS_MODE_UPDATE)
            {
                currentAccessMode = ACCESS_MODE_UPDATE;
                // Only the radio button and visibility change here; the form values are filled
                // separately by the caller.
                ModeUpdateRadioButton.IsChecked = true;
                ModeUpdateRadioButtonLabel.Visibility = System.Windows.Visibility.Visible;
                ModeNewRadioButtonLabel.Visibility = System.Windows.Visibility.Hidden;

                DeleteFunctionality.Visibility = System.Windows.Visibility.Visible;
                NewEntityButton.IsEnabled = true;
            }
        }

        /// <summary>
        /// Shows the message on a colored panel, fades it with the shared animation from
        /// DorravexStatusMessages, and hides the panel when the storyboard completes.
        /// </summary>
        private void showStatusMessage(string message, string color)
        {
            this.StatusMessage.Text = message;
            // The color is a string constant from DorravexStatusMessages, parsed by ColorConverter.
            // An unparsable string throws here.
            StatusPanel.Background = new SolidColorBrush(
                (Color)ColorConverter.ConvertFromString(color)
                 );
            StatusPanel.Visibility = System.Windows.Visibility.Visible;
            var animation = DorravexStatusMessages.GetDoubleAnimation();

            var storyboard = new Storyboard
                {
                    Children = { animation }
                };
            // The animation targets the panel's Opacity; a new storyboard is created on every
            // call.
            Storyboard.SetTarget(animation, StatusPanel);
            Storyboard.SetTargetProperty(animation, new PropertyPath(OpacityProperty));
            // Hiding the panel at completion removes it once the animation has finished.
            storyboard.Completed += (s, a) =>
                StatusPanel.Visibility = System.Windows.Visibility.Hidden;
            storyboard.Begin();
        }
    }
}
