/*
 * A WPF user control for maintaining units. It lists every unit in a list box and edits one in a
 * form. Saving either inserts a new unit or updates the selected one, and it rejects a name that
 * another unit already uses. A unit is deleted only if no article references it. The field
 * currentAccessMode decides which save path runs and which controls are visible. setAccessMode
 * checks the matching radio button, and that radio button's Checked handlers update the label and
 * clear the form. After any change, the list is reloaded from storage and the application is
 * notified with "ArticleUnits".
 */
using DorraVexBusinessObjects.Domain;
using DorraVexBusinessObjects.Persistence;
using NHibernate;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace DorraVex.Screens
{
    public partial class PropertiesArticleUnits : UserControl
    {
        /// <summary>
        /// Mode codes held in currentAccessMode. setAccessMode reacts only to NEW and UPDATE, so
        /// UNDEFINED appears only as the field's starting value.
        /// </summary>
        private int ACCESS_MODE_NEW = 0;
        private int ACCESS_MODE_UPDATE = 1;
        private int ACCESS_MODE_UNDEFINED = -1;
        
        /// <summary>
        /// Starts equal to ACCESS_MODE_UNDEFINED until UserControl_Loaded switches it to NEW.
        /// SaveButton_Click uses it to choose between inserting and updating.
        /// </summary>
        private int currentAccessMode = -1;
        /// <summary>
        /// Ensures the lists are filled and the mode is set only on the first Loaded event, even if
        /// Loaded is raised again later.
        /// </summary>
        private bool layoutIsUpToDate = false;
       
        public PropertiesArticleUnits()
        {
            InitializeComponent();
        } 

        private void initializeUnits(PersistenceManager pm)
        {
            // Binds a fresh collection of all units. Because SelectedValuePath is "Id",
            // SelectedValue is the unit's integer Id, which EntitiesListBox_SelectionChanged casts
            // to int.
            ICollection<Unit> list = pm.GetArticleMasterDataManager().GetAllUnits();
            EntitiesListBox.ItemsSource = list;
            EntitiesListBox.DisplayMemberPath = "Name";
            EntitiesListBox.SelectedValuePath = "Id";
        }

        
        private void initializeUnitTypes(PersistenceManager pm)
        {
            // Two fixed choices whose Id is the unit type constant. This lets other handlers
            // compare SelectedValue directly with STATIC_UNIT_TYPE and DYNAMIC_UNIT_TYPE.
            ICollection<OutputClass> itemsList = new List<OutputClass>();
            itemsList.Add(new OutputClass{Id = ArticleMasterDataManager.STATIC_UNIT_TYPE, Name = "statisch (fester Faktor)"});
            itemsList.Add(new OutputClass{Id = ArticleMasterDataManager.DYNAMIC_UNIT_TYPE, Name = "dynamisch (variabler Faktor)"});
            UnitTypeComboBox.ItemsSource = itemsList;
            UnitTypeComboBox.DisplayMemberPath = "Name";
            UnitTypeComboBox.SelectedValuePath = "Id";
        }


        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (!this.layoutIsUpToDate)
            {
                // The persistence manager is shared through the application object, so every
                // handler works against the same session.
                DorraVexApplication app = ((DorraVexApplication)(Application.Current));
                PersistenceManager pm = app.PersistenceManager;
                this.initializeUnits(pm);
                initializeUnitTypes(pm);
                // Starts in new mode. This also unselects the list and checks ModeNewRadioButton,
                // whose Checked handler clears the form when the button changes state.
                setAccessMode(ACCESS_MODE_NEW);

                this.layoutIsUpToDate = true;
            }
        }

        /// <summary>
        /// Show details of entity that was selected
        /// </summary>
        private void EntitiesListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            PersistenceManager pm = ((DorraVexApplication)(Application.Current)).PersistenceManager;

            // SelectedValue is null when setAccessMode(NEW) calls UnselectAll or when the list is
            // rebound. This check keeps those cases from loading a unit.
            if (EntitiesListBox.SelectedValue != null)
            {
                // The mode is switched first so the radio buttons and labels show update mode.
                // fillEntityFormValues then writes the unit's stored values into the form.
                setAccessMode(ACCESS_MODE_UPDATE);
                Unit unit = (Unit)pm.Get(typeof(Unit), (int)EntitiesListBox.SelectedValue);
                fillEntityFormValues(unit);
            } 
        }

        /// <summary>
        /// Adjust kind of access on selection
        /// </summary>
        private void UnitTypeComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // No item is selected right after ItemsSource is set. The check avoids casting a null
            // SelectedValue.
            if (UnitTypeComboBox.SelectedItem != null)
            {
                // static unit => user may enter calculation factor
                if((int)UnitTypeComboBox.SelectedValue == ArticleMasterDataManager.STATIC_UNIT_TYPE)
                {
                    this.CalculationFactorTextBox.IsEnabled = true;
                }
                // dynamic unit => disable 
                else if ((int)UnitTypeComboBox.SelectedValue == ArticleMasterDataManager.DYNAMIC_UNIT_TYPE) 
                {
                    // Dynamic units have no fixed factor. The box is emptied, so on save TryParse
                    // fails and the stored CalculationFactor is 0.
                    this.CalculationFactorTextBox.Text = "";
                    this.CalculationFactorTextBox.IsEnabled = false;
                }
            }
        }
        
        private void ModeUpdateRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            // Skips the label update whenever this handler runs before ModeInformationLabel has
            // been assigned.
            if (this.ModeInformationLabel != null)
            {
                
                String text = "In der Liste ändern";
                this.ModeInformationLabel.Content = text;

            }

        }

        private void ModeNewRadioButton_Unchecked(object sender, RoutedEventArgs e)
        {
            // Falls back to new mode only if the control is loaded and currentAccessMode still
            // holds ACCESS_MODE_UNDEFINED.
            if (this.IsLoaded && getAccessMode() == ACCESS_MODE_UNDEFINED)
            {
                setAccessMode(ACCESS_MODE_NEW);
            }
        }

        private void ModeNewRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            if (this.ModeInformationLabel != null)
            {
                String text = "Zur Liste hinzufügen";
                this.ModeInformationLabel.Content = text;
                // Emptying the form whenever new mode becomes active keeps a previously shown
                // unit's values from being saved as a new unit.
                this.clearEntityFormValues();
            }
        }
        
        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            // validateForm shows its own warning and focuses the faulty field, so the save simply
            // stops here.
            if (!this.validateForm())
            {
                return;
            }

            if (this.getAccessMode() == this.ACCESS_MODE_UNDEFINED)
            {
                MessageBox.Show("Access mode is undefined...");
            }

            // The first flag is set only when an update changes the name. The second is set after
            // an insert or an update. Both are read after the try block to decide whether to
            // reload the list and clear the form.
            Boolean durchgefuehrteAenderung = false;
            Boolean durchgefuehrterZusatz = false;
            PersistenceManager pm = ((DorraVexApplication)(Application.Current)).PersistenceManager;
            try
            {
                // This transient unit collects the form values. In new mode it is saved itself. In
                // update mode its values are only copied onto the unit loaded from storage.
                Unit unit = new Unit();
                unit.Name = this.NameTextBox.Text;
                unit.ShortName = this.ShortNameTextBox.Text;
                unit.ShortNameForCalculation = this.ShortNameForCalculationTextBox.Text;
                float calcFactor = 0;
                // Parsed with German culture, so "1,5" gives 1.5. NumberStyles.Any also accepts
                // group separators, so "1.000" gives 1000. If parsing fails, the out value is 0.
                float.TryParse(this.CalculationFactorTextBox.Text, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.CreateSpecificCulture("de-DE"), out calcFactor);
                unit.CalculationFactor = calcFactor;
                // validateForm has already required a selected item, so SelectedValue holds a unit
                // type Id.
                unit.UnitType = (int)this.UnitTypeComboBox.SelectedValue;

                // Überprüfung nach Objekt, welches bereits Eigenschaft Bezeichnung gemeinsam mit anzulegendem Objekt hat
                Unit geleseneEntity = pm.GetArticleMasterDataManager().GetUnitByName(unit.Name);

                // Clears the session after the name lookup. This means the unit read for the
                // duplicate check is no longer held when the unit is saved or loaded again for
                // update.
                pm.Clear();

                pm.BeginTransaction();
                if (this.getAccessMode() == this.ACCESS_MODE_NEW)
                {
                    // Objekt mit dieser Eigenschaft Bezeichnung nicht gefunden
                    if (geleseneEntity == null)
                    {
                        // Insert path, reached only when no unit with this name exists.
                        pm.Save(unit);
                        durchgefuehrterZusatz = true;
                    }
                    // Objekt mit dieser Eigenschaft Bezeichnung gefunden => Hinweistext ausgeben und Änderung nicht durchführen
                    else
                    {
                        MessageBox.Show("Es ist bereits eine Einheit mit der Bezeichnung '" + unit.Name + "' vorhanden.",
                                    "Warnung",
                                    MessageBoxButton.OK,
                                    MessageBoxImage.Warning);
                            
                        // The duplicate name is rejected. Rolling back and returning leaves both
                        // flags false, so the list and form stay as they are.
                        pm.RollbackTransaction();
                        return;
                    }
                }
                else if (this.getAccessMode() == this.ACCESS_MODE_UPDATE)
                {
                    // IdTextBox was filled by fillEntityFormValues. A non-numeric value throws
                    // here and is handled by the catch block, which rolls back.
                    unit.Id = int.Parse(this.IdTextBox.Text);

                    // Loads the stored row so the name comparison below is against the saved name,
                    // not the form.
                    Unit netUnit = (Unit)pm.Get(typeof(Unit), unit.Id);

                    // Änderung der Eigenschaft Bezeichnung
                    if (netUnit.Name != unit.Name)
                    {
                        // Only a rename needs a list reload, because the list shows Name.
                        durchgefuehrteAenderung = true;
                    }

                    netUnit.Name = unit.Name;
                    netUnit.ShortName = unit.ShortName;
                    netUnit.ShortNameForCalculation = unit.ShortNameForCalculation;
                    netUnit.CalculationFactor = unit.CalculationFactor;
                    netUnit.UnitType = unit.UnitType;

                    // Detaches netUnit. The Update call below reattaches it and writes every
                    // copied field.
                    pm.Clear();
                    
                    if (unit.Id > 0)
                    {
                        // Objekt mit dieser Eigenschaft Bezeichnung gefunden, entweder die gleiche oder kein Objekt vorhanden
                        if (geleseneEntity == null || (geleseneEntity.Id == unit.Id))
                        {
                            pm.Update(netUnit);
                            // Set in update mode too. The checks after the try block require new
                            // mode for this flag, so an update without a rename neither reloads
                            // the list nor clears the form.
                            durchgefuehrterZusatz = true;
                        }
                        // Objekt mit dieser Eigenschaft Bezeichnung, was nicht von der gleichen ist, gefunden => Hinweistext ausgeben und Änderung nicht durchführen
                        else
                        {
                            MessageBox.Show("Es ist bereits eine andere Einheit mit der Bezeichnung '" + unit.Name + "' vorhanden. Die Änderung könnte nicht durchgeführt werden.",
                                "Warnung",
                                MessageBoxButton.OK,
                                MessageBoxImage.Warning);
                                pm.RollbackTransaction();
                                return;
                        }
                    }
                    else
                    {
                        MessageBox.Show("Die Einheit mit der Id '" + unit.Id.ToString() + "' konnte nicht gefunden werden.",
                                        "Warnung",
                                        MessageBoxButton.OK,
                                        MessageBoxImage.Warning);
                        return;
                    }
                }
                pm.CommitTransaction();
                // The status panel shows the success text and fades out (see showStatusMessage).
                this.showStatusMessage("Speichern erfolgreich", UIControls.DorravexStatusMessages.SUCCESS);

            }
            catch (Exception excp)
            {
                // Any exception in the block, including a bad Id or a persistence failure, rolls
                // back the open transaction and shows the exception message.
                pm.RollbackTransaction();
                MessageBox.Show("Beim Speichern ist ein Fehler aufgetreten: " + excp.Message,
                    "Warnung",
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning);
                    
            }

            // Examples: renaming in update mode reloads the list and notifies other screens.
            // Changing only the factor does neither. Inserting a new unit reloads, notifies and
            // clears the form.
            if (durchgefuehrteAenderung || (durchgefuehrterZusatz && getAccessMode() == ACCESS_MODE_NEW))
            {
                this.refreshEntitiesList();
                ((DorraVexApplication)(Application.Current)).notifyArticleMasterDataChanged("ArticleUnits"); 
            }
               
            // The form is cleared only after an insert so the next entry starts empty. After an
            // update the edited values stay visible.
            if (durchgefuehrterZusatz && getAccessMode() == ACCESS_MODE_NEW)
            {
                this.clearEntityFormValues();
            }
        }

        private void NewEntityButton_Click(object sender, RoutedEventArgs e)
        {
            // Switching to new mode unselects the list and, through the radio button's Checked
            // handler, clears the form.
            this.setAccessMode(this.ACCESS_MODE_NEW);
        }

        /// <summary>
        /// Asks for confirmation, then refuses if any article uses the unit and lists up to five of
        /// their names. Otherwise it deletes the unit. Afterwards it returns to new mode, reloads
        /// the list and notifies the application.
        /// </summary>
        private void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            // Prüfung auf Auswahl zu löschendem Einheitsobjekt
            if (this.IdTextBox.Text == null)
            {
                MessageBox.Show("Es wurde keine Einheit ausgewählt.",
                                 "Warnung",
                                 MessageBoxButton.OK,
                                 MessageBoxImage.Warning);
                return;
            }

            // Löschbestätigung
            MessageBoxResult result = MessageBox.Show("Soll die ausgewählte Einheit wirklich gelöscht werden?",
                                          "Löschen bestätigen",
                                          MessageBoxButton.YesNo,
                                          MessageBoxImage.Question);

            // Only a Yes answer continues. Any other answer leaves the data and the form as they
            // are.
            if (MessageBoxResult.Yes == result)
             {
                // Prüfung auf Verwendung zu löschender Einheit
                int netUnitId = int.Parse(this.IdTextBox.Text);
                PersistenceManager pm = ((DorraVexApplication)(Application.Current)).PersistenceManager;

                // The usage check and the delete run in one transaction.
                pm.BeginTransaction();

                try
                {
                    Unit netUnit = (Unit)pm.Get(typeof(Unit), netUnitId);
                    // Articles that reference the unit to be deleted.
                    ICollection<Article> articles = pm.GetArticleMasterDataManager().GetAllArticles(netUnit);
                    if (articles != null && articles.Count > 0)
                    {
                        // Im Hinweistext bis zu 5 betroffene Lebensmittel darstellen
                        String Lebensmittelnamen = "";
                        // Example: with 8 articles, five names are appended, then one "..." line,
                        // and the message gives the count 8. ElementAt on an ICollection
                        // enumerates from the start for each index.
                        for(int i = 0; i<articles.Count; i++)
                        {
                            if (i < 5)
                            {
                                Lebensmittelnamen += "\r\n" + articles.ElementAt(i).Name;
                            }
                            // Im Hinweistext ab dem 6. Lebensmittel die Auslassungspunkte setzen
                            else
                            {
                                Lebensmittelnamen += "\r\n" + "..." ;
                                break;
                            }
                        }

                        MessageBox.Show("Die Einheit kann nicht gelöscht werden, da sie den folgenden " + articles.Count + " Lebensmitteln zugeordnet ist:" + Lebensmittelnamen,
                                                "Warnung",
                                                MessageBoxButton.OK,
                                                MessageBoxImage.Warning);

                        // Nothing was changed, but the transaction is still committed to close it.
                        // The early return skips the mode reset and list reload below.
                        pm.CommitTransaction();
                        return;
                    }
                
                    pm.Delete(netUnit);
                    pm.CommitTransaction();
                    // After commit, clearing the session drops the deleted unit from the session
                    // cache.
                    pm.Clear();
                    
                    this.showStatusMessage("Löschen erfolgreich", UIControls.DorravexStatusMessages.SUCCESS);
                }
                catch (Exception excp)
                {
                    pm.RollbackTransaction();
                    MessageBox.Show("Beim Löschen der Einheit ist ein Fehler aufgetreten: " + excp.Message,
                        "Fehler",
                        MessageBoxButton.OK,
                        MessageBoxImage.Error);
                }
                // Runs after a successful delete and after a caught error alike. The list is
                // reloaded from storage either way, so it matches what is actually stored.
                this.setAccessMode(this.ACCESS_MODE_NEW);
                this.loadEntitiesList();
                ((DorraVexApplication)(Application.Current)).notifyArticleMasterDataChanged("ArticleUnits");
            }
        }

       
        private void loadEntitiesList()
        {
            // Rebinding ItemsSource resets the selection. The SelectionChanged handler ignores the
            // resulting null SelectedValue.
            DorraVexBusinessObjects.Persistence.ArticleMasterDataManager articleMasterDataManager = ((DorraVexApplication)(Application.Current)).PersistenceManager.GetArticleMasterDataManager();
            ICollection<Unit> list = null;
            list = articleMasterDataManager.GetAllUnits();
            EntitiesListBox.ItemsSource = list;
            EntitiesListBox.DisplayMemberPath = "Name";
            EntitiesListBox.SelectedValuePath = "Id";
        }

        private void refreshEntitiesList()
        {
            // Reloading is done by rebinding the whole list.
            this.loadEntitiesList();
        }

        
        private void clearEntityFormValues()
        {
            // Resets the text fields. SelectedIndex 0 picks the static type, added first in
            // initializeUnitTypes, and the factor box is enabled to match.
            this.NameTextBox.Text = "";
            this.ShortNameTextBox.Text = "";
            this.ShortNameForCalculationTextBox.Text = "";
            this.CalculationFactorTextBox.Text = "";
            this.UnitTypeComboBox.SelectedIndex = 0;
            this.CalculationFactorTextBox.IsEnabled = true;
        }

        /// <summary>
        /// Fill the form with all current values of the entity object
        /// </summary>
        private void fillEntityFormValues(Unit unit)
        {
            // IdTextBox holds the Id that SaveButton_Click and DeleteButton_Click parse.
            this.IdTextBox.Text = unit.Id.ToString();
            this.NameTextBox.Text = unit.Name;
            this.ShortNameTextBox.Text = unit.ShortName;
            this.ShortNameForCalculationTextBox.Text = unit.ShortNameForCalculation;
            // Setting SelectedValue raises UnitTypeComboBox_SelectionChanged only if the value
            // changes. The branch below sets the factor box state anyway, so it is right even when
            // no event fires.
            this.UnitTypeComboBox.SelectedValue = unit.UnitType;
            if (unit.UnitType == ArticleMasterDataManager.DYNAMIC_UNIT_TYPE)
            {
                CalculationFactorTextBox.IsEnabled = false;
                CalculationFactorTextBox.Text = "";
            }
            else
            {
                this.CalculationFactorTextBox.IsEnabled = true;
                // Formatted with German culture to match the parsing in SaveButton_Click and
                // validateForm, so 1.5 is shown as "1,5".
                this.CalculationFactorTextBox.Text = unit.CalculationFactor.ToString(System.Globalization.CultureInfo.CreateSpecificCulture("de-DE")) ?? "";
            }
        }

        private Boolean validateForm()
        {
            // Checks run in order and stop at the first failure, showing a warning and focusing
            // that field. Only when every check passes is true returned.
            if (this.NameTextBox.Text == "")
            {
                MessageBox.Show("Bitte geben Sie eine Bezeichnung an.",
                                 "Warnung",
                                 MessageBoxButton.OK,
                                 MessageBoxImage.Warning);
                this.NameTextBox.Focus();
                return false;
            }
            if (this.ShortNameTextBox.Text == "")
            {
                MessageBox.Show("Bitte geben Sie eine Kurzbezeichnung an.",
                                 "Warnung",
                                 MessageBoxButton.OK,
                                 MessageBoxImage.Warning);
                this.ShortNameTextBox.Focus();
                return false;
            }
            if (this.UnitTypeComboBox.SelectedItem == null)
            {
                MessageBox.Show("Bitte wählen Sie einen Einheitstyp.",
                                 "Warnung",
                                 MessageBoxButton.OK,
                                 MessageBoxImage.Warning);
                this.UnitTypeComboBox.Focus();
                return false;
            }
            float faktor = 0;
            // A parseable factor is required only for static units. Dynamic units may leave the
            // box empty.
            if ((int)UnitTypeComboBox.SelectedValue == ArticleMasterDataManager.STATIC_UNIT_TYPE
                && !float.TryParse(this.CalculationFactorTextBox.Text, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.CreateSpecificCulture("de-DE"), out faktor))
            {
                MessageBox.Show("Bitte geben Sie einen Umrechnungsfaktor ein.",
                                 "Warnung",
                                 MessageBoxButton.OK,
                                 MessageBoxImage.Warning);
                this.CalculationFactorTextBox.Focus();
                return false;
            }
            if (this.ShortNameForCalculationTextBox.Text == "")
            {
                MessageBox.Show("Bitte geben Sie eine Kurzbezeichnung für die Darstellung in Kalkulationen an.",
                                 "Warnung",
                                 MessageBoxButton.OK,
                                 MessageBoxImage.Warning);
                this.ShortNameForCalculationTextBox.Focus();
                return false;
            }
            // Static units must use "g" or "ml", compared case-insensitively. Example: "G" passes,
            // "kg" is rejected.
            if ((int)UnitTypeComboBox.SelectedValue == ArticleMasterDataManager.STATIC_UNIT_TYPE && (ShortNameForCalculationTextBox.Text.ToLower() != "g" && ShortNameForCalculationTextBox.Text.ToLower() != "ml"))
            {
                MessageBox.Show("Bitte verwenden Sie als Kurznamen für die Darstellung in Kalkulationen nur 'g' oder 'ml'.",
                                 "Warnung",
                                 MessageBoxButton.OK,
                                 MessageBoxImage.Warning);
                this.ShortNameForCalculationTextBox.Focus();
                return false;
            }
            else if ((int)UnitTypeComboBox.SelectedValue == ArticleMasterDataManager.DYNAMIC_UNIT_TYPE
                && this.ShortNameForCalculationTextBox.Text != this.ShortNameTextBox.Text)
            {
                MessageBox.Show("Bitte verwenden Sie als Kurznamen für die Darstellung in Kalkulationen nur '" + this.ShortNameTextBox.Text + "'. " 
                    + "\r\nEs muss die gleiche Bezeichnung wie bei Kurzname verwendet werden.",
                                 "Warnung",
                                 MessageBoxButton.OK,
                                 MessageBoxImage.Warning);
                // Dynamic units need the calculation short name to equal the short name exactly.
                // The box is filled with that value so the next save attempt passes this check.
                this.ShortNameForCalculationTextBox.Text = this.ShortNameTextBox.Text;
                this.ShortNameForCalculationTextBox.Focus();
                
                return false;
            }
            return true;
        }

        // AccessMode-Methods
        private int getAccessMode()
        {
            return this.currentAccessMode;
        }

        /// <summary>
        /// Any value other than NEW or UPDATE, including UNDEFINED, leaves the mode and the
        /// controls unchanged.
        /// </summary>
        private void setAccessMode(int mode)
        {
            if (mode == this.ACCESS_MODE_NEW)
            {
                this.currentAccessMode = ACCESS_MODE_NEW;
                // Checking this radio button unchecks the update button and raises the Checked and
                // Unchecked handlers above.
                this.ModeNewRadioButton.IsChecked = true;
                this.ModeNewRadioButtonLabel.Visibility = Visibility.Visible;
                this.ModeUpdateRadioButtonLabel.Visibility = Visibility.Hidden;
                this.DeleteFunctionality.Visibility = Visibility.Hidden;
                // The new-entity button is disabled while already in new mode and enabled again in
                // update mode.
                this.NewEntityButton.IsEnabled = false;
                this.NameTextBox.Focus();
                // UnselectAll raises EntitiesListBox_SelectionChanged with a null SelectedValue,
                // which that handler ignores.
                this.EntitiesListBox.UnselectAll();
            }
            else if (mode == this.ACCESS_MODE_UPDATE)
            {
                this.currentAccessMode = ACCESS_MODE_UPDATE;
                // The form is not cleared here. The caller fills it with the selected unit right
                // afterwards.
                this.ModeUpdateRadioButton.IsChecked = true;
                this.ModeUpdateRadioButtonLabel.Visibility = Visibility.Visible;
                this.ModeNewRadioButtonLabel.Visibility = Visibility.Hidden;
                this.DeleteFunctionality.Visibility = Visibility.Visible;
                this.NewEntityButton.IsEnabled = true;
            }
        }

        /// <summary>
        /// Shows the given message in the status message area with the given background color
        /// </summary>
        private void showStatusMessage(string message, string color)
        {
            this.StatusMessage.Text = message;
            // The color string is converted by ColorConverter. A string it cannot read throws, so
            // callers pass a DorravexStatusMessages value.
            this.StatusPanel.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString(color));
            this.StatusPanel.Visibility = Visibility.Visible;
            DoubleAnimation animation = UIControls.DorravexStatusMessages.GetDoubleAnimation();

            Storyboard storyboard = new Storyboard();
            storyboard.Children.Add(animation);
            // The animation from DorravexStatusMessages is aimed at the panel's Opacity, so the
            // message fades out.
            Storyboard.SetTarget(animation, this.StatusPanel);
            Storyboard.SetTargetProperty(animation, new System.Windows.PropertyPath(UIElement.OpacityProperty));

            // set handler to set sp visibility to Hidden after animation
            storyboard.Completed += delegate(object itsender, EventArgs itargs)
            {
                // When the animation finishes, the panel is hidden until the next status message
                // makes it visible again.
                this.StatusPanel.Visibility = Visibility.Hidden;
            };
            storyboard.Begin();
        }
    }


}
