/*
 * Provides a WPF screen for maintaining output types, with a list of existing entries and a form
 * for name, planning class and position. Picking a list entry loads it from persistence and
 * switches to update mode. The New button and a delete switch back to new mode. Save validates the
 * form, checks that the name is unique and then inserts or updates inside a transaction.
 * Afterwards it reloads the list and notifies other screens. currentAccessMode is the shared state
 * that decides both which form controls are shown and which branch Save takes; layoutIsUpToDate
 * lets UserControl_Loaded skip its setup once the screen has been initialized.
 */
using DorraVex.UIControls;
using DorraVexBusinessObjects.Domain;
using DorraVexBusinessObjects.Persistence;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;


namespace DorraVex.Screens
{
    /// <summary>
    /// Interaktionslogik für AccountingOutputTypes.xaml
    /// </summary>
    public partial class AccountingOutputTypes : UserControl
    {

        /// <summary>
        /// Mode values compared against currentAccessMode; -1 means no mode has been chosen yet,
        /// which ModeNewRadioButton_Unchecked and SaveButton_Click test for.
        /// </summary>
        private int ACCESS_MODE_UNDEFINED = -1;
        private int ACCESS_MODE_NEW = 0;
        private int ACCESS_MODE_UPDATE = 1;

        /// <summary>
        /// Only setAccessMode writes this, and only NEW or UPDATE, so once it has been called the
        /// mode never returns to -1.
        /// </summary>
        private int currentAccessMode = -1;

        /// <summary>
        /// UserControl_Loaded runs its setup only while this is false; both refreshMasterData and
        /// UserControl_Loaded leave it true when they finish.
        /// </summary>
        private bool layoutIsUpToDate = false;

        

        public AccountingOutputTypes()
        {
            InitializeComponent();
        }
        #region initialization
        /// <summary>
        /// A null part or "OutputTypes" reloads the list; any other part name leaves the screen as
        /// it is.
        /// </summary>
        public void refreshMasterData(String part)
        {
            layoutIsUpToDate = false;
            PersistenceManager pm = ((DorraVexApplication)Application.Current).PersistenceManager;

            if (part == null || part == "OutputTypes")
            {
                initializeOutputTypes(pm);
            }

            layoutIsUpToDate = true;
        }

        private void initializeOutputTypes(PersistenceManager pm)
        {
            // The list shows each entry's Name, and SelectedValue yields its Id, which
            // EntitiesListBox_SelectionChanged casts to int.
            ICollection<OutputType> data = pm.GetAccountingMasterDataManager().GetAllOutputTypes();

            EntitiesListBox.ItemsSource = data;
            EntitiesListBox.DisplayMemberPath = "Name";
            EntitiesListBox.SelectedValuePath = "Id";
        }

        private void initializeOutputClasses(PersistenceManager pm)
        {
            // The two planning classes are built in code; their Ids are the manager's constants
            // and are the values stored in OutputType.OutputClass.
            ICollection<OutputClass> data = new List<OutputClass>(2);
            data.Add(new OutputClass { Id = AccountingMasterDataManager.OUTPUT_PER_MEAL_CLASS, Name = "Planung nach Portionen" });
            data.Add(new OutputClass { Id = AccountingMasterDataManager.OUTPUT_PER_COSTS_CLASS, Name = "Planung nach Jahressumme" });

            OutputClassComboBox.ItemsSource = data;
            OutputClassComboBox.DisplayMemberPath = "Name";
            OutputClassComboBox.SelectedValuePath = "Id";
        }
        #endregion

        #region event handlers

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Classes are loaded before types, then the form is put into new mode with position
            // "0".
            if(!layoutIsUpToDate)
            {
                PersistenceManager pm = ((DorraVexApplication)Application.Current).PersistenceManager;
                
                initializeOutputClasses(pm);
                initializeOutputTypes(pm);

                //show new entity form and hide details / delete methods
                setAccessMode(ACCESS_MODE_NEW);

                PositionTextBox.Text = "0";

                layoutIsUpToDate = true;
                


            }
        }

        #endregion
        #region control event handlers

        private void EntitiesListBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            PersistenceManager pm = ((DorraVexApplication)Application.Current).PersistenceManager;

            // UnselectAll in setAccessMode makes SelectedValue null, so that deselection falls
            // through here instead of switching back to update mode. The entity is fetched again
            // by Id rather than taken from the list item.
            if(EntitiesListBox.SelectedValue != null)
            {
                //enable update mode
                setAccessMode(ACCESS_MODE_UPDATE);

                //fill form
                OutputType c = (OutputType)pm.Get(typeof(OutputType),(int)EntitiesListBox.SelectedValue);

                // This also fills IdTextBox, which Save and Delete parse in update mode.
                fillEntityFormValues(c);
            }
            
        }

        /// <summary>
        /// The null check skips the label update when the handler runs before the label exists.
        /// </summary>
        private void ModeUpdateRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            if (ModeInformationLabel != null)
            {

                ModeInformationLabel.Content = "In der Liste ändern";
            }
        }

        /// <summary>
        /// Because setAccessMode never sets the mode back to undefined, this acts only before the
        /// first setAccessMode call.
        /// </summary>
        private void ModeNewRadioButton_Unchecked(object sender, RoutedEventArgs e)
        {
            // wenn der Bildschirm geladen wurde, aber die Formularmodus nicht initialisiert ist,
            // wird der Modus auf "Neu hinzufügen" eingestellt
            if (IsLoaded && getAccessMode() == ACCESS_MODE_UNDEFINED)
            {
                setAccessMode(ACCESS_MODE_NEW);
            }
        }

        /// <summary>
        /// Entering new mode blanks name, class and position so values of a previously selected
        /// entry are not carried into a new record.
        /// </summary>
        private void ModeNewRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            if (ModeInformationLabel != null)
            {
                ModeInformationLabel.Content = "Zur Liste hinzufügen";
                clearEntityFormValues();
            }
        }

        /// <summary>
        /// Save flow: validate, build a detached object from the form, look up any entry with the
        /// same name, then insert or update in one transaction, commit, show status, and refresh
        /// when something changed.
        /// </summary>
        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            //save

            //sichtbe Daten übernehmen
            if (!validateForm())
            {
                return;
            }

            if(getAccessMode() == ACCESS_MODE_UNDEFINED)
            {
                MessageBox.Show("Access mode is undefined...");
            }

            // The three *Changed flags are only set in update mode; needRefreshing becomes true
            // once Save or Update has been called.
            bool positionChanged = false, nameChanged = false, outputClassChanged = false, needRefreshing = false;
            PersistenceManager pm = ((DorraVexApplication)Application.Current).PersistenceManager;
            
            try
            {
                // A new object collects the form values; in update mode these are copied onto the
                // stored instance instead of being saved directly.
                OutputType OutputType = new OutputType();

                OutputType.Name = NameTextBox.Text;
                OutputType.OutputClass = (int) OutputClassComboBox.SelectedValue;

                // An empty position leaves OrderPosition at its default. Otherwise it is parsed
                // with German culture and NumberStyles.Any, as in validateForm, so "1.000" reads
                // as 1000.
                if (PositionTextBox.Text != "")
                {
                    OutputType.OrderPosition = int.Parse(PositionTextBox.Text, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.CreateSpecificCulture("de-DE"));
                }

                // Looked up before the session is cleared; afterwards only whether it exists and
                // its Id are used.
                OutputType checkForExisting = pm.GetAccountingMasterDataManager().GetOutputTypeByName(OutputType.Name);

                // Clear session before any save(),update()
                pm.Clear();

                pm.BeginTransaction();

                // In new mode an insert happens only when no entry has this name; a duplicate
                // rolls back the open transaction and returns before any refresh.
                if (getAccessMode() == ACCESS_MODE_NEW)
                {
                    if (checkForExisting == null)
                    {
                        pm.Save(OutputType);
                        needRefreshing = true;
                    }
                    else
                    {
                        MessageBox.Show("Es ist bereits eine Leistungsart mit der Bezeichnung '" + OutputType.Name + "' vorhanden.", "Warnung", MessageBoxButton.OK, MessageBoxImage.Warning);
                        pm.RollbackTransaction();
                        return;
                    }

                }
                else if (getAccessMode() == ACCESS_MODE_UPDATE)
                {
                    // The Id comes from IdTextBox as filled by fillEntityFormValues.
                    OutputType.Id = int.Parse(IdTextBox.Text);


                    // Each field of the stored entity is compared with the form to decide whether
                    // the list and other screens need refreshing, then the form values are copied
                    // onto it.
                    OutputType changed = (OutputType) pm.Get(typeof(OutputType), OutputType.Id);

                    if (changed.Name != OutputType.Name)
                    {
                        nameChanged = true;
                    }
                    if (changed.OrderPosition != OutputType.OrderPosition)
                    {
                        positionChanged = true;
                    }
                    if(changed.OutputClass != OutputType.OutputClass)
                    {
                        outputClassChanged = true;
                    }

                    changed.Name = OutputType.Name;
                    changed.OutputClass = OutputType.OutputClass;
                    changed.OrderPosition = OutputType.OrderPosition;

                    pm.Clear();

                    // A non-positive Id is reported as not found and rolls back.
                    if (OutputType.Id > 0)
                    {
                        // check if newly given name belongs to an other output type 
                        if (checkForExisting == null || checkForExisting.Id == OutputType.Id)
                        {
                            pm.Update(changed);
                            needRefreshing = true;
                        }
                        else
                        {
                            MessageBox.Show("Es ist bereits eine andere Leistungsart mit der Bezeichnung '" + OutputType.Name + "' vorhanden. Die Änderung könnte nicht durchgeführt werden.", "Warnung", MessageBoxButton.OK, MessageBoxImage.Warning);
                            pm.RollbackTransaction();
                            return;
                        }

                    }
                    else
                    {
                        MessageBox.Show("Die Leistungsart mit der Id '" + OutputType.Id.ToString() + "' konnte nicht gefunden werden.", "Warnung", MessageBoxButton.OK, MessageBoxImage.Warning);
                        pm.RollbackTransaction();
                        return;
                    }

                }

                pm.CommitTransaction();

                showStatusMessage("Speichern erfolgreich", DorravexStatusMessages.SUCCESS);

            }
            catch (Exception ex)
            {
                // Any exception, including a failed parse or cast, rolls back and reports it;
                // flags already set before the failure still trigger the refresh below.
                pm.RollbackTransaction();
                MessageBox.Show("Beim Speichern ist ein Fehler aufgetreten: " + ex.Message, "Warnung", MessageBoxButton.OK, MessageBoxImage.Warning);
            }

            // Refreshes when an update changed any field or an insert was made; an unchanged
            // update commits without reloading. After a successful insert the form is also cleared
            // for the next entry.
            if((nameChanged || positionChanged || outputClassChanged || (needRefreshing && getAccessMode() == ACCESS_MODE_NEW)))
            {
                refreshEntitiesList();

                // inform all other screens about the changed output types
                ((DorraVexApplication)Application.Current).notifyArticleMasterDataChanged("OutputTypes");
            }
            
            //reset access mode to new entity
            if (needRefreshing && getAccessMode() == ACCESS_MODE_NEW)
                clearEntityFormValues();

        }

        /// <summary>
        /// Deselects the list and hides delete, so the next Save inserts.
        /// </summary>
        private void NewEntityButton_Click(object sender, RoutedEventArgs e)
        {
            //reset access mode to new entity
            setAccessMode(ACCESS_MODE_NEW);
        }

        /// <summary>
        /// Asks for confirmation, then deletes the entry whose Id is in IdTextBox.
        /// </summary>
        private void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            if (IdTextBox.Text == null)
            {
                MessageBox.Show("Es wurde keine Leistungsart ausgewählt.", "Warnung", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            if (MessageBox.Show("Soll die Leistungsart wirklich gelöscht werden?", "Löschen bestätigen", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                int outputTypeId = int.Parse(IdTextBox.Text);

 

                PersistenceManager pm = ((DorraVexApplication)Application.Current).PersistenceManager;

                // The transaction is opened before the try; lookup, delete and commit run inside
                // it, and the session is cleared only after a successful commit.
                pm.BeginTransaction();

                try
                {
                    OutputType del = (OutputType)pm.Get(typeof(OutputType), outputTypeId);
                  
                    pm.Delete(del);

                    pm.CommitTransaction();

                    // clear session
                    pm.Clear();

                    showStatusMessage("Löschen erfolgreich", DorravexStatusMessages.SUCCESS);
                }
                catch (Exception ex)
                {
                    // Success and failure both end the same way: the form returns to new mode, the
                    // list is reloaded and other screens are notified.
                    pm.RollbackTransaction();
                    MessageBox.Show("Beim Löschen der Leistungsart ist ein Fehler aufgetreten: " + ex.Message, "Fehler", MessageBoxButton.OK, MessageBoxImage.Error);
                }

                //reset form
                setAccessMode(ACCESS_MODE_NEW);

                //refresh list
                loadEntitiesList();

                // inform all other screens about the changed output types
                ((DorraVexApplication)Application.Current).notifyArticleMasterDataChanged("OutputTypes");
            }

        }

        #endregion

        #region helper methods

        /// <summary>
        /// Assigning a new ItemsSource replaces the displayed entries and drops the current
        /// selection.
        /// </summary>
        private void loadEntitiesList()
        {
            AccountingMasterDataManager amdm = ((DorraVexApplication)Application.Current).PersistenceManager.GetAccountingMasterDataManager();


            ICollection<OutputType> data = null;

            data = amdm.GetAllOutputTypes();


            EntitiesListBox.ItemsSource = data;
            EntitiesListBox.DisplayMemberPath = "Name";
            EntitiesListBox.SelectedValuePath = "Id";
        }

        private void refreshEntitiesList()
        {
            loadEntitiesList();
        }

        /// <summary>
        /// IdTextBox is left as it is; index 0 selects the per-meal class, the first one added in
        /// initializeOutputClasses.
        /// </summary>
        private void clearEntityFormValues()
        {
            NameTextBox.Text = "";
            OutputClassComboBox.SelectedIndex = 0;
            PositionTextBox.Text = "0";
        }

        /// <summary>
        /// Setting SelectedValue to the stored int picks the OutputClass item whose Id matches,
        /// through SelectedValuePath.
        /// </summary>
        private void fillEntityFormValues(OutputType outputType)
        {
            IdTextBox.Text = outputType.Id.ToString();
            NameTextBox.Text = outputType.Name;
            OutputClassComboBox.SelectedValue = outputType.OutputClass;
            PositionTextBox.Text = outputType.OrderPosition.ToString() ?? "";
        }

        /// <summary>
        /// Checks name, then class, then position; the first failure shows a warning, focuses that
        /// field and returns false. An empty position is accepted, and the parsed number is
        /// discarded because Save parses it again with the same settings.
        /// </summary>
        private bool validateForm()
        {
            if (NameTextBox.Text == "")
            {
                MessageBox.Show("Bitte geben Sie eine Bezeichnung an.", "Warnung", MessageBoxButton.OK, MessageBoxImage.Warning);
                NameTextBox.Focus();
                return false;
            }
            
            if (OutputClassComboBox.SelectedValue == null)
            {
                MessageBox.Show("Bitte wählen Sie Planungsart aus.", "Warnung", MessageBoxButton.OK, MessageBoxImage.Warning);
                OutputClassComboBox.Focus();
                return false;
            }


            int position = 0;

            if (PositionTextBox.Text != "" && !int.TryParse(PositionTextBox.Text, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.CreateSpecificCulture("de-DE"), out position))
            {
                MessageBox.Show("Bitte geben Sie einen korrekten Wert für Position ein (Ganzzahl).", "Warnung", MessageBoxButton.OK, MessageBoxImage.Warning);
                PositionTextBox.Focus();
                return false;
            }


            return true;
        }

        private int getAccessMode()
        {
            return currentAccessMode;
        }

        /// <summary>
        /// Any value other than NEW or UPDATE changes nothing. New mode checks the New radio
        /// button, hides delete and disables the New button; update mode shows delete and
        /// re-enables New.
        /// </summary>
        private void setAccessMode(int mode)
        {
            if (mode == ACCESS_MODE_NEW)
            {
                currentAccessMode = ACCESS_MODE_NEW;
                ModeNewRadioButton.IsChecked = true;
                ModeNewRadioButtonLabel.Visibility = System.Windows.Visibility.Visible;
                ModeUpdateRadioButtonLabel.Visibility = System.Windows.Visibility.Hidden;

                DeleteFunctionality.Visibility = System.Windows.Visibility.Hidden;


                NewEntityButton.IsEnabled = false;

                //focus name cell
                NameTextBox.Focus();

                // This deselection raises SelectionChanged with a null value, which
                // EntitiesListBox_SelectionChanged ignores.
                EntitiesListBox.UnselectAll();

            }
            else if (mode == ACCESS_MODE_UPDATE)
            {
                currentAccessMode = ACCESS_MODE_UPDATE;

                ModeUpdateRadioButton.IsChecked = true;
                ModeUpdateRadioButtonLabel.Visibility = System.Windows.Visibility.Visible;
                ModeNewRadioButtonLabel.Visibility = System.Windows.Visibility.Hidden;

                DeleteFunctionality.Visibility = System.Windows.Visibility.Visible;

                NewEntityButton.IsEnabled = true;
            }
        }

        /// <summary>
        /// The color string is converted with ColorConverter, and the panel is faded by the shared
        /// opacity animation and hidden when the storyboard completes; each call builds a new
        /// storyboard.
        /// </summary>
        private void showStatusMessage(String message, String color)
        {
            StatusMessage.Text = message;
            this.StatusPanel.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString(color));
            this.StatusPanel.Visibility = Visibility.Visible;

            DoubleAnimation opacityAnimation = DorravexStatusMessages.GetDoubleAnimation();


            Storyboard storyboard = new Storyboard();
            storyboard.Children.Add(opacityAnimation);
            Storyboard.SetTarget(opacityAnimation, StatusPanel);
            Storyboard.SetTargetProperty(opacityAnimation, new PropertyPath(UIElement.OpacityProperty));

            storyboard.Completed += delegate(object sender, EventArgs e)
            {
                this.StatusPanel.Visibility = Visibility.Hidden;
            };


            storyboard.Begin();
        }


        #endregion
    }

    /// <summary>
    /// Id/Name pair used as the items of the planning-class combo box.
    /// </summary>
    public class OutputClass
    {

        public int Id { get; set; }
        public string Name { get; set; }
    }

}
