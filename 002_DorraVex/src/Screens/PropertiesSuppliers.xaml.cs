/*
 * Maintains the supplier master data: a list box shows every supplier from the application's
 * persistence manager, and a form beside it creates, edits or deletes one supplier. The shared
 * field currentAccessMode decides both which branch Save takes and which controls are shown.
 * setAccessMode switches it: to new mode on load or via the New button, and to update mode when a
 * list entry is picked. A list pick also loads that supplier into the form, including IdTextBox,
 * which Save and Delete later parse as the key. Save and Delete each run inside a persistence
 * transaction. After any change that the list shows, they reload the list and call
 * notifyArticleMasterDataChanged("Suppliers").
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using DorraVex.UIControls;
using DorraVexBusinessObjects.Persistence;
using DorraVexBusinessObjects.Domain;
using DorraVex.Utils;

namespace DorraVex.Screens
{
    public partial class PropertiesSuppliers : UserControl
    {
        /// <summary>
        /// Mode codes kept in currentAccessMode; -1 marks the state before Loaded has chosen a
        /// mode.
        /// </summary>
        private int ACCESS_MODE_UNDEFINED = -1;
        private int ACCESS_MODE_NEW = 0;
        private int ACCESS_MODE_UPDATE = 1;
        private int currentAccessMode = -1;
        /// <summary>
        /// WPF can raise Loaded more than once, for example when the control is re-added to the
        /// visual tree, so this flag makes the list load and the initial switch to new mode happen
        /// only the first time.
        /// </summary>
        private bool layoutIsUpToDate;

        public PropertiesSuppliers()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Binds the list to all suppliers, showing Name and using Id as SelectedValue;
        /// EntitiesListBox_SelectionChanged relies on that to cast SelectedValue to int.
        /// </summary>
        private void initializeSuppliers(PersistenceManager pm)
        {
            ICollection<Supplier> suppliers = pm.GetArticleMasterDataManager().GetAllSuppliers();
            EntitiesListBox.ItemsSource = suppliers;
            EntitiesListBox.DisplayMemberPath = "Name";
            EntitiesListBox.SelectedValuePath = "Id";
        }


        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (!layoutIsUpToDate)
            {
                PersistenceManager pm = ((DorraVexApplication)Application.Current).PersistenceManager;
                initializeSuppliers(pm);
                setAccessMode(ACCESS_MODE_NEW);
                layoutIsUpToDate = true;
            }
        }

        /// <summary>
        /// Also raised with nothing selected when setAccessMode(NEW) calls UnselectAll, which is
        /// why a null SelectedValue is ignored.
        /// </summary>
        private void EntitiesListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            PersistenceManager pm = ((DorraVexApplication)Application.Current).PersistenceManager;

            if (EntitiesListBox.SelectedValue != null)
            {
                setAccessMode(ACCESS_MODE_UPDATE);
                // The supplier is reloaded by id rather than taken from the list item, so the form
                // shows the stored values.
                Supplier supplier = (Supplier)pm.Get(typeof(Supplier), (int)EntitiesListBox.SelectedValue);
                fillEntityFormValues(supplier);
            }
        }

        private void ModeUpdateRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            // The label may not be assigned yet if the radio button is checked while the markup is
            // still being built.
            if (this.ModeInformationLabel != null)
            {
                string label = "In der Liste ändern";
                this.ModeInformationLabel.Content = label;
            }
        }

        private void ModeNewRadioButton_Unchecked(object sender, RoutedEventArgs e)
        {
            // Falls back to new mode only once the control is loaded and no mode has been chosen
            // yet.
            if (this.IsLoaded && getAccessMode() == this.ACCESS_MODE_UNDEFINED)
            {
                this.setAccessMode(ACCESS_MODE_NEW);
            }
        }

        private void ModeNewRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            if (this.ModeInformationLabel != null)
            {
                string label = "Zur Liste hinzufügen";
                this.ModeInformationLabel.Content = label;
                // Because setAccessMode(NEW) checks this radio button, every switch to new mode
                // clears the form here; IdTextBox is left as it is.
                this.clearEntityFormValues();
            }
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            // Validation runs before anything touches persistence; a failed check has already
            // shown its message and focused the field.
            if (!validateForm())
            {
                return;
            }

            // Neither save branch below matches an undefined mode, so in that case nothing is
            // saved or updated.
            if (getAccessMode() == this.ACCESS_MODE_UNDEFINED)
            {
                MessageBox.Show("Access mode is undefined...");
            }

            // hasChanged marks a rename in update mode and hasBeenSaved a successful write;
            // together they decide the list refresh and form reset after the try block.
            bool hasChanged = false;
            bool hasBeenSaved = false;
            PersistenceManager pm = ((DorraVexApplication)Application.Current).PersistenceManager;

            try
            {
                Supplier supplier = new Supplier();
                supplier.Name = this.NameTextBox.Text;
                supplier.CompanyName = this.CompanyNameTextBox.Text;
                supplier.Street = this.StreetTextBox.Text;
                supplier.Zipcode = this.ZipcodeTextBox.Text;
                supplier.City = this.CityTextBox.Text;
                supplier.Country = this.CountryTextBox.Text;
                supplier.ContactPerson = this.ContactPersonTextBox.Text;
                supplier.Phone = this.PhoneTextBox.Text;
                supplier.Fax = this.FaxTextBox.Text;
                supplier.Email = this.EmailTextBox.Text;
                supplier.Comment = this.CommentTextBox.Text;

                // Name lookup done once, before the transaction, and used as the uniqueness check
                // in both modes.
                Supplier existingSupplier = pm.GetArticleMasterDataManager().GetSupplierByName(supplier.Name);

                pm.Clear();
                pm.BeginTransaction();

                if (getAccessMode() == ACCESS_MODE_NEW)
                {
                    // A new supplier is stored only if no supplier already has that name;
                    // otherwise the transaction is rolled back and the method returns with both
                    // flags false, so the form keeps the input.
                    if (existingSupplier == null)
                    {
                        pm.Save(supplier);
                        hasBeenSaved = true;
                    }
                    else
                    {
                        MessageBox.Show("Es ist bereits ein Lieferant mit der Bezeichnung '" + supplier.Name + "' vorhanden.",
                                        "Warnung", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        pm.RollbackTransaction();
                        return;
                    }
                }
                else if (getAccessMode() == ACCESS_MODE_UPDATE)
                {
                    // The key comes from IdTextBox, filled by fillEntityFormValues; text that
                    // isn't a number makes int.Parse throw, which the catch below turns into a
                    // rollback and an error message.
                    supplier.Id = int.Parse(IdTextBox.Text);

                    Supplier suppToUpdate = (Supplier)pm.Get(typeof(Supplier), supplier.Id);

                    // The list shows only names, so only a rename needs a list refresh; changing
                    // just the phone, for example, leaves hasChanged false.
                    if (suppToUpdate.Name != supplier.Name)
                    {
                        hasChanged = true;
                    }

                    suppToUpdate.Name = supplier.Name;
                    suppToUpdate.CompanyName = supplier.CompanyName;
                    suppToUpdate.Street = supplier.Street;
                    suppToUpdate.Zipcode = supplier.Zipcode;
                    suppToUpdate.City = supplier.City;
                    suppToUpdate.Country = supplier.Country;
                    suppToUpdate.ContactPerson = supplier.ContactPerson;
                    suppToUpdate.Phone = supplier.Phone;
                    suppToUpdate.Fax = supplier.Fax;
                    suppToUpdate.Email = supplier.Email;
                    suppToUpdate.Comment = supplier.Comment;

                    pm.Clear();

                    if (supplier.Id > 0)
                    {
                        // A match on the same id is the supplier being edited. Example: editing
                        // supplier 7 without renaming finds supplier 7 and updates, but renaming
                        // it to a name held by supplier 9 is rejected.
                        if (existingSupplier == null || (existingSupplier.Id == supplier.Id))
                        {
                            pm.Update(suppToUpdate);
                            hasBeenSaved = true;
                        }
                        else
                        {
                            MessageBox.Show("Es ist bereits ein anderer Lieferant mit der Bezeichnung '" + supplier.Name + "' vorhanden. " +
                                            "Die Änderung könnte nicht durchgeführt werden.",
                                             "Warnung", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                            pm.RollbackTransaction();
                            return;
                        }
                    }
                    else
                    {
                        MessageBox.Show("Der Lieferant mit der Id '" + supplier.Id.ToString() + "' konnte nicht gefunden werden.",
                                        "Warnung", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        pm.RollbackTransaction();
                        return;
                    }
                }
                
                pm.CommitTransaction();
                this.showStatusMessage("Speichern erfolgreich", DorravexStatusMessages.SUCCESS);
            }
            catch (Exception ex)
            {
                // Any exception in the block rolls back, so a partly applied save is not
                // committed.
                pm.RollbackTransaction();
                MessageBox.Show("Beim Speichern ist ein Fehler aufgetreten: " + ex.Message, 
                                "Warnung", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }

            // The list is reloaded only when its visible content can differ: a new supplier was
            // added or an existing one renamed.
            if (hasChanged || (hasBeenSaved && getAccessMode() == ACCESS_MODE_NEW))
            {
                this.refreshEntitiesList();
                ((DorraVexApplication)Application.Current).notifyArticleMasterDataChanged("Suppliers");
            }

            // After a successful insert the form is emptied for the next entry; in update mode the
            // edited values stay visible.
            if (hasBeenSaved && getAccessMode() == ACCESS_MODE_NEW)
            {
                this.clearEntityFormValues();
            }
        }

        private void NewEntityButton_Click(object sender, RoutedEventArgs e)
        {
            setAccessMode(ACCESS_MODE_NEW);
        }

        private void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.IdTextBox.Text == null)
            {
                MessageBox.Show("Es wurde kein Lieferant ausgewählt.",
                                "Warnung", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            MessageBoxResult result = MessageBox.Show("Soll der ausgewählte Lieferant wirklich gelöscht werden?",
                                                        "Löschen bestätigen", MessageBoxButton.YesNo, MessageBoxImage.Question);
            // Everything below runs only after the user confirms with Yes.
            if (result == MessageBoxResult.Yes)
            {
                int suppId = int.Parse(this.IdTextBox.Text);
                PersistenceManager pm = ((DorraVexApplication)Application.Current).PersistenceManager;
                pm.BeginTransaction();
                try
                {
                    Supplier supp = (Supplier)pm.Get(typeof(Supplier), suppId);
                    ICollection<Article> article = pm.GetArticleMasterDataManager().GetAllArticles(supp);

                    // A supplier still used by articles is not deleted. The message names at most
                    // five of them, then "...": with 8 articles, indices 0 to 4 are listed and
                    // index 5 appends "..." and stops.
                    if (article != null && article.Count > 0)
                    {
                        string artNames = "";
                        for (int i = 0; i < article.Count; i++)
                        {
                            if (i < 5)
                            {
                                artNames += "\r\n" + article.ElementAt(i).Name;
                            }
                            else
                            {
                                artNames += "\r\n...";
                                break;
                            }
                        }
                        MessageBox.Show("Der Lieferant kann nicht gelöscht werden, da er den folgenden " +
                                        article.Count.ToString() + " Artikeln verwendet wird:" +
                                        artNames, "Warnung", MessageBoxButton.OK, MessageBoxImage.Exclamation);

                        // The transaction is committed without changes, and the return also skips
                        // the mode reset and list reload below.
                        pm.CommitTransaction();
                        return;
                    }

                    pm.Delete(supp);
                    pm.CommitTransaction();

                    pm.Clear();
                    this.showStatusMessage("Löschen erfolgreich", DorravexStatusMessages.SUCCESS);
                }
                catch (Exception ex)
                {
                    pm.RollbackTransaction();
                    MessageBox.Show("Beim Löschen des Lieferanten ist ein Fehler aufgetreten: " + ex.Message,
                                    "Fehler", MessageBoxButton.OK, MessageBoxImage.Hand);
                }
                // Reached after a successful delete and after a caught failure alike; it resets
                // the form to new mode and reloads the list.
                this.setAccessMode(ACCESS_MODE_NEW);
                ((DorraVexApplication)Application.Current).notifyArticleMasterDataChanged("Suppliers");
                this.loadEntitiesList();
            }

        }

        /// <summary>
        /// Reassigning ItemsSource replaces the whole list with a fresh query, using the same
        /// Name/Id binding as initializeSuppliers.
        /// </summary>
        private void loadEntitiesList()
        {
            PersistenceManager pm = ((DorraVexApplication)Application.Current).PersistenceManager;
            ArticleMasterDataManager amdManager = pm.GetArticleMasterDataManager();
            ICollection<Supplier> suppliers = null;

            suppliers = amdManager.GetAllSuppliers();
            EntitiesListBox.ItemsSource = suppliers;
            EntitiesListBox.DisplayMemberPath = "Name";
            EntitiesListBox.SelectedValuePath = "Id";
        }

        private void refreshEntitiesList()
        {
            this.loadEntitiesList();
        }

        /// <summary>
        /// IdTextBox is not cleared; a new-mode save never reads it.
        /// </summary>
        private void clearEntityFormValues()
        {
            this.NameTextBox.Text = "";
            this.CompanyNameTextBox.Text = "";
            this.StreetTextBox.Text = "";
            this.ZipcodeTextBox.Text = "";
            this.CityTextBox.Text = "";
            this.CountryTextBox.Text = "";
            this.ContactPersonTextBox.Text = "";
            this.PhoneTextBox.Text = "";
            this.FaxTextBox.Text = "";
            this.EmailTextBox.Text = "";
            this.CommentTextBox.Text = "";
        }

        /// <summary>
        /// Writes the key into IdTextBox, where SaveButton_Click and DeleteButton_Click read it
        /// back.
        /// </summary>
        private void fillEntityFormValues(Supplier supplier)
        {
            this.IdTextBox.Text = supplier.Id.ToString();
            this.NameTextBox.Text = supplier.Name;
            this.CompanyNameTextBox.Text = supplier.CompanyName;
            this.StreetTextBox.Text = supplier.Street;
            this.ZipcodeTextBox.Text = supplier.Zipcode;
            this.CityTextBox.Text = supplier.City;
            this.CountryTextBox.Text = supplier.Country;
            this.ContactPersonTextBox.Text = supplier.ContactPerson;
            this.PhoneTextBox.Text = supplier.Phone;
            this.FaxTextBox.Text = supplier.Fax;
            this.EmailTextBox.Text = supplier.Email;
            this.CommentTextBox.Text = supplier.Comment;
        }

        /// <summary>
        /// Only an exactly empty name is rejected, so a name of spaces passes. Email is optional
        /// but must satisfy RegexUtilities.IsEmail when given; the failing field receives focus.
        /// </summary>
        private bool validateForm()
        {
            if (this.NameTextBox.Text == "")
            {
                MessageBox.Show("Bitte geben Sie eine Bezeichnung an.", "Warnung",
                                MessageBoxButton.OK, MessageBoxImage.Exclamation);
                this.NameTextBox.Focus();
                return false;
            }
            if (this.EmailTextBox.Text != "" && !RegexUtilities.IsEmail(this.EmailTextBox.Text))
            {
                MessageBox.Show("Die angegebene Emailadresse ist ungültig.", "Warnung",
                                MessageBoxButton.OK, MessageBoxImage.Exclamation);
                this.EmailTextBox.Focus();
                return false;
            }
            return true;
        }

        private int getAccessMode()
        {
            return this.currentAccessMode;
        }

        /// <summary>
        /// Values other than new and update are ignored and leave everything unchanged.
        /// </summary>
        private void setAccessMode(int mode)
        {
            if (mode == ACCESS_MODE_NEW)
            {
                // The field is set before IsChecked so that the radio button handlers raised by
                // that assignment already see the new mode.
                this.currentAccessMode = ACCESS_MODE_NEW;
                this.ModeNewRadioButton.IsChecked = true;
                this.ModeNewRadioButtonLabel.Visibility = Visibility.Visible;
                this.ModeUpdateRadioButtonLabel.Visibility = Visibility.Collapsed;
                this.DeleteFunctionality.Visibility = Visibility.Collapsed;
                this.NewEntityButton.IsEnabled = false;
                this.NameTextBox.Focus();
                // Clearing the selection lets the same supplier be picked again, and the resulting
                // SelectionChanged with no selection is ignored.
                this.EntitiesListBox.UnselectAll();
            }
            else if (mode == ACCESS_MODE_UPDATE)
            {
                // Update mode leaves the list selection alone, since it is entered from that
                // selection.
                this.currentAccessMode = ACCESS_MODE_UPDATE;
                this.ModeUpdateRadioButton.IsChecked = true;
                this.ModeUpdateRadioButtonLabel.Visibility = Visibility.Visible;
                this.ModeNewRadioButtonLabel.Visibility = Visibility.Collapsed;
                this.DeleteFunctionality.Visibility = Visibility.Visible;
                this.NewEntityButton.IsEnabled = true;
            }
        }

        private void showStatusMessage(string message, string color)
        {
            this.StatusMessage.Text = message;
            // color is a string such as DorravexStatusMessages.SUCCESS, parsed by WPF's
            // ColorConverter into the panel background.
            this.StatusPanel.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString(color));
            this.StatusPanel.Visibility = Visibility.Visible;
            DoubleAnimation anim = DorravexStatusMessages.GetDoubleAnimation();
            Storyboard story = new Storyboard();
            story.Children.Add(anim);
            Storyboard.SetTarget(anim, this.StatusPanel);
            Storyboard.SetTargetProperty(anim, new PropertyPath(UIElement.OpacityProperty));
            // The animation from DorravexStatusMessages drives the panel's Opacity, and the panel
            // is hidden once the storyboard finishes.
            story.Completed += (object sender, EventArgs ea) => { this.StatusPanel.Visibility = Visibility.Hidden; };
            story.Begin();
        }
    }
}
