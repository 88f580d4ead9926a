/*
 * Provides an editor screen for critical substances, each an allergen or an additive with a name
 * and a short name. On first load it fills the list box from the article master data manager and
 * enters new-entry mode. Selecting a list item reloads that entity through the shared persistence
 * manager, switches to update mode and fills the form. Save and delete wrap their persistence
 * calls in a transaction, refuse duplicate names or substances still used by articles, then reload
 * the list and tell the application that article master data changed. An integer access mode field
 * decides which branch a save takes and which controls are shown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using DorraVex.UIControls;

using DorraVexBusinessObjects;
using DorraVexBusinessObjects.Domain;
using DorraVexBusinessObjects.Persistence;
using NHibernate;

namespace DorraVex.Screens
{
    public partial class PropertiesCriticalSubstances : UserControl
    {
        /// <summary>
        /// Access mode values compared against currentAccessMode: -1 undefined, 0 new entry, 1
        /// update of the selected entry.
        /// </summary>
        private int ACCESS_MODE_UNDEFINED = -1;
        private int ACCESS_MODE_NEW = 0;
        private int ACCESS_MODE_UPDATE = 1;

        /// <summary>
        /// Starts undefined and stays so until UserControl_Loaded calls setAccessMode, so a save
        /// before loading would hit the undefined-mode message.
        /// </summary>
        private int currentAccessMode = -1;
        /// <summary>
        /// Guards UserControl_Loaded, since WPF can raise Loaded again each time the control
        /// re-enters the visual tree; the list is then filled only the first time.
        /// </summary>
        private bool layoutIsUpToDate = false;

        public PropertiesCriticalSubstances()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Binds the list box to every critical substance; items show NameWithShortName and
        /// SelectedValue yields the Id, which EntitiesListBox_SelectionChanged casts to int.
        /// </summary>
        private void initializeCriticalSubstances(PersistenceManager pm)
        {
            ArticleMasterDataManager manager = pm.GetArticleMasterDataManager();
            ICollection<CriticalSubstance> criticalSubstances = manager.GetAllCriticalSubstances();
            EntitiesListBox.ItemsSource = criticalSubstances;
            EntitiesListBox.DisplayMemberPath = "NameWithShortName";
            EntitiesListBox.SelectedValuePath = "Id";
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (!layoutIsUpToDate)
            {
                //Get a persistence manager:
                DorraVexApplication app = (DorraVexApplication)(Application.Current);
                PersistenceManager pm = app.PersistenceManager;
            
                initializeCriticalSubstances(pm);
                // Entering new mode here also checks ModeNewRadioButton, which sets the
                // information label and clears the form.
                setAccessMode(ACCESS_MODE_NEW);
            
                layoutIsUpToDate = true;
            }
        }

        private void EntitiesListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            //Get a persistence manager:
            DorraVexApplication app = (DorraVexApplication)(Application.Current);
            PersistenceManager pm = app.PersistenceManager;
            // SelectedValue is null when nothing is selected, for example after
            // setAccessMode(ACCESS_MODE_NEW) calls UnselectAll, so clearing the selection leaves
            // the form alone.
            if (EntitiesListBox.SelectedValue != null)
            {
                setAccessMode(ACCESS_MODE_UPDATE);
                // The entity is fetched by Id from the persistence layer instead of using the
                // bound list item, so the form shows the stored values.
                CriticalSubstance t = (CriticalSubstance)pm.Get(typeof(CriticalSubstance), (int)EntitiesListBox.SelectedValue);
                fillEntityFormValues(t);
            }
        }

        private void ModeUpdateRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            //Update the information label
            if (ModeInformationLabel != null)
            {
                string label = "In der Liste ändern";
                ModeInformationLabel.Content = label;
            }
        }

        private void ModeNewRadioButton_Unchecked(object sender, RoutedEventArgs e)
        {
            // Only falls back to new mode when the control is loaded and no mode is set; when
            // setAccessMode switches to update, currentAccessMode is already 1 before the radio
            // buttons change, so this does nothing.
            if (this.IsLoaded && getAccessMode() == ACCESS_MODE_UNDEFINED)
            {
                setAccessMode(ACCESS_MODE_NEW);
            }
        }

        private void ModeNewRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            //Update the information label
            if (ModeInformationLabel != null)
            {
                string label = "Zur Liste hinzufügen";
                ModeInformationLabel.Content = label;
                // Clearing happens only inside the label check, so a Checked raised before the
                // label exists leaves the text boxes untouched.
                clearEntityFormValues();
            }
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            if (!validateForm())
            {
                return;
            }

            if (getAccessMode() == ACCESS_MODE_UNDEFINED)
            {
                // The message only informs; the method continues, and with neither mode matching,
                // the transaction is committed with no change.
                MessageBox.Show("Access mode is undefined...");
            }

            Boolean nameIsModified = false;
            Boolean typeIsModified = false;
            Boolean dishIsSaved = false;

            //Get a persistence manager:
            DorraVexApplication app = (DorraVexApplication)(Application.Current);
            PersistenceManager pm = app.PersistenceManager;

            try
            {
                CriticalSubstance changeCriticalSubstance = new CriticalSubstance();
                changeCriticalSubstance.Name = NameTextBox.Text;
                changeCriticalSubstance.ShortName = ShortNameTextBox.Text;
                // IsChecked is a nullable bool, so an unchecked or indeterminate allergen button
                // both give the additive type.
                changeCriticalSubstance.SubstanceType = (AllergenTypeRadioButton.IsChecked == true) ? CriticalSubstance.ALLERGEN_TYPE : CriticalSubstance.ADDITIVE_TYPE;

                // Looks up any stored substance with the typed name before the session is cleared;
                // new mode uses it to refuse duplicates, update mode to refuse a name already
                // taken by another Id.
                CriticalSubstance existingCriticalSubstance = (CriticalSubstance)(pm.GetDishMasterDataManager().GetCriticalSubstanceByName(changeCriticalSubstance.Name));

                //Open a transaction:
                pm.Clear();
                // The session is cleared first so the transaction starts without entities loaded
                // by the lookups above.
                pm.BeginTransaction();
                if (getAccessMode() == ACCESS_MODE_NEW)
                {
                    if (existingCriticalSubstance == null)
                    {
                        //This is a new entity, it can be stored directly:
                        pm.Save(changeCriticalSubstance);
                        //The save was performed successfully, so we can set the dishIsSaved variable to true:
                        dishIsSaved = true;
                    }
                    else
                    {
                        // Example: entering the name of an existing substance in new mode lands
                        // here, the transaction is rolled back and nothing is saved.
                        MessageBox.Show("Es ist bereits ein Zusatzstoff mit der Bezeichnung '" + changeCriticalSubstance.Name + "' vorhanden.", "Warnung", MessageBoxButton.OK, MessageBoxImage.Warning);
                        pm.RollbackTransaction();
                        return;
                    }
                }
                else
                    if (getAccessMode() == ACCESS_MODE_UPDATE)
                    {
                        //The critical substance has to be updated first...
                        int id = int.Parse(IdTextBox.Text);
                        changeCriticalSubstance.Id = id;
                        CriticalSubstance currentCriticalSubstance = (CriticalSubstance)(pm.Get(typeof(CriticalSubstance), id));
                        // Name and short name together set nameIsModified because both appear in
                        // the list text NameWithShortName; a change to either means the list must
                        // be reloaded.
                        if (currentCriticalSubstance.Name != changeCriticalSubstance.Name ||
                            currentCriticalSubstance.ShortName != changeCriticalSubstance.ShortName)
                        {
                            nameIsModified = true;
                        }
                        if (currentCriticalSubstance.SubstanceType != changeCriticalSubstance.SubstanceType)
                        {
                            typeIsModified = true;
                        }
                        currentCriticalSubstance.Name = changeCriticalSubstance.Name;
                        currentCriticalSubstance.ShortName = changeCriticalSubstance.ShortName;
                        // The edited values are copied onto the loaded entity, which is then
                        // detached by Clear and reattached with Update, so the session holds only
                        // this one change when committed.
                        currentCriticalSubstance.SubstanceType = changeCriticalSubstance.SubstanceType;

                        //Clear the NHibernate session - it should not contain any other changes than this one...
                        pm.Clear();
                        if (changeCriticalSubstance.Id > 0)
                        {

                            // Example: while editing Id 7, a typed name that belongs to Id 7
                            // itself passes and is updated; if it belongs to Id 3, the update is
                            // refused and rolled back.
                            if (existingCriticalSubstance == null || existingCriticalSubstance.Id == changeCriticalSubstance.Id)
                            {
                                //Change the critical substance data:
                                pm.Update(currentCriticalSubstance);
                                //The save was performed successfully, so we can set the dishIsSaved variable to true:
                                dishIsSaved = true;
                            }
                            else
                            {
                                MessageBox.Show("Es ist bereits ein anderer Zusatzstoff mit der Bezeichnung '" + changeCriticalSubstance.Name + "' vorhanden. Die Änderung könnte nicht durchgeführt werden.", "Warnung", MessageBoxButton.OK, MessageBoxImage.Warning);
                                pm.RollbackTransaction();
                                return;
                            }
                        }
                        else
                        {
                            MessageBox.Show("Der Zusatzstoff mit der Id '" + changeCriticalSubstance.Id + "' konnte nicht gefunden werden.", "Warnung", MessageBoxButton.OK, MessageBoxImage.Warning);
                            return;
                        }
                    }
                //Close the transaction:
                pm.CommitTransaction();

                // The status panel is shown only when the commit completes without an exception.
                showStatusMessage("Speichern erfolgreich", DorravexStatusMessages.SUCCESS);
            }
            catch (Exception ex)
            {
                pm.RollbackTransaction();
                MessageBox.Show("Beim Speichern ist ein Fehler aufgetreten: " + ex.Message, "Warnung", MessageBoxButton.OK, MessageBoxImage.Warning);

            }
            //
            //Update of the entities list and article master data notification, if any modification was performed:
            //
            if (nameIsModified || typeIsModified || (dishIsSaved == true && getAccessMode() == ACCESS_MODE_NEW))
            {
                refreshEntitiesList();
                //Notification about a change
                app.notifyArticleMasterDataChanged("CriticalSubstances");
            }

            // After a new entry the form is cleared for the next one while the screen stays in new
            // mode; after an update the values stay in the form.
            if (dishIsSaved == true && getAccessMode() == ACCESS_MODE_NEW)
            {
                //Clear the textboxes:
                clearEntityFormValues();
            }
        }

        private void NewEntityButton_Click(object sender, RoutedEventArgs e)
        {
            // Returns the screen to new mode, which clears the list selection and, through the
            // radio button handler, the form.
            setAccessMode(ACCESS_MODE_NEW);
        }

        private void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            // The Id text comes from fillEntityFormValues; the delete controls are visible only in
            // update mode, where an entity was selected.
            if (IdTextBox.Text == null)
            {
                MessageBox.Show("Es wurde kein Zusatzstoff ausgewählt.", "Warnung", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            //Query for confirmation:
            MessageBoxResult result = MessageBox.Show("Soll der ausgewählte Zusatzstoff wirklich gelöscht werden?", "Löschen bestätigen", MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (result == MessageBoxResult.Yes)
            {
                int id = int.Parse(IdTextBox.Text);
                //Get a persistence manager:
                DorraVexApplication app = (DorraVexApplication)(Application.Current);
                PersistenceManager pm = app.PersistenceManager;
                pm.BeginTransaction();
                try
                {
                    CriticalSubstance deleteCriticalSubstance = (CriticalSubstance)(pm.Get(typeof(CriticalSubstance), id));
                    //Check if the critical substance is used somewhere...
                    ICollection<Article> articles = pm.GetArticleMasterDataManager().GetAllArticles(deleteCriticalSubstance);
                    // Deletion is refused while any article references the substance; the message
                    // lists at most five article names.
                    if (articles != null && articles.Count > 0)
                    {
                        String messageText = "";
                        // Example: with 8 articles the first five names are listed, then a "..."
                        // line; with exactly 5 the loop ends after the fifth name with no
                        // ellipsis.
                        for (int i = 0; i < articles.Count; i++)
                        {
                            if (i < 5)
                            {
                                messageText += "\r\n" + articles.ElementAt(i).Name;
                            }
                            else
                            {
                                messageText += "\r\n...";
                                break;
                            }
                        }
                        MessageBox.Show("Der Zusatzstoff kann nicht gelöscht werden, da er von den folgenden " + articles.Count + " Artikeln verwendet wird:" + messageText, "Warnung", MessageBoxButton.OK, MessageBoxImage.Warning);
                        // The transaction opened above is committed here even though nothing was
                        // changed, before returning without reloading the list or changing mode.
                        pm.CommitTransaction();

                        return;
                    }

                    //Delete the additive:
                    pm.Delete(deleteCriticalSubstance);

                    //Close the transaction:
                    pm.CommitTransaction();
                    //Clears the NHibernate session:
                    pm.Clear();
                    // The session is cleared after the commit so the deleted entity is not kept in
                    // it.
                    showStatusMessage("Löschen erfolgreich", DorravexStatusMessages.SUCCESS);
                }
                catch (Exception ex)
                {
                    pm.RollbackTransaction();
                    MessageBox.Show("Beim Löschen des Zusatzstoffes ist ein Fehler aufgetreten: " + ex.Message, "Fehler", MessageBoxButton.OK, MessageBoxImage.Error);
                }
                //Show the new entity form...:
                setAccessMode(ACCESS_MODE_NEW);
                //- Notification about a change // clear the article master data
                DorraVexApplication app1 = (DorraVexApplication)(Application.Current);
                app1.notifyArticleMasterDataChanged("CriticalSubstances");
                loadEntitiesList();
                return;
            }
        }

        /// <summary>
        /// Performs the same binding as initializeCriticalSubstances but fetches its own
        /// persistence manager from the application; save and delete use it to show the current
        /// data after a change.
        /// </summary>
        private void loadEntitiesList()
        {
            //
            //Load the criticalSubstance data from the persistence layer and show it in the list box:
            //
            //Get a persistence manager:
            DorraVexApplication app = (DorraVexApplication)(Application.Current);
            PersistenceManager pm = app.PersistenceManager;
            ArticleMasterDataManager articleMasterDataManager = pm.GetArticleMasterDataManager();

            ICollection<CriticalSubstance> criticalSubstances = null;
            criticalSubstances = articleMasterDataManager.GetAllCriticalSubstances();

            EntitiesListBox.ItemsSource = criticalSubstances;
            EntitiesListBox.DisplayMemberPath = "NameWithShortName";
            EntitiesListBox.SelectedValuePath = "Id";
        }

        private void refreshEntitiesList()
        {
            loadEntitiesList();
        }

        private void clearEntityFormValues()
        {
            // The type defaults to additive when the form is emptied.
            NameTextBox.Text = "";
            ShortNameTextBox.Text = "";
            AdditiveTypeRadioButton.IsChecked = true;
        }

        private void fillEntityFormValues(CriticalSubstance criticalSubstance)
        {
            // The hidden Id field is what SaveButton_Click and DeleteButton_Click parse to find
            // the entity to change or delete.
            IdTextBox.Text = criticalSubstance.Id.ToString();
            NameTextBox.Text = criticalSubstance.Name;
            ShortNameTextBox.Text = criticalSubstance.ShortName;
            if (criticalSubstance.SubstanceType == CriticalSubstance.ALLERGEN_TYPE)
            {
                AllergenTypeRadioButton.IsChecked = true;
            }
            else
            {
                AdditiveTypeRadioButton.IsChecked = true;
            }
        }

        private Boolean validateForm()
        {
            //Validate name:
            if (NameTextBox.Text == "")
            {
                MessageBox.Show("Bitte geben Sie eine Bezeichnung an.", "Warnung", MessageBoxButton.OK, MessageBoxImage.Warning);
                NameTextBox.Focus();
                return false;
            }

            return true;
        }

        private int getAccessMode()
        {
            return currentAccessMode;
        }

        private void setAccessMode(int mode)
        {
            // currentAccessMode is set before IsChecked so any radio button handler raised by that
            // change already sees the new mode.
            if (mode == ACCESS_MODE_NEW)
            {
                currentAccessMode = ACCESS_MODE_NEW;
                ModeNewRadioButton.IsChecked = true;
                ModeNewRadioButtonLabel.Visibility = Visibility.Visible;
                ModeUpdateRadioButtonLabel.Visibility = Visibility.Hidden;
                DeleteFunctionality.Visibility = Visibility.Hidden;
                NewEntityButton.IsEnabled = false;
                NameTextBox.Focus();
                // Dropping the selection lets the same item be picked again later, which raises
                // SelectionChanged and returns to update mode.
                EntitiesListBox.UnselectAll();
            }
            else
                if (mode == ACCESS_MODE_UPDATE)
                {
                    currentAccessMode = ACCESS_MODE_UPDATE;
                    ModeUpdateRadioButton.IsChecked = true;
                    ModeUpdateRadioButtonLabel.Visibility = Visibility.Visible;
                    ModeNewRadioButtonLabel.Visibility = Visibility.Hidden;
                    DeleteFunctionality.Visibility = Visibility.Visible;
                    NewEntityButton.IsEnabled = true;
                }
        }

        private void showStatusMessage(String message, String color)
        {
            StatusMessage.Text = message;
            // The color string is parsed by ColorConverter, so it must be a format WPF accepts,
            // such as a named color or a hex value; otherwise the conversion throws.
            StatusPanel.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString(color));
            StatusPanel.Visibility = System.Windows.Visibility.Visible;

            //Create the animation for fading out the message:
            System.Windows.Media.Animation.DoubleAnimation anim = DorravexStatusMessages.GetDoubleAnimation();

            // The animation from DorravexStatusMessages is run on the panel's Opacity property,
            // and when the storyboard finishes the panel is hidden again.
            System.Windows.Media.Animation.Storyboard board = new System.Windows.Media.Animation.Storyboard { Children = { anim } };
            System.Windows.Media.Animation.Storyboard.SetTarget(anim, StatusPanel);
            System.Windows.Media.Animation.Storyboard.SetTargetProperty(anim, new PropertyPath(UIElement.OpacityProperty));
            board.Completed += delegate(object sender, EventArgs e)
            {
                StatusPanel.Visibility = System.Windows.Visibility.Hidden;
            };
            board.Begin();
        }
    }
}
