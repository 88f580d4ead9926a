/*
 * A WPF screen for maintaining releasing units: the list on the left is filled from the
 * persistence manager, and selecting an entry copies it into the form and switches the screen into
 * update mode. A mode integer chooses between inserting a new unit and updating the selected one.
 * Radio buttons, labels and the delete area follow that mode through setAccessMode. Save and
 * delete each run inside a persistence transaction, reload the list when names change, and notify
 * the application that calculation-unit master data changed.
 */
using DorraVexBusinessObjects.Domain;
using DorraVexBusinessObjects.Persistence;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Globalization;
using DorraVex.UIControls;

namespace DorraVex.Screens
{
    /// <summary>
    /// Interaction logic for PropertiesCalculationUnits.xaml
    /// </summary>
    public partial class PropertiesCalculationUnits : UserControl
    {
        /// <summary>
        /// Mode constants: the undefined value -1 is also the starting value of currentAccessMode,
        /// and ACCESS_MODE_NEW has no initializer, so it is 0.
        /// </summary>
        private int ACCESS_MODE_UNDEFINED = -1;
        private int ACCESS_MODE_NEW;
        private int ACCESS_MODE_UPDATE = 1;

        /// <summary>
        /// Loaded can be raised again when the control re-enters the visual tree, so this flag
        /// keeps the list from being reloaded and the mode from being reset each time.
        /// </summary>
        private bool layoutIsUpToDate = false;

        /// <summary>
        /// Starts as -1 (undefined) and changes only through setAccessMode, which accepts just the
        /// new and update values.
        /// </summary>
        private int currentAccessMode = -1;

        public PropertiesCalculationUnits()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Binds the list to every releasing unit, showing Name and using Id as SelectedValue; it
        /// does the same work as loadEntitiesList.
        /// </summary>
        private void initializeReleasingUnits(PersistenceManager pm)
        {
            ICollection<ReleasingUnit> releasingUnits = pm.GetDishMasterDataManager().GetAllReleasingUnits();
            this.EntitiesListBox.ItemsSource = releasingUnits;
            EntitiesListBox.DisplayMemberPath = "Name";
            EntitiesListBox.SelectedValuePath = "Id";
        }
        
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (!this.layoutIsUpToDate)
            {
                PersistenceManager persistenceManager = ((DorraVexApplication)(Application.Current)).PersistenceManager;
                initializeReleasingUnits(persistenceManager);

                // Set mode to ACCESS_MODE_NEW
                setAccessMode(this.ACCESS_MODE_NEW);

                this.layoutIsUpToDate = true;
            }

        }

        /// <summary>
        /// SelectedValue is null after UnselectAll in setAccessMode(new), so that selection change
        /// is skipped and the form is not refilled.
        /// </summary>
        private void EntitiesListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            PersistenceManager pManager = ((DorraVexApplication)(Application.Current)).PersistenceManager;

            if (this.EntitiesListBox.SelectedValue != null)
            { 
                // The mode is switched before the form is filled, because checking the update
                // radio button does not clear the form, while the new-mode handler does.
                this.setAccessMode(this.ACCESS_MODE_UPDATE);
            
                // SelectedValue holds the unit's Id because SelectedValuePath is "Id"; the unit is
                // reloaded through the manager rather than taken from the list item.
                ReleasingUnit unit = (ReleasingUnit) pManager.Get(typeof(ReleasingUnit), (int)this.EntitiesListBox.SelectedValue);

                fillEntityFormValues(unit);
            }
        }

        private void ModeUpdateRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            // The null check covers the Checked event being raised while the XAML is still
            // loading, before the label field is assigned.
            if (ModeInformationLabel != null)
            {
                string msg = "In der Liste ändern";
                ModeInformationLabel.Content = msg;
            }
        }

        /// <summary>
        /// Switches back to new mode only once the control is loaded and the mode is still
        /// undefined; in every other state, unchecking has no effect.
        /// </summary>
        private void ModeNewRadioButton_Unchecked(object sender, RoutedEventArgs e)
        {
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
                string msg = "Zur Liste hinzufügen";
                ModeInformationLabel.Content = msg;
                // Clears the editable fields but not IdTextBox, so the last selected Id stays in
                // the hidden or read-only field until another unit is selected.
                clearEntityFormValues();
            }
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            bool nameChanged = false;
            bool saved = false;

            // If not valid form abort the execution
            if (!validateForm())
            {
                return;
            }

            // This is only a notice and does not stop execution; with neither mode matching below,
            // the transaction is committed with nothing saved.
            if (this.getAccessMode() == this.ACCESS_MODE_UNDEFINED)
            {
                MessageBox.Show("Access mode is undefined...");
            }

            PersistenceManager pManager = ((DorraVexApplication)(Application.Current)).PersistenceManager;
            try
            {
                ReleasingUnit releasingUnit = new ReleasingUnit();
                releasingUnit.Name = NameTextBox.Text;
                releasingUnit.ShortName = ShortNameTextBox.Text;
                releasingUnit.ShortNameForCalculation = ShortNameForCalculationTextBox.Text;
                float calcFactor = 0f;
                // The result of TryParse is not checked here because validateForm has already
                // parsed the same text; German formatting turns "2,5" into 2.5.
                float.TryParse(CalculationFactorTextBox.Text, NumberStyles.Any, CultureInfo.CreateSpecificCulture("de-DE"), out calcFactor);
                releasingUnit.CalculationFactor = calcFactor;

                // Looked up before the transaction so both branches can test for a name clash, for
                // example typing an existing name "Liter" returns that unit.
                ReleasingUnit existingUnit = pManager.GetDishMasterDataManager().GetReleasingUnitByName(releasingUnit.Name);

                pManager.Clear();
                pManager.BeginTransaction();

                // Save new releasing unit if form in new mode
                if (this.getAccessMode() == this.ACCESS_MODE_NEW)
                {
                    if (existingUnit == null)
                    {
                        // A new unit is saved only when no unit has the same name; otherwise the
                        // transaction is rolled back and the method returns before any refresh.
                        pManager.Save(releasingUnit);
                        saved = true;
                    }
                    else
                    {
                        MessageBox.Show("Es ist bereits eine Einheit mit der Bezeichnung '" + releasingUnit.Name + "' vorhanden.", "Warnung", MessageBoxButton.OK, MessageBoxImage.Warning);
                        pManager.RollbackTransaction();
                        return;
                    }

                }
                // Update existing unit if form is in update mode
                else if (this.getAccessMode() == this.ACCESS_MODE_UPDATE)
                {
                    // In update mode the Id comes from the form field filled by
                    // fillEntityFormValues; a non-numeric value throws and ends in the catch
                    // block, which rolls back.
                    releasingUnit.Id = int.Parse(IdTextBox.Text);
                    ReleasingUnit updatedUnit = (ReleasingUnit) pManager.Get(typeof(ReleasingUnit), releasingUnit.Id);
                    // The name comparison is made against the stored entity before it is
                    // overwritten, so nameChanged later triggers a list reload.
                    if (updatedUnit.Name != releasingUnit.Name)
                    {
                        nameChanged = true;
                    }
                    updatedUnit.Name = releasingUnit.Name;
                    updatedUnit.ShortName = releasingUnit.ShortName;
                    updatedUnit.ShortNameForCalculation = releasingUnit.ShortNameForCalculation;
                    updatedUnit.CalculationFactor = releasingUnit.CalculationFactor;
                    pManager.Clear();
                        
                    // Update operations only if update mode and updated unit id is valid
                    if (releasingUnit.Id > 0)
                    {
                        // Updated if no other unit exists with the same name or if modified unit does not change the name
                        if (existingUnit == null || existingUnit.Id == releasingUnit.Id)
                        {
                            pManager.Update(updatedUnit);
                            saved = true;
                        }
                        else
                        {
                            MessageBox.Show("Es ist bereits eine andere Einheit mit der Bezeichnung '" + releasingUnit.Name + "' vorhanden. Die Änderung könnte nicht durchgeführt werden.", "Warnung", MessageBoxButton.OK, MessageBoxImage.Warning);
                            pManager.RollbackTransaction();
                            return;
                        }
                    }
                    else
                    {
                        MessageBox.Show("Die Einheit mit der Id '" + releasingUnit.Id.ToString() + "' konnte nicht gefunden werden.", "Warnung", MessageBoxButton.OK, MessageBoxImage.Warning);
                        pManager.RollbackTransaction();
                        return;
                    }
                    
                }
                pManager.CommitTransaction();

                // Show status message
                showStatusMessage("Speichern erfolgreich", DorravexStatusMessages.SUCCESS);
            }
            catch (Exception ex)
            {
                // Any exception from the lookups, the parse or the persistence calls rolls the
                // transaction back, and saved stays false unless the save call itself had already
                // finished.
                pManager.RollbackTransaction();
                MessageBox.Show("Beim Speichern ist ein Fehler aufgetreten: " + ex.Message, "Warnung", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
                        
            // If an existing unit is renamed or a new one is saved the list must be refreshed
            if (nameChanged || (saved && this.getAccessMode() == this.ACCESS_MODE_NEW))
            {
                refreshEntitiesList();
                ((DorraVexApplication)(Application.Current)).notifyArticleMasterDataChanged("CalculationUnits");
            }
            // Clear form elements
            if (saved && this.getAccessMode() == this.ACCESS_MODE_NEW)
            {
                clearEntityFormValues();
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
               MessageBox.Show("Es wurde keine Einheit ausgewählt.", "Warnung", MessageBoxButton.OK, MessageBoxImage.Warning);
               return;
            }

            // The Id is parsed only after the user confirms, and this parse happens outside the
            // try block below.
            MessageBoxResult result = MessageBox.Show("Soll die ausgewählte Einheit wirklich gelöscht werden?", "Löschen bestätigen", MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (result == MessageBoxResult.Yes)
            {
                int id = int.Parse(IdTextBox.Text);

                PersistenceManager pManager = ((DorraVexApplication)(Application.Current)).PersistenceManager;
                pManager.BeginTransaction();
                
                try
                {
                    // Unit deletion is only possible if unit is not associated to dish calculations
                    ReleasingUnit unit = (ReleasingUnit)pManager.Get(typeof(ReleasingUnit), id);
                    // Deletion is refused when dish calculations still reference the unit; the
                    // lookup runs inside the transaction, which is then committed unchanged.
                    ICollection<DishCalculation> calculations = pManager.GetDishMasterDataManager().GetAllDishCalculations(unit);
                    if (calculations != null && calculations.Count > 0)
                    {
                        string calculationList = "";
                        // At most five calculation names are listed, then "..." is appended once;
                        // with 7 calculations the message shows five names, "..." and the count 7,
                        // and with exactly 5 there is no ellipsis.
                        for (int i = 0; i < calculations.Count; i++)
                        {
                            if (i < 5)
                            {
                                calculationList = calculationList + "\r\n" + calculations.ElementAt(i).Name;
                            }
                            else
                            {
                                calculationList = calculationList + "\r\n" + "...";
                                break;
                            }
                        }
                        MessageBox.Show("Die Einheit kann nicht gelöscht werden, da sie den folgenden " + calculations.Count.ToString() + " Artikeln zugeordnet ist:" + calculationList, "Warnung", MessageBoxButton.OK, MessageBoxImage.Warning);
                        pManager.CommitTransaction();
                        return;
                    }

                    // Delete the unit only if it is not associated to related entities
                    pManager.Delete(unit);
                    pManager.CommitTransaction();
                    pManager.Clear();

                    // Show status message
                    showStatusMessage("Löschen erfolgreich", DorravexStatusMessages.SUCCESS);
                  
                }
                catch (Exception ex)
                {
                    pManager.RollbackTransaction();
                    MessageBox.Show("Beim Löschen der Einheit ist ein Fehler aufgetreten: " + ex.Message, "Fehler", MessageBoxButton.OK, MessageBoxImage.Error);
                }
                // Whatever the outcome, the form returns to new mode, which clears the selection,
                // and the list is reloaded so a deleted unit disappears.
                setAccessMode(ACCESS_MODE_NEW);
                loadEntitiesList();
                ((DorraVexApplication)(Application.Current)).notifyArticleMasterDataChanged("CalculationUnits");
            }
        }

        /// <summary>
        /// Rebinds ItemsSource to a fresh collection from the master data manager, so the list
        /// shows the current state of the stored units.
        /// </summary>
        private void loadEntitiesList()
        {
            DishMasterDataManager dManager = ((DorraVexApplication)(Application.Current)).PersistenceManager.GetDishMasterDataManager();
            ICollection<ReleasingUnit> data = null;
         
            data = dManager.GetAllReleasingUnits();

            this.EntitiesListBox.ItemsSource = data;
            EntitiesListBox.DisplayMemberPath = "Name";
            EntitiesListBox.SelectedValuePath = "Id";
        }

        private void refreshEntitiesList()
        {
            loadEntitiesList();
        }

        private void clearEntityFormValues()
        {
            NameTextBox.Text = "";
            ShortNameTextBox.Text = "";
            ShortNameForCalculationTextBox.Text = "";
            CalculationFactorTextBox.Text = "";
        }

        private void fillEntityFormValues(ReleasingUnit unit)
        {
            // The factor is written with German formatting, so 2.5 appears as "2,5" and parses
            // back to the same value in validateForm and SaveButton_Click.
            IdTextBox.Text = unit.Id.ToString();
            NameTextBox.Text = unit.Name;
            ShortNameTextBox.Text = unit.ShortName;
            ShortNameForCalculationTextBox.Text = unit.ShortNameForCalculation;
            CalculationFactorTextBox.Text = unit.CalculationFactor.ToString(CultureInfo.CreateSpecificCulture("de-DE")) ?? "";
        }

        /// <summary>
        /// This functions validates the form elements.
        /// </summary>
        /// <returns>
        /// True if the form is valid, false if the form is invalid
        /// </returns>
        private bool validateForm()
        {
            if (NameTextBox.Text == "")
            {
                MessageBox.Show("Bitte geben Sie eine Bezeichnung an.", "Warnung", MessageBoxButton.OK, MessageBoxImage.Warning);
                NameTextBox.Focus();
                return false;
            }

            if (ShortNameTextBox.Text == "")
            {
                MessageBox.Show("Bitte geben Sie eine Kurzbezeichnung an.", "Warnung", MessageBoxButton.OK, MessageBoxImage.Warning);
                ShortNameTextBox.Focus();
                return false;
            }

            if (ShortNameForCalculationTextBox.Text == "")
            {
                MessageBox.Show("Bitte geben Sie eine Kurzbezeichnung für die Darstellung in Kalkulationen an.", "Warnung", MessageBoxButton.OK, MessageBoxImage.Warning);
                ShortNameForCalculationTextBox.Focus();
                return false;
            }
            
            float calcFactor = 0f;
            // An empty factor fails to parse and is rejected. NumberStyles.Any with de-DE also
            // accepts group separators, so "1.000,5" becomes 1000.5.
            if (!float.TryParse(CalculationFactorTextBox.Text, NumberStyles.Any, CultureInfo.CreateSpecificCulture("de-DE"), out calcFactor))
            {
                MessageBox.Show("Bitte geben Sie einen Umrechnungsfaktor ein.", "Warnung", MessageBoxButton.OK, MessageBoxImage.Warning);
                CalculationFactorTextBox.Focus();
                return false;
            }
            return true;
        }

        private int getAccessMode()
        {
            return this.currentAccessMode;
        }

        /// <summary>
        /// Values other than the new and update constants are ignored and leave the current mode
        /// and the controls unchanged.
        /// </summary>
        private void setAccessMode(int mode)
        {
            if (mode == this.ACCESS_MODE_NEW)
            {
                currentAccessMode = ACCESS_MODE_NEW;
                // Checking the radio button raises ModeNewRadioButton_Checked, which sets the
                // label text and clears the form. UnselectAll then raises SelectionChanged with a
                // null value, which that handler skips.
                this.ModeNewRadioButton.IsChecked = true;
                this.ModeNewRadioButtonLabel.Visibility = Visibility.Visible;
                this.ModeUpdateRadioButtonLabel.Visibility = Visibility.Hidden;
                DeleteFunctionality.Visibility = Visibility.Hidden;

                // The "new" button is disabled while already in new mode, and the delete area is
                // hidden because there is no selected unit to delete.
                NewEntityButton.IsEnabled = false;
                NameTextBox.Focus();
                EntitiesListBox.UnselectAll();
            }
            else if (mode == this.ACCESS_MODE_UPDATE)
            {
                currentAccessMode = ACCESS_MODE_UPDATE;
                this.ModeUpdateRadioButton.IsChecked = true;
                this.ModeUpdateRadioButtonLabel.Visibility = Visibility.Visible;
                this.ModeNewRadioButtonLabel.Visibility = Visibility.Hidden;
                // In update mode the delete area is shown and the "new" button is enabled, so the
                // user can leave the selected unit.
                DeleteFunctionality.Visibility = Visibility.Visible;
 
                NewEntityButton.IsEnabled = true;
            }
        }

        /// <summary>
        /// Shows a status message and fades it out.
        /// </summary>
        /// <param name="message">The message to show.</param>
        /// <param name="color">The background color of the status message.</param>
        private void showStatusMessage(string message, string color)
        {
            StatusMessage.Text = message;
            // The colour argument is a string, for example DorravexStatusMessages.SUCCESS, that
            // ColorConverter turns into a Color for the panel background.
            StatusPanel.Background = new SolidColorBrush((Color)System.Windows.Media.ColorConverter.ConvertFromString(color));
            StatusPanel.Visibility = Visibility.Visible;

            // The shared animation is applied to the panel's Opacity through a storyboard, and the
            // Completed handler then hides the panel so it takes no further space or clicks.
            DoubleAnimation animation = DorravexStatusMessages.GetDoubleAnimation();
            Storyboard storyBoard = new Storyboard
            {
                Children = { animation }
            };

            Storyboard.SetTarget(animation, StatusPanel);
            Storyboard.SetTargetProperty
                (animation, new PropertyPath(UIElement.OpacityProperty));
            storyBoard.Completed += (s, e) =>
            {
                StatusPanel.Visibility = Visibility.Hidden;
            };
            storyBoard.Begin();
        }
    }
}
