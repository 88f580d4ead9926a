using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Media;

using DorraVexBusinessObjects.Persistence;
using DorraVexBusinessObjects.Domain;
using DorraVex.UIControls;

namespace DorraVex.Screens
{
    /// <summary>
    /// Interaction logic for PropertiesArticleCategories.xaml
    /// </summary>
    public partial class PropertiesArticleCategories : UserControl
    {
        // Access modes for the control
        private int ACCESS_MODE_UNDEFINED = -1;
        /// <summary>
        /// Left at its default of 0, the value for new mode; undefined is -1 and update is 1.
        /// </summary>
        private int ACCESS_MODE_NEW;
        private int ACCESS_MODE_UPDATE = 1;

        // current access mode of the control
        private int currentAccessMode = -1;
        /// <summary>
        /// Stays false until the first Loaded handler run has filled the list.
        /// </summary>
        private bool layoutIsUpToDate;

        /// <summary>
        /// Updates the article categories list of the control by reading all existing article categories from the database.
        /// </summary>
        /// <param name="pm">The active PersistenceManager instance.</param>
        private void initializeArticleCategories(PersistenceManager pm)
        {
            ICollection<ArticleCategory> articleCategories = pm.GetArticleMasterDataManager().GetAllArticleCatagories();
            EntitiesListBox.ItemsSource = articleCategories;
            EntitiesListBox.DisplayMemberPath = "Name";
            EntitiesListBox.SelectedValuePath = "Id";
        }

        // EVENT HANDLERS

        /// <summary>
        /// When the user control is loaded (i.e., becomes visible for the user) the article categories list is updated, if required.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded fires again each time the control is shown; the list is read and the mode set
            // only on the first load.
            if (layoutIsUpToDate == false)
            {
                PersistenceManager pm = ((DorraVexApplication)Application.Current).PersistenceManager;
                initializeArticleCategories(pm);
                
                // Initial state: new article category
                setAccessMode(ACCESS_MODE_NEW);

                layoutIsUpToDate = true;
            }
        }

        /// <summary>
        /// If the selection in the list changes the new access mode is updated accordingly and the related article category is read from the database.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void EntitiesListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            PersistenceManager pm = ((DorraVexApplication)Application.Current).PersistenceManager;
            
            // SelectedValue becomes null when setAccessMode(ACCESS_MODE_NEW) calls UnselectAll or
            // the list is reloaded; those changes must not switch to update mode.
            if (EntitiesListBox.SelectedValue != null)
            {
                setAccessMode(ACCESS_MODE_UPDATE);

                // The category is read again by Id instead of taking the list item, so the form
                // shows the values currently stored.
                ArticleCategory myArticleCategory = (ArticleCategory)pm.Get(typeof(ArticleCategory), (int)EntitiesListBox.SelectedValue);
                fillEntityFormValues(myArticleCategory);
            }
        }

        /// <summary>
        /// If the "update" radio box is checked.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ModeUpdateRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            // Necessary because this function might be closer to (or within) the initializeComponent() function 
            // that is invoked _before_ the variables within this file are initialised (therefore, value is null).
            if (ModeInformationLabel != null)
            {
                String labelContent = "In der Liste ändern";
                ModeInformationLabel.Content = labelContent;
            }
        }

        /// <summary>
        /// If the "new" radio box is checked.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ModeNewRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            // Necessary because this function might be closer to (or within) the initializeComponent() function 
            // that is invoked _before_ the variables within this file are initialised (therefore, value is null).
            if (ModeInformationLabel != null)
            {
                String labelContent = "Zur Liste hinzufügen";
                ModeInformationLabel.Content = labelContent;
                clearEntityFormValues();
            }
        }

        /// <summary>
        /// If the "new" radio box is unchecked due to a click on the "Neu" button in the control.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ModeNewRadioButton_Unchecked(object sender, RoutedEventArgs e)
        {
            // Unchecking the new button while the control is loaded and no mode is set falls back
            // to new mode, so the screen never stays without a mode.
            if (this.IsLoaded && getAccessMode() == ACCESS_MODE_UNDEFINED)
            {
                setAccessMode(ACCESS_MODE_NEW);
            }
        }

        /// <summary>
        /// Event handler if the save button is clicked.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.validateForm() == false)
            {
                return;
            }

            // Execution continues after this message; with neither mode set, no branch below saves
            // anything and the empty transaction is committed.
            if (getAccessMode() == ACCESS_MODE_UNDEFINED)
            {
                MessageBox.Show("Access mode is undefined...");
            }

            bool bHasNameChanged = false;
            bool bHasDBBeenUpdated = false;

            PersistenceManager pm = ((DorraVexApplication)Application.Current).PersistenceManager;

            try
            {
                // A fresh object just carries the typed name; in update mode the stored entity is
                // loaded separately and receives this name, so this object itself is never passed
                // to Update.
                ArticleCategory articleCategory = new ArticleCategory();
                articleCategory.Name = NameTextBox.Text;

                ArticleCategory articleCategoryWithSameName = pm.GetArticleMasterDataManager().GetArticleCategoryByName(articleCategory.Name);
                // Clearing the session here detaches the category just loaded by name, so later
                // Get and Update calls in this transaction work against fresh instances and do not
                // clash with the instance from the name lookup.
                pm.Clear();

                pm.BeginTransaction();

                if (getAccessMode() == ACCESS_MODE_NEW)
                {
                    if (articleCategoryWithSameName == null)
                    {
                        pm.Save(articleCategory);
                        bHasDBBeenUpdated = true;
                    }
                    else
                    {
                        MessageBox.Show("Es ist bereits eine Lebensmittelgruppe mit der Bezeichnung '" + articleCategory.Name + "' vorhanden.", "Warnung", MessageBoxButton.OK, MessageBoxImage.Warning);
                        // The transaction begun above is rolled back before returning; the list
                        // refresh and form clearing at the end of the method are also skipped.
                        pm.RollbackTransaction();
                        return;
                    }
                }
                else if (getAccessMode() == ACCESS_MODE_UPDATE)
                {
                    // IdTextBox is filled only by fillEntityFormValues, so in update mode it holds
                    // the Id of the selected list entry. An empty or non-numeric value throws here
                    // and ends in the rollback below.
                    articleCategory.Id = int.Parse(IdTextBox.Text);

                    ArticleCategory updatedArticleCategory = (ArticleCategory)pm.Get(typeof(ArticleCategory), articleCategory.Id);
                    if ((updatedArticleCategory.Name != articleCategory.Name))
                    {
                        bHasNameChanged = true;
                    }
                    updatedArticleCategory.Name = articleCategory.Name;

                    // The session is cleared again before Update so that updatedArticleCategory is
                    // reattached as the only instance with this Id; leaving the loaded copy in the
                    // session could make Update fail with a duplicate instance for the same
                    // identifier.
                    pm.Clear();

                    if (articleCategory.Id > 0)
                    {
                        // A name match is allowed only when it is the row being edited, so saving
                        // an unchanged name or only changing its case against itself does not
                        // trigger the duplicate warning.
                        if (articleCategoryWithSameName == null || articleCategoryWithSameName.Id == articleCategory.Id)
                        {
                            pm.Update(updatedArticleCategory);
                            bHasDBBeenUpdated = true;
                        }
                        else
                        {
                            MessageBox.Show("Es ist bereits eine andere Lebensmittelgruppe mit der Bezeichnung '" + articleCategory.Name + "' vorhanden. Die Änderung könnte nicht durchgeführt werden.", "Warnung", MessageBoxButton.OK, MessageBoxImage.Warning);
                            pm.RollbackTransaction();
                            return;
                        }
                    }
                    else
                    {
                        MessageBox.Show("Die Lebensmittelgruppe mit der Id '" + articleCategory.Id.ToString() + "' konnte nicht gefunden werden.", "Warnung", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }
                }

                pm.CommitTransaction();

                showStatusMessage("Speichern erfolgreich", DorravexStatusMessages.SUCCESS);
            }
            catch (Exception exception)
            {
                // Every failure in the try block, including a bad Id or a failed Get, ends here
                // and undoes the open transaction.
                pm.RollbackTransaction();     // Roll back transaction 

                MessageBox.Show("Beim Speichern ist ein Fehler aufgetreten: " + exception.Message, "Warnung", MessageBoxButton.OK, MessageBoxImage.Warning);
            }

            // The list is rebuilt only when the shown names can differ: a new category was stored,
            // or an existing one got a new name. An update that keeps the name leaves the list and
            // its selection as they are.
            if (bHasNameChanged || (bHasDBBeenUpdated && getAccessMode() == ACCESS_MODE_NEW))
            {
                refreshEntitiesList();
                ((DorraVexApplication)Application.Current).notifyArticleMasterDataChanged("ArticleCategories");
            }

            // Only a successful insert clears the name box so the next category can be typed;
            // after an update the edited name stays visible.
            if (bHasDBBeenUpdated && getAccessMode() == ACCESS_MODE_NEW)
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
            // TextBox.Text is never null in WPF, so this check does not catch an empty Id; an
            // empty box fails later in int.Parse.
            if (IdTextBox.Text == null)
            {
                MessageBox.Show("Es wurde keine Lebensmittelgruppe ausgewählt.", "Warnung", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            if (MessageBox.Show("Soll die ausgewählte Lebensmittelgruppe wirklich gelöscht werden?", "Löschen bestätigen", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                int id = int.Parse(IdTextBox.Text);
            
                PersistenceManager pm = ((DorraVexApplication)Application.Current).PersistenceManager;
                pm.BeginTransaction();
                try
                {
                    ArticleCategory articleCategory = (ArticleCategory)pm.Get(typeof(ArticleCategory), id);

                    // Check if the article category is used by articles
                    ICollection<Article> articles = pm.GetArticleMasterDataManager().GetAllArticles(articleCategory);
                    if (articles != null && articles.Count > 0)
                    {
                        String articlesString = "";
                        for (int i = 0; i < articles.Count; i++)
                        {
                            // At most five article names are listed, followed by "..." when there
                            // are more; with 12 articles the message still reports 12 but names
                            // only the first five.
                            if (i < 5)
                            {
                                articlesString = articlesString + "\r\n" + articles.ElementAt(i).Name;
                            }
                            else
                            {
                                articlesString +=  "\r\n...";
                                break;
                            }
                        }
                        MessageBox.Show("Die Lebensmittelgruppe kann nicht gelöscht werden, da sie von den folgenden " + articles.Count.ToString() + " Lebensmitteln verwendet wird:" + articlesString, "Warnung", MessageBoxButton.OK, MessageBoxImage.Warning);
                        // The warning path has changed nothing, but the transaction opened above
                        // still has to be ended before returning.
                        pm.CommitTransaction();    // commit tranaction here, because nothing was done yet in the transaction, but the transaction was begun above
                        return;
                    }
                    
                    pm.Delete(articleCategory);
                    pm.CommitTransaction();
                    // The session is cleared after the delete so the removed category is not kept
                    // in the session when the list is reloaded below.
                    pm.Clear();

                    showStatusMessage("Löschen erfolgreich", DorravexStatusMessages.SUCCESS);
                }
                catch (Exception exception)
                {
                    pm.RollbackTransaction();
                    MessageBox.Show("Beim Löschen der Lebensmittelgruppe ist ein Fehler aufgetreten: " + exception.Message, "Fehler", MessageBoxButton.OK, MessageBoxImage.Error);
                }
                // Whether the delete worked or failed, the screen goes back to new mode and the
                // list is reloaded, so the selection of a possibly deleted entry does not remain.
                setAccessMode(ACCESS_MODE_NEW);
                ((DorraVexApplication)Application.Current).notifyArticleMasterDataChanged("ArticleCategories");
                loadEntitiesList();
            }
        }

        // PRIVATE METHODS

        /// <summary>
        /// Loads the article categories from the database.
        /// </summary>
        private void loadEntitiesList()
        {
            ArticleMasterDataManager masterDataManager = ((DorraVexApplication)Application.Current).PersistenceManager.GetArticleMasterDataManager();

            // get the article categories from the database 
            ICollection<ArticleCategory> articleCategories = null;
            articleCategories = masterDataManager.GetAllArticleCatagories();

            // and update the list
            EntitiesListBox.ItemsSource = articleCategories;
            EntitiesListBox.DisplayMemberPath = "Name";
            EntitiesListBox.SelectedValuePath = "Id";
        }

        /// <summary>
        /// Conducts a refresh of the list of article categories.
        /// </summary>
        private void refreshEntitiesList()
        {
            loadEntitiesList();
        }

        /// <summary>
        /// Clears the values of the input fields in the control.
        /// </summary>
        private void clearEntityFormValues()
        {
            NameTextBox.Text = "";
        }

        /// <summary>
        /// Fills the values of the input fields in the control.
        /// </summary>
        /// <param name="articleCategory">The article category whose data is used for the input fields.</param>
        private void fillEntityFormValues(ArticleCategory articleCategory)
        {
            IdTextBox.Text = articleCategory.Id.ToString();
            NameTextBox.Text = articleCategory.Name;
        }

        /// <summary>
        /// Checks if all required input fields are available and syntactially correct.
        /// 
        /// For generic forms (e.g., birth date or creation date), I would move this function to DorraVexApplication, or make it a separate class.
        /// </summary>
        /// <returns></returns>
        private bool validateForm()
        {
            if (NameTextBox.Text == "")
            {
                MessageBox.Show("Bitte geben Sie eine Bezeichnung an.", "Warnung", MessageBoxButton.OK, MessageBoxImage.Warning);
                NameTextBox.Focus();
                return false;
            }

            return true;
        }

        /// <summary>
        /// Used to retrieve the current access mode of the control.
        /// </summary>
        /// <returns></returns>
        private int getAccessMode()
        {
            return this.currentAccessMode;
        }

        /// <summary>
        /// Sets the current access mode of the control.
        /// </summary>
        /// <param name="mode"></param>
        private void setAccessMode(int mode)
        {
            // Setting IsChecked raises the Checked handlers, so switching to new mode also updates
            // the mode label and clears the name box.
            if (mode == ACCESS_MODE_NEW)
            {
                this.currentAccessMode = ACCESS_MODE_NEW;
                ModeNewRadioButton.IsChecked = true;
                ModeNewRadioButtonLabel.Visibility = Visibility.Visible;
                ModeUpdateRadioButtonLabel.Visibility = Visibility.Collapsed;
                DeleteFunctionality.Visibility = Visibility.Collapsed;
                NewEntityButton.IsEnabled = false;
                NameTextBox.Focus();
                // Unselecting raises SelectionChanged with no selected value, which the handler
                // ignores, so the screen stays in new mode.
                EntitiesListBox.UnselectAll();
            }
            else if (mode == ACCESS_MODE_UPDATE)
            {
                this.currentAccessMode = ACCESS_MODE_UPDATE;
                ModeUpdateRadioButton.IsChecked = true;
                ModeUpdateRadioButtonLabel.Visibility = Visibility.Visible;
                ModeNewRadioButtonLabel.Visibility = Visibility.Collapsed;
                DeleteFunctionality.Visibility = Visibility.Visible;
                NewEntityButton.IsEnabled = true;
            }
        }

        /// <summary>
        /// Method for animating and displaying a status message to the user.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="color"></param>
        private void showStatusMessage(String message, String color)
        {
            StatusMessage.Text = message;
            // color must be a string ColorConverter can parse; a value it cannot read throws here.
            StatusPanel.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString(color));
            StatusPanel.Visibility = Visibility.Visible;

            DoubleAnimation animation = DorravexStatusMessages.GetDoubleAnimation();

            Storyboard storyboard = new Storyboard();
            storyboard.Children.Add(animation);
            Storyboard.SetTarget(animation, StatusPanel);
            Storyboard.SetTargetProperty(animation, new PropertyPath(UIElement.OpacityProperty));
            storyboard.Completed += delegate(object sender, EventArgs e)
            {
                // Once the fade ends the panel is hidden again, so it takes no space or input
                // until the next message.
                StatusPanel.Visibility = Visibility.Hidden;
            };

            storyboard.Begin();
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public PropertiesArticleCategories()
        {
            InitializeComponent();
        }
    }
}
