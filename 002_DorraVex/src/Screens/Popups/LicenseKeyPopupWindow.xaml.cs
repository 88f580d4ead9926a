/*
 * Handles licensing at startup by showing the remaining evaluation days and accepting a four-part
 * product key. Window_Loaded asks the evaluation check for the remaining days and, while these are
 * not negative, sets LicenseOK so the window may be closed without a key. Key parts are
 * uppercased, move focus on at five characters and enable activation once all four are full. A
 * validated key is written to a file and saved on Mandator 1. Window_Closed shuts the application
 * down unless one of these paths has set LicenseOK.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using DorraVexBusinessObjects.Persistence;
using DorraVexBusinessObjects.Domain;
using DorraVex.Licensing;

namespace DorraVex.Screens.Popups
{
    /// <summary>
    /// Interaction logic for LicenseKeyPopupWindow.xaml
    /// </summary>

    public partial class LicenseKeyPopupWindow : Window
    {
        public MainWindow ParentControl;
        /// <summary>
        /// Checked in Window_Closed; if it is still false there, the application ends.
        /// </summary>
        public bool LicenseOK;

        public LicenseKeyPopupWindow()
        {
            InitializeComponent();
        }
        #region Event Handlers

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            string dbHashBeforeAccess = ((DorraVexApplication)Application.Current).PersistenceManager.DbHashBeforeAccess;
            string dateOfInstallation = ((DorraVexApplication)Application.Current).PersistenceManager.GetDateOfInstallationClearText();
            int daysRemaining = CLLEvaluationLicense.CheckEvaluationPhase(dbHashBeforeAccess, dateOfInstallation);
            // Zero still counts as inside the evaluation phase; a negative value hides the panel
            // and leaves LicenseOK false unless a key is accepted later.
            if (daysRemaining >= 0)
            {
                EvaluationPhasePanel.Visibility = Visibility.Visible;
                RemainingEvaluationDaysText.Text = daysRemaining.ToString();
                // noch git? dann freischalten:
                StartEvaluationPhaseButton.IsEnabled = true;
                LicenseOK = true;
            }
            else
            {
                EvaluationPhasePanel.Visibility = Visibility.Collapsed;
            }
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // Every way of closing reaches this handler, including the window's own close button,
            // so LicenseOK must be set before Close is called.
            if (!LicenseOK)
            {
                MessageBox.Show("Es existiert kein Lizenzschlüssel für diese Software. " +
                     "\r\nDas Programm wird nun geschlossen.",
                     "Lizenz-Fehler", MessageBoxButton.OK, MessageBoxImage.Error);
                ((DorraVexApplication)Application.Current).CloseDorraVex(null);
            }
            else
            {
                ((DorraVexApplication)Application.Current).MainWindow.Focus();
            }
        }


        private void StartEvaluationPhaseButton_Click(object sender, RoutedEventArgs e)
        {
            // Window_Loaded sets LicenseOK in the same branch that enables this button, so closing
            // here keeps the application running.
            Close();
        }

        private void KeyPart_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox tbx = (TextBox)sender;
            // Replacing Text resets the caret, so it is moved back to the end to keep typing in
            // place.
            tbx.Text = tbx.Text.ToUpper();
            tbx.CaretIndex = tbx.Text.Length;
            ProcessLicenseKeySyntax();
            // Only parts 1 to 3 pass focus on; the fourth part keeps it.
            if (tbx.Text.Length == 5)
            {
                // weiterspringen zum nächsten:
                if (tbx == KeyPart1Text) KeyPart2Text.Focus();
                else if (tbx == KeyPart2Text) KeyPart3Text.Focus();
                else if (tbx == KeyPart3Text) KeyPart4Text.Focus();
            }
        }

        private void ProcessLicenseKeySyntax()
        {
            // Only lengths are checked here; the content is judged later by
            // CLLicense.ValidateLicenseKey when the key is activated.
            if (KeyPart1Text.Text.Length == 5 && KeyPart2Text.Text.Length == 5 && KeyPart3Text.Text.Length == 5 && KeyPart4Text.Text.Length == 5)
            {
                ActivateKeyButton.IsEnabled = true;
            }
            else
            {
                ActivateKeyButton.IsEnabled = false;
            }
        }

        private void ActivateKeyButton_Click(object sender, RoutedEventArgs e)
        {
            string strReleaseNumber = ((DorraVexApplication)Application.Current).RELEASE_NUMBER;
            int releaseYear = ((DorraVexApplication)Application.Current).RELEASE_YEAR;
            // Joins the parts into the form XXXXX-XXXXX-XXXXX-XXXXX, and this joined string is
            // both validated and stored.
            string enteredKey = KeyPart1Text.Text + "-" + KeyPart2Text.Text + "-" + KeyPart3Text.Text + "-" + KeyPart4Text.Text;
            if (CLLicense.ValidateLicenseKey(enteredKey, strReleaseNumber, releaseYear))
            {
                // write to file, so that next time we will not be asked again:
                CLLicense.WriteLicenseKeyToFile(enteredKey);
                // save in db:
                PersistenceManager mypm = ((DorraVexApplication)Application.Current).PersistenceManager;
                mypm.BeginTransaction();
                // Stores the key on the Mandator with Id 1, inside one transaction.
                Mandator m = (Mandator)mypm.Get(typeof(Mandator), 1);
                m.ProductKey = enteredKey;
                mypm.Save(m);
                mypm.CommitTransaction();
                // Set before Close so that Window_Closed does not shut the application down.
                LicenseOK = true;
                MessageBox.Show("Ihr Lizenzschlüssel wurde akzeptiert.\r\nDie Software ist nun freigeschaltet.", "Lizenzschlüssel OK", MessageBoxButton.OK, MessageBoxImage.Information);
                ((DorraVexApplication)Application.Current).MainWindow.SetVisibleLicenseTitles(true);
                ((DorraVexApplication)Application.Current).MainWindow.Focus();
                Close();
            }
            else
            {
                MessageBox.Show("Der eingegebene Lizenzschlüssel ist ungültig. ", "Warnung", MessageBoxButton.OK, MessageBoxImage.Warning);
                // All four parts are cleared, so the whole key has to be typed again.
                KeyPart1Text.Text = "";
                KeyPart2Text.Text = "";
                KeyPart3Text.Text = "";
                KeyPart4Text.Text = "";
            }
        }
        #endregion
    }
}
