/*
 * Edits the single mandator record whose id is held in currentMandatorId. On the first Loaded
 * event it reads that record through the application's persistence manager, fills the text boxes
 * and shows the logo from the work directory. Saving validates the form, then copies the text box
 * values onto the stored entity inside a transaction and shows a fading status panel. Choosing or
 * deleting a logo changes both the image file in the work directory and the LogoFilename stored on
 * the record. Each of these ends in loadLogo, which also makes the main window reload its logo.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Animation;
using Microsoft.Win32;
using DorraVexBusinessObjects.Domain;

using DorraVex.Utils;

namespace DorraVex.Screens
{
    public partial class PropertiesMandator : UserControl
    {
        /// <summary>
        /// Id passed to every Get in this class and never changed here, so the screen always edits
        /// that one record.
        /// </summary>
        private int currentMandatorId = 1;

        /// <summary>
        /// Set after the first Loaded; Loaded can fire again when the control re-enters the visual
        /// tree, and without this check the form would be refilled from storage, discarding typed
        /// but unsaved values.
        /// </summary>
        private bool layoutIsUpToDate = false;

        public PropertiesMandator()
        {
            this.InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (!this.layoutIsUpToDate)
            {
                Mandator mandator = (Mandator)((DorraVexApplication)Application.Current).PersistenceManager.Get(typeof(Mandator), this.currentMandatorId);
                this.fillEntityFormValues(mandator);
                this.layoutIsUpToDate = true;
                this.loadLogo();
            }
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            // validateForm shows its own warning and moves focus to the bad field, so the handler
            // only has to stop before any transaction is opened.
            if (!this.validateForm())
            {
                return;
            }

            DorraVexBusinessObjects.Persistence.PersistenceManager pm = ((DorraVexApplication)Application.Current).PersistenceManager;

            pm.BeginTransaction();
            try
            {
                // The text box values are captured in this throwaway Mandator first; only its nine
                // properties are used later, and the object itself is never passed to the
                // persistence manager.
                Mandator tempMandator = new Mandator();

                tempMandator.Name = this.NameTextBox.Text;
                tempMandator.Street = this.StreetTextBox.Text;
                tempMandator.Zipcode = this.ZipcodeTextBox.Text;
                tempMandator.City = this.CityTextBox.Text;
                tempMandator.Country = this.CountryTextBox.Text;
                tempMandator.ContactPerson = this.ContactPersonTextBox.Text;
                tempMandator.Phone = this.PhoneTextBox.Text;
                tempMandator.Fax = this.FaxTextBox.Text;
                tempMandator.Email = this.EmailTextBox.Text;

                // The stored entity is fetched inside the open transaction, pm.Clear() runs, and
                // then this same object receives the captured values and is passed to Update.
                Mandator mandator = (Mandator)pm.Get(typeof(Mandator), this.currentMandatorId);
                pm.Clear();

                mandator.Name = tempMandator.Name;
                mandator.Street = tempMandator.Street;
                mandator.Zipcode = tempMandator.Zipcode;
                mandator.City = tempMandator.City;
                mandator.Country = tempMandator.Country;
                mandator.ContactPerson = tempMandator.ContactPerson;
                mandator.Phone = tempMandator.Phone;
                mandator.Fax = tempMandator.Fax;
                mandator.Email = tempMandator.Email;

                pm.Update(mandator);
                pm.CommitTransaction();

                showStatusMessage("Speichern erfolgreich", UIControls.DorravexStatusMessages.SUCCESS);
            }
            catch (Exception exc)
            {
                // Any exception from Get, Update or Commit lands here; the text boxes keep what
                // the user typed, so saving can simply be retried.
                pm.RollbackTransaction();
                MessageBox.Show("Beim Speichern ist ein Fehler aufgetreten: " + exc.Message, "Warnung", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }

        /// <summary>
        /// Resolves LogoFilename against WORK_DIRECTORY, for example "C:\Work" plus "logo.png"
        /// gives "C:\Work\logo.png", and shows that image or clears the preview.
        /// </summary>
        private void loadLogo()
        {
            Mandator mandator = (Mandator)((DorraVexApplication)Application.Current).PersistenceManager.Get(typeof(Mandator), this.currentMandatorId);

            // A null or empty LogoFilename is replaced by a placeholder name so the path still
            // ends in a file name; File.Exists then returns false and the else branch clears the
            // image.
            string fullPath = ((DorraVexApplication)Application.Current).WORK_DIRECTORY + @"\" + ((mandator.LogoFilename != null && mandator.LogoFilename != "") ? mandator.LogoFilename : "filenotexist.filenotexist");

            if (File.Exists(fullPath))
            {
                BitmapImage logoBitmapImage = new BitmapImage();
                logoBitmapImage.BeginInit();
                logoBitmapImage.CacheOption = BitmapCacheOption.OnLoad; // causes the file to be closed after loading so it can be changed afterwards
                logoBitmapImage.UriSource = new Uri(fullPath);
                logoBitmapImage.EndInit();

                this.Logo.Source = logoBitmapImage;

                // The delete button is only switched on here; the else branch leaves it as it is,
                // and DeleteLogoButton_Click switches it off after removing the file.
                this.DeleteLogoButton.IsEnabled = true;
            }
            else
            {
                this.Logo.Source = null;
            }

            // reload logo in MainWindow
            ((DorraVexApplication)Application.Current).MainWindow.loadLogo();
        }

        private void clearEntityFormValues()
        {
            NameTextBox.Text = "";
            StreetTextBox.Text = "";
            ZipcodeTextBox.Text = "";
            CityTextBox.Text = "";
            CountryTextBox.Text = "";
            ContactPersonTextBox.Text = "";
            PhoneTextBox.Text = "";
            FaxTextBox.Text = "";
            EmailTextBox.Text = "";
        }

        /// <summary>
        /// Copies the same nine fields that SaveButton_Click writes back; a null property shows as
        /// an empty text box.
        /// </summary>
        private void fillEntityFormValues(Mandator mandator)
        {
            this.NameTextBox.Text = mandator.Name;
            this.StreetTextBox.Text = mandator.Street;
            this.ZipcodeTextBox.Text = mandator.Zipcode;
            this.CityTextBox.Text = mandator.City;
            this.CountryTextBox.Text = mandator.Country;
            this.ContactPersonTextBox.Text = mandator.ContactPerson;
            this.PhoneTextBox.Text = mandator.Phone;
            this.FaxTextBox.Text = mandator.Fax;
            this.EmailTextBox.Text = mandator.Email;
        }

        /// <summary>
        /// Only the name is required, and the email is checked only when something was typed; the
        /// first failing check shows its message, focuses its box and returns false. A name made
        /// only of spaces passes, because it is compared with "" exactly.
        /// </summary>
        private bool validateForm()
        {
            if (this.NameTextBox.Text == "")
            {
                MessageBox.Show("Bitte geben Sie eine Bezeichnung an.", "Warnung", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                this.NameTextBox.Focus();
                return false;
            }

            if (this.EmailTextBox.Text != "")
            {
                if (!RegexUtilities.IsEmail(this.EmailTextBox.Text))
                {
                    MessageBox.Show("Die angegebene Emailadresse ist ungültig.", "Warnung", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    this.EmailTextBox.Focus();
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// After confirmation the file is removed if present, and LogoFilename is set to null and
        /// saved in any case, so the record is cleared even when the file was already gone.
        /// </summary>
        private void DeleteLogoButton_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("Soll das Logo wirklich endgültig gelöscht werden?", "Logo löschen", MessageBoxButton.YesNo, MessageBoxImage.Exclamation).Equals(MessageBoxResult.Yes))
            {
                DorraVexBusinessObjects.Persistence.PersistenceManager pm = ((DorraVexApplication)Application.Current).PersistenceManager;
                
                Mandator mandator = (Mandator)pm.Get(typeof(Mandator), this.currentMandatorId);
                // With a null LogoFilename the path ends in a backslash, so it names the directory
                // itself, and File.Exists returns false for directories.
                String fullPath = ((DorraVexApplication)Application.Current).WORK_DIRECTORY + @"\" + mandator.LogoFilename;

                if (System.IO.File.Exists(fullPath))
                {
                    System.IO.File.Delete(fullPath);

                    this.DeleteLogoButton.IsEnabled = false;

                    // Runs after the file is gone, so loadLogo takes its else branch and clears
                    // the preview.
                    this.loadLogo();
                }

                pm.BeginTransaction();

                mandator.LogoFilename = null;
	            pm.Update(mandator);

                pm.CommitTransaction();
            }
        }

        /// <summary>
        /// Copies the chosen image into WORK_DIRECTORY, stores only its bare file name on the
        /// record, and first offers to delete an existing logo file.
        /// </summary>
        private void ChooseLogoButton_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = "Bilddateien (*.jpg, *.png, *.gif)|*.jpg;*.png;*.gif;*.jpeg";
            if (openFileDialog.ShowDialog() == true)
            {
                string filenamePath = openFileDialog.FileName;
                // SafeFileName has no directory part, so the stored logo is always resolved
                // relative to WORK_DIRECTORY.
                string filename = openFileDialog.SafeFileName;

                String targetPath = ((DorraVexApplication)Application.Current).WORK_DIRECTORY + @"\" + openFileDialog.SafeFileName;
                
                DorraVexBusinessObjects.Persistence.PersistenceManager pm = ((DorraVexApplication)Application.Current).PersistenceManager;
                Mandator mandator = (Mandator)pm.Get(typeof(Mandator), this.currentMandatorId);
                String fullPath = ((DorraVexApplication)Application.Current).WORK_DIRECTORY + @"\" + mandator.LogoFilename;
            
                // Short-circuit: the question is only asked when a current logo file exists, and
                // answering No leaves the file, the record and the preview untouched.
                if (!System.IO.File.Exists(fullPath) || MessageBox.Show("Es existiert bereits eine Logo-Datei.\nSoll diese gelöscht werden?", "Logo austauschen", MessageBoxButton.YesNo, MessageBoxImage.Exclamation).Equals(MessageBoxResult.Yes))
                {
                    if (System.IO.File.Exists(fullPath))
                    {
                        System.IO.File.Delete(fullPath);
                    }

                    if (System.IO.File.Exists(filenamePath))
                    {
                        // An existing file with the same name in the work directory is overwritten;
                        // a file chosen from the work directory itself is used in place.
                        if (!String.Equals(System.IO.Path.GetFullPath(filenamePath), System.IO.Path.GetFullPath(targetPath), StringComparison.OrdinalIgnoreCase))
                        {
                            // The third argument allows an existing file with the same name in the
                            // work directory to be replaced.
                            System.IO.File.Copy(filenamePath, targetPath, true);
                        }

                        pm.BeginTransaction();

                        mandator.LogoFilename = filename;
                        pm.Update(mandator);

                        pm.CommitTransaction();
                    }

                    this.loadLogo();
                }
            }
        }

        /// <summary>
        /// Shows the message on a panel whose background is parsed from the color string by
        /// ColorConverter, then animates the panel's Opacity with the shared DoubleAnimation. A new
        /// Storyboard is built on each call.
        /// </summary>
        private void showStatusMessage(String message, String color)
        {
            this.StatusMessage.Text = message;
            this.StatusPanel.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString(color));
            this.StatusPanel.Visibility = Visibility.Visible;

            DoubleAnimation da = UIControls.DorravexStatusMessages.GetDoubleAnimation();

            // Create a storyboard to apply the animation.
            Storyboard su = new Storyboard
            {
                Children = { da }
            };

            Storyboard.SetTarget(da, this.StatusPanel);
            // Button.OpacityProperty is the inherited UIElement.OpacityProperty, so it targets the
            // panel's own opacity.
            Storyboard.SetTargetProperty(da, new PropertyPath(Button.OpacityProperty));

            // Hide the status panel when the animation is completed
            su.Completed += (s, a) =>
            {
                // Collapsing the panel after the fade also stops it from taking up layout space.
                this.StatusPanel.Visibility = Visibility.Collapsed;
            };
            // Start the storyboard.
            su.Begin();
        }
    }
}
