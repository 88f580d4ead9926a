/*
 * Lets the user pick an article from a library list, filtered by a category combo box and a search
 * box, and tick which critical substances it contains. The checkboxes are bound to
 * TemporaryCriticalSubstanceAssignments, a collection of view rows that is rebuilt from the
 * persistence manager whenever the form is reset or an article is selected. Selecting an article
 * enables the rows and ticks those found in its CriticalSubstancesList. Saving replaces that list
 * with the ticked rows inside a transaction. The constructor registers the instance on the
 * application object, where refreshMasterData and considerNewArticleCreated can be called on it.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using DorraVexBusinessObjects.Domain;
using System.Collections.ObjectModel;
using System.Windows.Media;
using System.Windows.Media.Animation;
using DorraVex.UIControls;

namespace DorraVex.Screens
{
    /// <summary>
    /// Interaction logic for TabItemCalculationCriticalSubstances.xaml
    /// </summary>
    public partial class TabItemCalculationCriticalSubstances : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Read only by UserControl_Loaded; refreshMasterData sets it to false while it rebuilds
        /// and back to true at the end.
        /// </summary>
        private bool layoutIsUpToDate = false;

        /// <summary>
        /// A new collection is created on each initializeCriticalSubstances call and the list's
        /// ItemsSource is reset to it, so a reference held from an earlier call no longer reflects
        /// what is shown.
        /// </summary>
        public ObservableCollection<TemporaryCriticalSubstanceAssignment> TemporaryCriticalSubstanceAssignments { get; private set; }

        public TabItemCalculationCriticalSubstances()
        {
            InitializeComponent();

            ((DorraVexApplication)Application.Current).TabItemCalculationCriticalSubstances = this;
        }

        /// <summary>
        /// The part argument selects what is reloaded: null runs both blocks, the two master data
        /// names run only the first, "Articles" runs only the second, and any other value reloads
        /// nothing. For null with search text "apf", the list is first loaded unfiltered and then
        /// reloaded with the results for "apf".
        /// </summary>
        public void refreshMasterData(string part)
        {
            this.layoutIsUpToDate = false;

            DorraVexBusinessObjects.Persistence.PersistenceManager pm = ((DorraVexApplication)Application.Current).PersistenceManager;

            // part == null: "Seite neu laden"
            // part == "ArticleCategories": triggered in 'KategorieVerwaltungFenster'
            // part == "CriticalSubstances": triggered in 'WarensystematikFenster'
            if (part == null || part.Equals("ArticleCategories") || part.Equals("CriticalSubstances"))
            {
                // initializeArticleCategories resets the combo box to its first entry and already
                // loads the article list, so a previously chosen category is lost.
                this.initializeArticleCategories(pm);
                this.initializeCriticalSubstances(pm);

                // load all articles
                this.loadArticleLibrary(null);

                // clear form values
                clearFormValues();
            }

            // part == null: "Seite neu laden"
            // part == "Articles": triggered in 'WarensystematikFenster'
            if (part == null || part.Equals("Articles"))
            {
                string searchString = this.GlobalArticleSearchTextBox.Text;
                // Empty text is mapped to null so that loadArticleLibrary calls GetAllArticles
                // instead of SearchAllArticles.
                if (searchString.Length == 0)
                {
                    searchString = null;
                }

                this.loadArticleLibrary(searchString);

                // clear form values
                clearFormValues();
            }

            this.layoutIsUpToDate = true;


        }

        /// <summary>
        /// Summary
        ///  
        ///  Auswahl des neu erstellten Lebensmittels aus der Lebensmittelbibliothek
        /// 
        /// </summary>
        /// <param name="newEntityId"></param>
        public void considerNewArticleCreated(int newEntityId)
        {
            // Scans the current list items for the new id, counting positions. For items with ids
            // 4, 7 and 9 and newEntityId 9 the scan stops at i = 2. Setting SelectedIndex raises
            // SelectionChanged, which fills the form. An id not in the current, possibly filtered,
            // list changes nothing.
            int i = 0;
            DorraVexBusinessObjects.Domain.Article myEntity = null;
            foreach (DorraVexBusinessObjects.Domain.Article article in this.ArticleLibraryListBox.Items)
            {
                if (article.Id == newEntityId)
                {
                    myEntity = article;
                    break;
                }
                i++;
            }

            if (myEntity != null)
            {
                this.ArticleLibraryListBox.SelectedIndex = i;
            }
        }

        public void considerVisiblityToTheUser()
        {
            this.ArticleLibraryListBox.ScrollIntoView(this.ArticleLibraryListBox.SelectedItem);
        }

        /// <summary>
        /// fill combobox with all known article categories
        /// </summary>
        /// <param name="pm">The persistence manager.</param>
        private void initializeArticleCategories(DorraVexBusinessObjects.Persistence.PersistenceManager pm)
        {
            // fill combobox with all known article categories
            ICollection<DorraVexBusinessObjects.Domain.ArticleCategory> articleCategories = pm.GetArticleMasterDataManager().GetAllArticleCatagories();
            // Sentinel entry with Id 0, shown first; its Id is what loadArticleLibrary receives
            // while it is selected. The cast below requires the manager to return a
            // List<ArticleCategory>, otherwise it throws InvalidCastException.
            ArticleCategory emptyCategory = new ArticleCategory();
            emptyCategory.Id = 0;
            emptyCategory.Name = "Kategorie auswählen (Alle)";
            // add "empty" category to beginning of collection
            ((List<ArticleCategory>)articleCategories).Insert(0, emptyCategory);

            this.ArticleLibraryComboBox.ItemsSource = articleCategories;
            this.ArticleLibraryComboBox.DisplayMemberPath = "Name";
            this.ArticleLibraryComboBox.SelectedValuePath = "Id";

            // Setting index 0 raises SelectionChanged only when the selection actually changes;
            // the explicit load below fills the list either way.
            this.ArticleLibraryComboBox.SelectedIndex = 0;

            this.loadArticleLibrary(null);
        }

        /// <summary>
        /// Builds one unticked, disabled row per critical substance, so nothing can be ticked until
        /// an article is selected. Names get " (A)" for ALLERGEN_TYPE and " (Z)" otherwise, for
        /// example an allergen "Gluten" shows as "Gluten (A)".
        /// </summary>
        public void initializeCriticalSubstances(DorraVexBusinessObjects.Persistence.PersistenceManager pm)
        {
            this.TemporaryCriticalSubstanceAssignments = new ObservableCollection<TemporaryCriticalSubstanceAssignment>();
            foreach (DorraVexBusinessObjects.Domain.CriticalSubstance criticalSubstance in pm.GetArticleMasterDataManager().GetAllCriticalSubstances())
            {
                TemporaryCriticalSubstanceAssignment tempcsa = new TemporaryCriticalSubstanceAssignment();
                tempcsa.CriticalSubstanceId = criticalSubstance.Id;
                if (criticalSubstance.SubstanceType == CriticalSubstance.ALLERGEN_TYPE)
                {
                    tempcsa.CriticalSubstanceName = criticalSubstance.Name + " (A)";
                }
                else
                {
                    tempcsa.CriticalSubstanceName = criticalSubstance.Name + " (Z)";
                }
                tempcsa.Included = false;
                tempcsa.Enabled = false;
                tempcsa.SubstanceType = criticalSubstance.SubstanceType;
                this.TemporaryCriticalSubstanceAssignments.Add(tempcsa);
            }
            this.TemporaryCriticalSubstanceAssignmentsList.ItemsSource = this.TemporaryCriticalSubstanceAssignments;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (!this.layoutIsUpToDate)
            {
                DorraVexBusinessObjects.Persistence.PersistenceManager pm = ((DorraVexApplication)Application.Current).PersistenceManager;

                this.initializeArticleCategories(pm);
                this.initializeCriticalSubstances(pm);

                this.layoutIsUpToDate = true;
            }
        }

        private void ArticleLibraryComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Loads with null and then empties the search box, so the list shows only the category
            // filter.
            this.loadArticleLibrary(null);

            // delete serach string
            this.GlobalArticleSearchTextBox.Text = "";
        }

        private void ArticleLibraryListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            DorraVexBusinessObjects.Persistence.PersistenceManager pm = ((DorraVexApplication)Application.Current).PersistenceManager;

            // SelectedValue is the article Id because SelectedValuePath is "Id"; it is null when
            // nothing is selected, for example after ItemsSource is replaced, and then the form is
            // left as it is.
            if (this.ArticleLibraryListBox.SelectedValue != null)
            {
                DorraVexBusinessObjects.Domain.Article article = (DorraVexBusinessObjects.Domain.Article)pm.Get(typeof(DorraVexBusinessObjects.Domain.Article), (int)this.ArticleLibraryListBox.SelectedValue);
                this.fillArticleFormValues(article);
            }
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            DorraVexBusinessObjects.Persistence.PersistenceManager pm = ((DorraVexApplication)Application.Current).PersistenceManager;

            try
            {
                pm.BeginTransaction();

                // An empty IdTextBox, as after clearFormValues, makes int.Parse throw; the catch
                // block rolls back and shows the error.
                int id = int.Parse(this.IdTextBox.Text);
                // For an id of 0 or less no article is touched, and the empty transaction is
                // committed and reported as a success.
                if (id > 0)
                {
                    // add critical substances
                    Article article = (Article)pm.Get(typeof(Article), id);

                    if (article != null && id > 0)
                    {
                        // Replaces rather than merges: every unticked substance is dropped, and
                        // each ticked one is loaded by id within the same transaction and added.
                        article.CriticalSubstancesList.Clear();
                        foreach (TemporaryCriticalSubstanceAssignment csa in this.TemporaryCriticalSubstanceAssignments)
                        {
                            if (csa.Included)
                            {
                                CriticalSubstance criticalSubstance = (CriticalSubstance)pm.Get(typeof(CriticalSubstance), csa.CriticalSubstanceId);
                                article.CriticalSubstancesList.Add(criticalSubstance);
                            }
                        }

                        pm.Update(article);
                    }
                    else
                    {
                        // The transaction is rolled back before this return.
                        pm.RollbackTransaction();
                        MessageBox.Show("Das Lebensmittel mit der Id '" + id + "' konnte nicht gefunden werden.", "Warnung", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        return;
                    }
                }

                pm.CommitTransaction();

                pm.Clear();

                showStatusMessage("Speichern erfolgreich", DorravexStatusMessages.SUCCESS);
            }
            catch (Exception exc)
            {
                // Every exception rolls back the open transaction; the dialog shows the stack
                // trace instead of the message.
                pm.RollbackTransaction();

                MessageBox.Show("Beim Speichern ist ein Fehler aufgetreten: " + exc.StackTrace, "Warnung", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }
        }

        private void RefreshButton_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Loads all articles from persistence and adds them to the ListBox.
        /// </summary>
        /// <param name="searchstring">search condition (filter with like) for all articles</param>
        private void loadArticleLibrary(string searchstring)
        {
            // Without a selected category, for example before the combo box has items, the list
            // keeps its previous contents.
            if (this.ArticleLibraryComboBox.SelectedValue == null)
            {
                return;
            }

            DorraVexBusinessObjects.Persistence.PersistenceManager pm = ((DorraVexApplication)Application.Current).PersistenceManager;

            DorraVexBusinessObjects.Persistence.ArticleMasterDataManager armd = pm.GetArticleMasterDataManager();

            DorraVexBusinessObjects.Domain.ArticleCategory category = (DorraVexBusinessObjects.Domain.ArticleCategory)pm.Get(typeof(DorraVexBusinessObjects.Domain.ArticleCategory), (int)this.ArticleLibraryComboBox.SelectedValue);

            ICollection<DorraVexBusinessObjects.Domain.Article> articles = null;
            if (searchstring == null)
            {
                articles = armd.GetAllArticles(category);
            }
            else
            {
                articles = armd.SearchAllArticles(searchstring, category);
            }

            // The list shows Name and reports Id as SelectedValue, which
            // ArticleLibraryListBox_SelectionChanged casts to int.
            this.ArticleLibraryListBox.ItemsSource = articles;
            this.ArticleLibraryListBox.DisplayMemberPath = "Name";
            this.ArticleLibraryListBox.SelectedValuePath = "Id";
        }

        /// <summary>
        /// Fills the article form with the given articles values.
        /// </summary>
        /// <param name="article">The article.</param>
        private void fillArticleFormValues(Article article)
        {
            this.IdTextBox.Text = article.Id.ToString();
            this.NameTextBox.Text = article.Name;

            DorraVexBusinessObjects.Persistence.PersistenceManager pm = ((DorraVexApplication)Application.Current).PersistenceManager;

            // Rows are rebuilt first, so no tick from the previously shown article carries over;
            // each row is then enabled and ticked only if its id occurs in the article's list.
            this.initializeCriticalSubstances(pm);

            foreach (TemporaryCriticalSubstanceAssignment tcsa in this.TemporaryCriticalSubstanceAssignments)
            {
                tcsa.Enabled = true;

                // search all included assignments
                foreach (CriticalSubstance cs in article.CriticalSubstancesList)
                {
                    if (tcsa.CriticalSubstanceId == cs.Id)
                    {
                        tcsa.Included = true;
                        break;
                    }
                    else
                    {
                        tcsa.Included = false;
                    }
                }
            }
        }

        private void clearFormValues()
        {
            this.IdTextBox.Text = "";
            this.NameTextBox.Text = "";

            DorraVexBusinessObjects.Persistence.PersistenceManager pm = ((DorraVexApplication)Application.Current).PersistenceManager;

            // The rebuilt rows are disabled again, so no ticking is possible until the next
            // article is selected.
            this.initializeCriticalSubstances(pm);
        }

        private void GlobalArticleSearchTextBox_Search(object sender, RoutedEventArgs e)
        {
            SearchTextBox tb = (SearchTextBox)e.Source;

            // Non-empty text runs a search, and empty text reloads all articles of the current
            // category.
            if (tb.Text != null && tb.Text.Length > 0)
            {
                this.loadArticleLibrary(tb.Text);
            }
            else if (tb.Text.Length == 0)
            {
                this.loadArticleLibrary(null);
            }
        }

        /// <summary>
        /// Shows the status message.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="color">The color.</param>
        private void showStatusMessage(String message, String color)
        {
            // Same fade-out routine as on the mandator screen: the color string is parsed by
            // ColorConverter, and the panel collapses when the storyboard completes.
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
            Storyboard.SetTargetProperty(da, new PropertyPath(Button.OpacityProperty));

            // Hide the status panel when the animation is completed
            su.Completed += (s, a) =>
            {
                this.StatusPanel.Visibility = Visibility.Collapsed;
            };
            // Start the storyboard.
            su.Begin();
        }
    }
}
