/*
 * Code-behind for a WPF tab that edits an article library. It lists articles by category and by
 * optional search text, loads a picked article into a form, and saves, copies or deletes articles
 * through the application's PersistenceManager. The single currentAccessMode field switches the
 * form between adding a new article and updating the picked one: setAccessMode toggles the related
 * buttons and labels, and SaveButton_Click branches on the mode. Combobox sources are filled from
 * the article master data manager on first load or through refreshMasterData, and layoutIsUpToDate
 * stops UserControl_Loaded from rebuilding them when they are current. After a save, delete or
 * import, the application is notified so other listeners can reload articles, and a fading status
 * banner reports success.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Linq;
using System.Globalization;
using DorraVexBusinessObjects.Domain;
using DorraVexBusinessObjects.Persistence;
using System.Collections;
using System.Collections.Generic;
using DorraVex.Screens.Popups;
using DorraVex.UIControls;
using DorraVex.Utils;

namespace DorraVex.Screens
{
    /// <summary>
    /// Interaction logic for TabItemCalculationArticles.xaml
    /// </summary>
    public partial class TabItemCalculationArticles : UserControl {

        /// <summary>
        /// Mode values compared against currentAccessMode. The value -1 means no mode has been
        /// applied yet.
        /// </summary>
        private int ACCESS_MODE_UNDEFINED = -1;
        private int ACCESS_MODE_NEW = 0;
        private int ACCESS_MODE_UPDATE = 1;

        /// <summary>
        /// Starts as undefined, so the first setAccessMode call passes its "mode differs" guard for
        /// either mode and applies the full UI switch.
        /// </summary>
        private int currentAccessMode = -1;

        /// <summary>
        /// Set to true once the comboboxes are bound, so later Loaded events skip the reload.
        /// refreshMasterData sets it to false while it works and back to true at the end.
        /// </summary>
        private bool layoutIsUpToDate = false;

        /// <summary>
        /// Registers this instance on the application object, so the application holds a reference
        /// to this tab.
        /// </summary>
        public TabItemCalculationArticles() {
            this.InitializeComponent();

            DorraVexApplication application = (DorraVexApplication)Application.Current;
            application.TabItemCalculationArticles = this;
        }

        /// <summary>
        /// Reloads parts of the master data. The part "ArticleCategories", "Suppliers" or
        /// "ArticleUnits" reloads that one source, and null reloads all three. Any other name
        /// reloads nothing but still leaves layoutIsUpToDate set to true.
        /// </summary>
        public void refreshMasterData(string part)
        {
            this.layoutIsUpToDate = false;
            
            PersistenceManager pm = ((DorraVexApplication)Application.Current).PersistenceManager;

            // refresh article categories
            if (part == null || part == "ArticleCategories")
            {
                // Rebinds both category comboboxes, which drops their previous selections.
                initializeArticleCategories(pm);
                // select first entry in library combobox, which triggers articlelibrary refresh
                if (this.ArticleLibraryComboBox.Items.Count > 0)
                {
                    // Index 0 is the placeholder entry with Id 0. Selecting it raises
                    // SelectionChanged, and the handler reloads the article list for it.
                    this.ArticleLibraryComboBox.SelectedIndex = 0;
                }

                // cancel any possible article editing in order to avoid complexity during updates
                this.setAccessMode(ACCESS_MODE_NEW, true);

                // Runs after the mode reset, so the list is reloaded unfiltered even when the
                // selection above did not change and raised no event.
                this.loadArticleLibrary(null);
            }
            
                
            // refresh suppliers
            if (part == null || part == "Suppliers")
            {
                // Rebinding keeps the supplier choices in the article form current.
                initializeSuppliers(pm);
            }

            // refresh unit
            if (part == null || part == "ArticleUnits")
            {
                // Rebinding keeps the unit choices in the article form current.
                initializeUnits(pm);
            }

            this.layoutIsUpToDate = true;
        }

        /// <summary>
        /// Makes the Excel export, Excel import and inventory export buttons visible. It is called
        /// only from the first-load path in UserControl_Loaded.
        /// </summary>
        private void RealizePermissionDependencies()
        {
			// Visibility for legal buttons
			this.ExcelExportArticlesButton.Visibility = Visibility.Visible;
			this.ExcelImportArticlesButton.Visibility = Visibility.Visible;
			this.InventoryExportArticlesButton.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Issues two separate queries because the two comboboxes need different lists. The
        /// editor's category combobox gets the plain categories. The library filter combobox gets
        /// its own list with a placeholder of Id 0 at the top. Inserting into one shared list would
        /// put the placeholder into the editor's choices as well.
        /// </summary>
        private void initializeArticleCategories( PersistenceManager pm) {
            ArticleMasterDataManager masterDataManager = pm.GetArticleMasterDataManager();
            ICollection<ArticleCategory> articlecategories = masterDataManager.GetAllArticleCatagories();

            this.ArticleCategoryComboBox.ItemsSource = articlecategories;
            this.ArticleCategoryComboBox.DisplayMemberPath = "Name";
            this.ArticleCategoryComboBox.SelectedValuePath = "Id";

            ICollection<ArticleCategory> articlecategories1 = masterDataManager.GetAllArticleCatagories();

            // add option for not assigned categories
            ArticleCategory emptyArticleCategory = new ArticleCategory() { Id = 0, Name = "Kategorie auswählen (Alle)" };
            ((List<ArticleCategory>)articlecategories1).Insert(0, emptyArticleCategory);

            // The insert above casts to List, so it requires GetAllArticleCatagories to return a
            // List. Selecting the Id 0 entry passes 0 to loadArticleLibrary and to the export
            // popups, and SaveButton_Click treats 0 as matching every category when it decides
            // whether to refresh.
            this.ArticleLibraryComboBox.ItemsSource = articlecategories1;
            this.ArticleLibraryComboBox.DisplayMemberPath = "Name";
            this.ArticleLibraryComboBox.SelectedValuePath = "Id";
        }

        /// <summary>
        /// Binds the unit combobox. Its SelectedValue is the unit Id, which
        /// UnitComboBox_SelectionChanged and SaveButton_Click pass to pm.Get.
        /// </summary>
        private void initializeUnits(PersistenceManager pm) {
            ICollection<Unit> units = pm.GetArticleMasterDataManager().GetAllUnits();

            this.UnitComboBox.ItemsSource = units;
            this.UnitComboBox.DisplayMemberPath = "Name";
            this.UnitComboBox.SelectedValuePath = "Id";
        }

        /// <summary>
        /// Binds the supplier combobox, then inserts a placeholder of Id 0 into the same list
        /// object. The cast requires GetAllSuppliers to return a List. fillArticleFormValues
        /// selects index 0 for articles without a supplier, and saving with the placeholder
        /// selected passes 0 to pm.Get for the supplier.
        /// </summary>
        private void initializeSuppliers(PersistenceManager pm) {
            ICollection<Supplier> suppliers = pm.GetArticleMasterDataManager().GetAllSuppliers();

            this.SupplierComboBox.ItemsSource = suppliers;
            this.SupplierComboBox.DisplayMemberPath = "Name";
            this.SupplierComboBox.SelectedValuePath = "Id";

            // add option for not assigned suppliers
            Supplier emptySupplier = new Supplier() { Id = 0, Name = "- Unbekannt -" };
            ((List<Supplier>)suppliers).Insert(0, emptySupplier);
        }

        /// <summary>
        /// Runs the full initialisation only while the layout is not yet current. The order
        /// matters: sources are bound first, then the form is reset to new mode, then the library
        /// list is loaded for the first filter entry.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e) {
            if (!this.layoutIsUpToDate) {
                PersistenceManager pm = ((DorraVexApplication)Application.Current).PersistenceManager;

                initializeArticleCategories(pm);
                initializeUnits(pm);
                initializeSuppliers(pm);


                // cancel any possible article editing in order to avoid complexity during updates
                this.setAccessMode(ACCESS_MODE_NEW, true);

                // select first entry in library combobox, which triggers articlelibrary refresh
                if (this.ArticleLibraryComboBox.Items.Count > 0) {
                    // Selecting index 0 raises SelectionChanged, which already loads the list. The
                    // explicit load that follows also covers the case where index 0 was already
                    // selected and no event fires.
                    this.ArticleLibraryComboBox.SelectedIndex = 0;
                    this.loadArticleLibrary(null);
                }

                // Applied once here, after the data is bound.
                RealizePermissionDependencies();

                // Later Loaded events, for example when the tab is shown again, skip the block
                // above until refreshMasterData runs.
                this.layoutIsUpToDate = true;
            }
        }

        /// <summary>
        /// Reloads the picked category without a filter, then empties the search box so its text
        /// matches the unfiltered list.
        /// </summary>
        private void ArticleLibraryComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            this.loadArticleLibrary();
            this.GlobalArticleSearchTextBox.Text = "";
        }

        /// <summary>
        /// Switches to update mode before filling the form, so the Copy and Delete controls appear
        /// for the loaded article. SelectedValue is null when the list is unselected or its source
        /// is replaced, and the form then keeps its current contents.
        /// </summary>
        private void ArticleLibraryListBox_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            PersistenceManager pm = ((DorraVexApplication)Application.Current).PersistenceManager;

            if (this.ArticleLibraryListBox.SelectedValue != null) {
                this.setAccessMode(ACCESS_MODE_UPDATE);

                // SelectedValuePath is "Id", so the selected value is the article Id. The full
                // article is fetched again rather than taken from the list item.
                Article a = (Article)pm.Get(typeof(Article), (int)this.ArticleLibraryListBox.SelectedValue);
                this.fillArticleFormValues(a);
            }
        }

        /// <summary>
        /// Shows the chosen unit's short name next to the factor field and shows the dynamic factor
        /// panel only for dynamic units. A null value or the Id 0 is ignored, so the panel keeps
        /// its last state. The panel's visibility also decides whether validateForm requires the
        /// factor.
        /// </summary>
        private void UnitComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            if (this.UnitComboBox.SelectedValue != null && (int)this.UnitComboBox.SelectedValue > 0){
                Unit unit = (Unit)((DorraVexApplication)(Application.Current)).PersistenceManager.Get(typeof(Unit), (int)this.UnitComboBox.SelectedValue);

                this.DynamicUnitShortName.Text = unit.ShortName;
                
                if (unit.UnitType == ArticleMasterDataManager.DYNAMIC_UNIT_TYPE)
                {
                    this.DynamicCalculationFactorPanel.Visibility = Visibility.Visible;
                }
                else
                {
                    this.DynamicCalculationFactorPanel.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Shows the update-mode text. The null check covers a Checked event raised before the
        /// label element exists.
        /// </summary>
        private void ModeUpdateRadioButton_Checked(object sender, RoutedEventArgs e) {
            if (this.ModeInformationLabel != null) {
                String label = "In der Lebensmittelbibliothek ändern";

                ModeInformationLabel.Content = label;
            }
        }

        /// <summary>
        /// Shows the new-mode text, with the same guard against a Checked event raised before the
        /// label exists.
        /// </summary>
        private void ModeNewRadioButton_Checked(object sender, RoutedEventArgs e) {
            if ( this.ModeInformationLabel != null) {
                String label = "Zur Lebensmittelbibliothek hinzufügen";

                ModeInformationLabel.Content = label;
            }
        }

        /// <summary>
        /// Builds a detached Article from the form fields. In new mode it saves that article after
        /// checking that its name is unused. In update mode it copies the values onto the persisted
        /// article whose Id is in IdTextBox and updates it. Everything runs in one transaction, and
        /// any exception rolls it back and shows the message. Afterwards the library list is
        /// refreshed and listeners are notified when a new article was stored or a name changed,
        /// since the list shows names.
        /// </summary>
        private void SaveButton_Click(object sender, RoutedEventArgs e) {
            if (!this.validateForm()) {
                return;
            }

            if (this.getAccessMode() == this.ACCESS_MODE_UNDEFINED) {
                MessageBox.Show("Access mode is undefined...");
            }

            // check whether name of article is changed
            bool namechanged = false;
            // savePerformed records whether the save or update line was reached, and it decides
            // the refresh, notify and clear steps after the try block.
            bool savePerformed = false;
            int selectedArticleCategory = 0;
            // Id assigned by Save for a new article, passed to notifyNewArticleCreated.
            int storedArticleId = 0;
            

            PersistenceManager pm = ((DorraVexApplication)Application.Current).PersistenceManager;
            try {
                pm.BeginTransaction();

                Article article = new Article();
                article.Name = this.NameTextBox.Text;
                // validateForm has already rejected a null category, unit or supplier, so the int
                // casts here and below have values.
                article.ArticleCategory = (ArticleCategory)pm.Get(typeof(ArticleCategory), (int)this.ArticleCategoryComboBox.SelectedValue);

                if (this.DishplanCheckCheckBox.IsChecked == true) {
                    // The checkbox maps to one of two fixed ArticleClass records: checked means
                    // the dishplan-check class, unchecked means the other.
                    article.ArticleClass = (ArticleClass)pm.Get(typeof(ArticleClass), ArticleClass.DISHPLAN_CHECK_ARTICLE);
                } else {
                    article.ArticleClass = (ArticleClass)pm.Get(typeof(ArticleClass), ArticleClass.NO_DISHPLAN_CHECK_ARTICLE);
                }

                article.Unit = (Unit)pm.Get(typeof(Unit), (int)this.UnitComboBox.SelectedValue);
                article.Supplier = (Supplier)pm.Get(typeof(Supplier), (int)this.SupplierComboBox.SelectedValue);

                // An empty position leaves PurchaseListPosition at the new Article's default and
                // writes "0" back into the box.
                if (this.PurchaseListPositionTextBox.Text != "") {
                    article.PurchaseListPosition = int.Parse(this.PurchaseListPositionTextBox.Text);
                } else {
                    this.PurchaseListPositionTextBox.Text = "0";
                }

                float price = 0;
                // Parsed with the de-DE culture, where the comma is the decimal separator. For
                // example "1.234,5" becomes 1234.5. validateForm has already confirmed that the
                // text parses.
                float.TryParse(this.PriceTextBox.Text, NumberStyles.Any, CultureInfo.CreateSpecificCulture("de-DE"), out price);
                article.Price = price;

                // The optional numeric fields are set only when their boxes are non-empty,
                // otherwise the new Article's defaults remain. The factor is validated only while
                // its panel is visible, so hidden text that does not parse stores 0.
                if (this.DynamicCalculationFactorTextBox.Text != "")
                {
                    float _dynamicCalculationFactor = 0;
                    float.TryParse(this.DynamicCalculationFactorTextBox.Text, NumberStyles.Any, CultureInfo.CreateSpecificCulture("de-DE"), out _dynamicCalculationFactor);
                    article.DynamicCalculationFactor = _dynamicCalculationFactor;
                }

                if (this.NutrientCarbonHydrateTextBox.Text != "")
                {
                    float nutrientCarbonHydrate = 0;
                    // Uses the same de-DE parsing as the price. validateForm checked every
                    // non-empty nutrient box, so these parses succeed.
                    float.TryParse(this.NutrientCarbonHydrateTextBox.Text, NumberStyles.Any, CultureInfo.CreateSpecificCulture("de-DE"), out nutrientCarbonHydrate);
                    article.NutrientCarbonHyrate = nutrientCarbonHydrate;
                }

                if (this.NutrientFatTextBox.Text != "")
                {
                    float nutrientFat = 0;
                    float.TryParse(this.NutrientFatTextBox.Text, NumberStyles.Any, CultureInfo.CreateSpecificCulture("de-DE"), out nutrientFat);
                    article.NutrientFat = nutrientFat;
                }

                if (this.NutrientProteinTextBox.Text != "")
                {
                    float nutrientProtein = 0;
                    float.TryParse(this.NutrientProteinTextBox.Text, NumberStyles.Any, CultureInfo.CreateSpecificCulture("de-DE"), out nutrientProtein);
                    article.NutrientProtein = nutrientProtein;
                }

                if (this.KcalTextBox.Text != "")
                {
                    float kcal = 0;
                    float.TryParse(this.KcalTextBox.Text, NumberStyles.Any, CultureInfo.CreateSpecificCulture("de-DE"), out kcal);
                    article.Kcal = kcal;
                }

                // Order Id and order unit are free text and are copied as typed, including empty
                // strings.
                article.OrderId = this.OrderIdTextBox.Text;
                article.OrderUnitText = this.OrderUnitTextBox.Text;

                // The order-list flag is stored as 1 or 0, not as a bool.
                if (this.ShowInOrderListCheckBox.IsChecked == true)
                {
                    article.ShowInOrderList = 1;
                }
                else
                {
                    article.ShowInOrderList = 0;
                }

                // The target stored quantity is kept as text, with no numeric check.
                article.TargetQuantityStored = this.TargetQuantityStoredTextBox.Text;

                // take action depending on the access mode (add or update)
                if (this.getAccessMode() == this.ACCESS_MODE_NEW) {
                    // check whether any article exists with the same name
                    if (pm.GetArticleMasterDataManager().GetArticleByName(article.Name) == null) {
                        // The name check runs before Save. A duplicate shows a warning, rolls back
                        // and returns before any refresh or notification. The Id is read after
                        // Save because Save assigns it.
                        pm.Save(article);
                        storedArticleId = article.Id;
                        savePerformed = true;
                    } else {
                        MessageBox.Show("Es ist bereits ein Lebensmittel mit der Bezeichnung '"
                                    + article.Name + "' vorhanden.", "Warnung", MessageBoxButton.OK, MessageBoxImage.Warning);
                        pm.RollbackTransaction();
                        return;
                    }
                } else if (this.getAccessMode() == this.ACCESS_MODE_UPDATE) {

                    // The Id comes from IdTextBox, which fillArticleFormValues sets when an
                    // article is picked from the list.
                    article.Id = int.Parse(this.IdTextBox.Text);
                    
                    // The persisted article. Its fields are overwritten below so that this
                    // instance, not the detached one built above, is the one updated.
                    Article a = (Article)pm.Get(typeof(Article), article.Id);

                    // check whether name has been changed
                    if (a.Name != article.Name)
                    {
                        // A renamed article needs the library list refreshed, since the list
                        // displays names.
                        namechanged = true;
                    }

                    // Every field read from the form is copied, so a field added to the form must
                    // also be added to this list to reach the database on update.
                    a.Name = article.Name;
                    a.ArticleCategory = article.ArticleCategory;
                    a.ArticleClass = article.ArticleClass;
                    a.Unit = article.Unit;
                    a.Supplier = article.Supplier;
                    a.PurchaseListPosition = article.PurchaseListPosition;
                    a.Price = article.Price;
                    a.DynamicCalculationFactor = article.DynamicCalculationFactor;
                    a.NutrientCarbonHyrate = article.NutrientCarbonHyrate;
                    a.NutrientProtein = article.NutrientProtein;
                    a.NutrientFat = article.NutrientFat;
                    a.Kcal = article.Kcal;
                    a.OrderId = article.OrderId;
                    a.OrderUnitText = article.OrderUnitText;
                    a.ShowInOrderList = article.ShowInOrderList;
                    a.TargetQuantityStored = article.TargetQuantityStored;

                    // The session is cleared before Update is called with the loaded instance. The
                    // article variable then points to that instance so the Refresh after commit
                    // acts on what was updated.
                    pm.Clear();
                    if (article.Id > 0) {
                        pm.Update(a);
                        article = a;
                        savePerformed = true;
                    } else {
                        MessageBox.Show("Das Lebensmittel mit der Id '" + article.Id.ToString() + "' konnte nicht gefunden werden.",
                                    "Warnung", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }
                }
				
                // Reached by both branches unless one of them returned or threw.
                pm.CommitTransaction();

                // clear cache of session in order to reload new values
                if (savePerformed)
                {
                    // After a successful commit, the stored instance is refreshed through the
                    // session so cached values match the database.
                    pm.GetSession().Refresh(article);
                }

                // Green-style success banner. Its colour string comes from DorravexStatusMessages.
                this.showStatusMessage("Speichern erfolgreich", DorravexStatusMessages.SUCCESS);
            } catch (Exception ex) {
                // Any exception in the block, including a failed parse or a lookup, undoes the
                // whole transaction.
                pm.RollbackTransaction();
                MessageBox.Show("Beim Speichern ist ein Fehler aufgetreten: " + ex.Message, "Warnung", MessageBoxButton.OK, MessageBoxImage.Warning);
            }

            // refresh library if necessary
            if (namechanged || (savePerformed && this.getAccessMode() == this.ACCESS_MODE_NEW ))
            {
                // The list is reloaded only when the filter shows all categories (Id 0) or the
                // saved article's category equals the filter. For example, with filter 3 and an
                // article saved under category 5 the list is left as is, since the article would
                // not appear in it.
                if ((int)this.ArticleLibraryComboBox.SelectedValue == 0
                            || (int)this.ArticleCategoryComboBox.SelectedValue == (int)this.ArticleLibraryComboBox.SelectedValue)
                {
                    // Reapplies the current search text as well as the category.
                    this.refreshArticleLibrary((int)this.ArticleLibraryComboBox.SelectedValue);
                }

                if (selectedArticleCategory != 0)
                {
                    this.ArticleLibraryListBox.SelectedValue = selectedArticleCategory;
                }

                // notify listeners that articles have changed. This is necessary to update RezepturKalulation
                ((DorraVexApplication)Application.Current).notifyArticleMasterDataChanged("Articles");
                
                // notify listeners that an new article was created.
                if ( this.getAccessMode() == this.ACCESS_MODE_NEW)
                {
                    ((DorraVexApplication)Application.Current).notifyNewArticleCreated(storedArticleId);
                }
            }

                // clear input fields in case of new articles
            if (savePerformed && this.getAccessMode() == this.ACCESS_MODE_NEW)
            {
                // After a new article is stored the form is emptied for the next entry, and the
                // mode stays new.
                this.clearArticleFormValues();
            }
        }

        /// <summary>
        /// Switches to new mode and clears the form. In new mode already it does nothing, because
        /// setAccessMode returns early when the mode is unchanged.
        /// </summary>
        private void NewArticleButton_Click(object sender, RoutedEventArgs e) {
            this.setAccessMode(this.ACCESS_MODE_NEW);
        }

        /// <summary>
        /// Turns the loaded article into a new one: the form values stay, the Id becomes 0, and the
        /// name gets a prefix, so "Butter" becomes "KOPIE: Butter". The prefix means saving without
        /// edits does not collide with the original's name in the duplicate-name check. Passing
        /// false keeps the copied values in the form.
        /// </summary>
        private void CopyArticleButton_Click(object sender, RoutedEventArgs e) {
            this.IdTextBox.Text = "0";
            this.NameTextBox.Text = "KOPIE: " + this.NameTextBox.Text;
            this.setAccessMode(this.ACCESS_MODE_NEW, false);
        }

        /// <summary>
        /// After a Yes confirmation, deletes the article whose Id is in IdTextBox unless a dish
        /// calculation uses it. In every confirmed case it returns the form to new mode, notifies
        /// listeners and reloads the list.
        /// </summary>
        private void DeleteButton_Click(object sender, RoutedEventArgs e) {
            if (this.IdTextBox.Text == null) {
                MessageBox.Show("Es wurde kein Lebensmittel ausgewählt.", "Warnung", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // confirm delete
            if (MessageBox.Show("Soll das ausgewählte Lebensmittel wirklich gelöscht werden?",
                                    "Löschen bestätigen", MessageBoxButton.YesNo, MessageBoxImage.Question)
                                    == MessageBoxResult.Yes) {
                // Parsing happens outside the try block below, so text that is not an integer
                // throws here rather than being reported by the error dialog.
                int articleId = int.Parse(this.IdTextBox.Text);

                PersistenceManager pm = ((DorraVexApplication)Application.Current).PersistenceManager;

                pm.BeginTransaction();
                try {
                    // Loaded inside the transaction so the usage check and the delete see the same
                    // article.
                    Article article = (Article)pm.Get(typeof(Article), (int)articleId);

                    // check whether article is in use in any dishcalculation. If yes alert and cancel.
                    DishMasterDataManager dishMasterDataManager = pm.GetDishMasterDataManager();
                    // An article used by any dish calculation is not deleted. The dialog names the
                    // calculations so the user can find them.
                    ICollection<DishCalculation> dishcalculations = dishMasterDataManager.getDishCalculationsByArticle(article);
                    
                    if ( dishcalculations != null && dishcalculations.Count > 0) {
                        String msg = "";
                        // Lists at most five names and then "...". With seven calculations the
                        // text holds five names and a trailing "...", while the count in the
                        // message still says 7.
                        for (int i = 0; i < dishcalculations.Count; i++)
                        {
                            if (i < 5)
                            {
                                msg = msg + "\r\n" + dishcalculations.ElementAt<DishCalculation>(i).Name;
                            }
                            else
                            {
                                msg = msg + "\r\n...";
                                break;
                            }
                        }

                        MessageBox.Show("Dar Lebensmittel kann nicht gelöscht werden, da dar Lebensmittel in den folgenden "
                            + dishcalculations.Count.ToString() + " Rezepturen(en) verwendet wird:" + msg,
                                    "Warnung", MessageBoxButton.OK, MessageBoxImage.Warning);
                        // Nothing was changed, so the transaction is simply committed before
                        // returning. This return also skips the mode reset and reload at the end
                        // of the method.
                        pm.CommitTransaction();
                        
                        return;
                    }

                    // Runs only when no dish calculation uses the article.
                    pm.Delete(article);

                    pm.CommitTransaction();
                    // The session is cleared after the commit so later reads fetch fresh data.
                    pm.Clear();

                    this.showStatusMessage("Löschen erfolgreich", DorravexStatusMessages.SUCCESS);
                } catch (Exception ex) {
                    pm.RollbackTransaction();
                    MessageBox.Show("Beim Löschen des Lebensmittels ist ein Fehler aufgetreten: " + ex.Message, "Fehler", MessageBoxButton.OK, MessageBoxImage.Error);
                }

                // Runs after a delete or a failure, but not after the in-use warning. The list is
                // reloaded with the search text as typed, so an empty box passes "" and the search
                // path of loadArticleLibrary is used.
                this.setAccessMode(this.ACCESS_MODE_NEW);
                ((DorraVexApplication)Application.Current).notifyArticleMasterDataChanged("Articles");
                this.loadArticleLibrary(this.GlobalArticleSearchTextBox.Text);
            }
        }

        /// <summary>
        /// Opens the field-selection export popup only when MSOfficeHelper.checkExcel reports
        /// Excel, otherwise shows an error. An empty search box is turned into null so the popup
        /// receives no filter. The category Id may be 0 for the placeholder entry.
        /// </summary>
        private void ExcelExportArticlesButton_Click(object sender, RoutedEventArgs e) {
            if (MSOfficeHelper.checkExcel()) {

                // get search string, if any applied
                String searchstring = this.GlobalArticleSearchTextBox.Text;

                if (searchstring != null && searchstring.Length == 0){
                    searchstring = null;
                }

                // get ArticleCategory
                int articlecategoryId = (int)this.ArticleLibraryComboBox.SelectedValue;

                // popup to select fields for export
                ArticleExportFieldSelectionPopupWindow field_selection_pouppup
                    = new ArticleExportFieldSelectionPopupWindow(((DorraVexApplication)Application.Current).PersistenceManager, searchstring, articlecategoryId);
                field_selection_pouppup.ShowDialog();

            } else {
                MessageBox.Show("Ihr System unterstützt diese Funktion nicht." + System.Environment.NewLine
                                    + "Microsoft Excel 2007 oder neuer muß installiert sein."
                                    , "Microsoft Excel Fehler", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Same Excel check and parameters as the Excel export, but opens the inventory export
        /// popup.
        /// </summary>
        private void InventoryExportArticlesButton_Click(object sender, RoutedEventArgs e)
        {
            if (MSOfficeHelper.checkExcel())
            {

                // get search string, if any applied
                String searchstring = this.GlobalArticleSearchTextBox.Text;

                if (searchstring != null && searchstring.Length == 0)
                {
                    searchstring = null;
                }

                // get ArticleCategory
                int articlecategoryId = (int)this.ArticleLibraryComboBox.SelectedValue;

                // popup for inventory export
                ArticleInventoryExportPopupWindow inventoryselection_popup
                    = new ArticleInventoryExportPopupWindow(((DorraVexApplication)Application.Current).PersistenceManager, searchstring, articlecategoryId);
                inventoryselection_popup.ShowDialog();

            }
            else
            {
                MessageBox.Show("Ihr System unterstützt diese Funktion nicht." + System.Environment.NewLine
                                    + "Microsoft Excel 2007 oder neuer muß installiert sein."
                                    , "Microsoft Excel Fehler", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Opens the import dialog modally. After it closes, whatever was imported, the form
        /// returns to new mode, listeners are notified and the list is reloaded for the current
        /// filter and search text.
        /// </summary>
        private void ExcelImportArticlesButton_Click(object sender, RoutedEventArgs e) {
            if (MSOfficeHelper.checkExcel()) {
                // popup to import articles
                ArticleImportPopupWindow importDialog = new ArticleImportPopupWindow(((DorraVexApplication)Application.Current).PersistenceManager);
                importDialog.ShowDialog();

                this.setAccessMode(this.ACCESS_MODE_NEW);

                ((DorraVexApplication)Application.Current).notifyArticleMasterDataChanged("Articles");
                this.refreshArticleLibrary((int)this.ArticleLibraryComboBox.SelectedValue);
            } else {
                MessageBox.Show("Ihr System unterstützt diese Funktion nicht." + System.Environment.NewLine
                                    + "Microsoft Excel 2007 oder neuer muß installiert sein."
                                    , "Microsoft Excel Fehler", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /**
         * Loads the article library for the current ArticleCategory and (optional) search string
         */
        private void loadArticleLibrary(String searchstring = null) {
            // SelectedValue is null before the filter combobox has a selection, for example while
            // the sources are being rebound, and the list is left as it is.
            if (this.ArticleLibraryComboBox.SelectedValue == null) {
                return;
            }

            PersistenceManager pm = ((DorraVexApplication)Application.Current).PersistenceManager;

            ArticleMasterDataManager masterDataManager = pm.GetArticleMasterDataManager();
            // The Id 0 of the placeholder entry is passed to pm.Get unchanged, and the manager
            // calls receive whatever it returns.
            ArticleCategory articlecategory = (ArticleCategory)pm.Get(typeof(ArticleCategory), (int)this.ArticleLibraryComboBox.SelectedValue);
            ICollection<Article> articles = null;

            // Only null selects the unfiltered query. Any string, including "", goes through
            // SearchAllArticles.
            if (searchstring == null) {
                articles = masterDataManager.GetAllArticles(articlecategory);
            } else {
                articles = masterDataManager.SearchAllArticles(searchstring, articlecategory);
            }

            // Replacing ItemsSource drops the list's selection.
            this.ArticleLibraryListBox.ItemsSource = articles;
            this.ArticleLibraryListBox.DisplayMemberPath = "Name";
            this.ArticleLibraryListBox.SelectedValuePath = "Id";
        }

        /// <summary>
        /// Setting a different category raises SelectionChanged, whose handler loads the list
        /// unfiltered and empties the search box, so the load below then runs with "". When the
        /// category is unchanged no event fires and the current search text is kept.
        /// </summary>
        private void refreshArticleLibrary(int selectedArticleCategory) {
            this.ArticleLibraryComboBox.SelectedValue = selectedArticleCategory;
            this.loadArticleLibrary(this.GlobalArticleSearchTextBox.Text);
        }

        /// <summary>
        /// Empties the text fields and sets both checkboxes back to checked. IdTextBox and the
        /// comboboxes are left unchanged.
        /// </summary>
        private void clearArticleFormValues() {
            this.NameTextBox.Text = "";
            this.PurchaseListPositionTextBox.Text = "";
            this.PriceTextBox.Text = "";
            this.NutrientCarbonHydrateTextBox.Text = "";
            this.NutrientProteinTextBox.Text = "";
            this.NutrientFatTextBox.Text = "";
            this.KcalTextBox.Text = "";
            this.OrderIdTextBox.Text = "";
            this.OrderUnitTextBox.Text = "";
            this.DynamicCalculationFactorTextBox.Text = "";
            this.ShowInOrderListCheckBox.IsChecked = true;
            this.DishplanCheckCheckBox.IsChecked = true;
            this.TargetQuantityStoredTextBox.Text = "";
        }

        /// <summary>
        /// Copies an article into the form. ArticleCategory, ArticleClass and Unit are read without
        /// null checks, so they must be set. A null Supplier selects the placeholder at index 0.
        /// </summary>
        private void fillArticleFormValues(Article article) {
            this.IdTextBox.Text = article.Id.ToString();
            this.NameTextBox.Text = article.Name;
            this.ArticleCategoryComboBox.SelectedValue = article.ArticleCategory.Id;

            // set ArticleClass
            if (article.ArticleClass.Id == ArticleClass.DISHPLAN_CHECK_ARTICLE ) {
                this.DishplanCheckCheckBox.IsChecked = true;
            } else {
                this.DishplanCheckCheckBox.IsChecked = false;
            }

            // Setting the unit may raise UnitComboBox_SelectionChanged. The short name and panel
            // lines below repeat its work, so they also apply when the unit is unchanged and no
            // event fires.
            this.UnitComboBox.SelectedValue = article.Unit.Id;
            if (article.Supplier != null) {
                this.SupplierComboBox.SelectedValue = article.Supplier.Id;
            } else {
                this.SupplierComboBox.SelectedIndex = 0;
            }
            this.PurchaseListPositionTextBox.Text = article.PurchaseListPosition.ToString() != null ? article.PurchaseListPosition.ToString() : "";
            // Formatted with the de-DE number format, so the comma decimal separator matches the
            // de-DE parsing in validateForm and SaveButton_Click.
            this.PriceTextBox.Text = article.Price.ToString("0.0,0", CultureInfo.GetCultureInfo("de-DE").NumberFormat);
            this.DynamicUnitShortName.Text = article.Unit.ShortName;
            this.DynamicCalculationFactorTextBox.Text = article.DynamicCalculationFactor.ToString("0.0,0", CultureInfo.GetCultureInfo("de-DE").NumberFormat);

            // if dynamic unit, show dynamic calculation factor
            if (article.Unit.UnitType == ArticleMasterDataManager.DYNAMIC_UNIT_TYPE)
            {
                this.DynamicCalculationFactorPanel.Visibility = Visibility.Visible;
            }
            else
            {
                this.DynamicCalculationFactorPanel.Visibility = Visibility.Collapsed;
            }

            // Nutrients and kcal use the default float format with de-DE separators, again
            // matching how they are parsed on save.
            this.NutrientCarbonHydrateTextBox.Text = article.NutrientCarbonHyrate.ToString(CultureInfo.GetCultureInfo("de-DE").NumberFormat);
            this.NutrientProteinTextBox.Text = article.NutrientProtein.ToString(CultureInfo.GetCultureInfo("de-DE").NumberFormat);
            this.NutrientFatTextBox.Text = article.NutrientFat.ToString(CultureInfo.GetCultureInfo("de-DE").NumberFormat);
            this.KcalTextBox.Text = article.Kcal.ToString(CultureInfo.GetCultureInfo("de-DE").NumberFormat);

            this.OrderIdTextBox.Text = article.OrderId;
            this.OrderUnitTextBox.Text = article.OrderUnitText;
            if (article.ShowInOrderList == 1)
            {
                this.ShowInOrderListCheckBox.IsChecked = true;
            }
            else
            {
                this.ShowInOrderListCheckBox.IsChecked = false;
            }
            // The target quantity is text on both sides and is copied unchanged.
            this.TargetQuantityStoredTextBox.Text = article.TargetQuantityStored;
        }

        /// <summary>
        /// Handles the search event of the SearchTextBox. Non-empty text filters the current
        /// category, and empty text reloads it without a filter.
        /// </summary>
        private void GlobalArticleSearchTextBox_Search(object sender, RoutedEventArgs e) {
            SearchTextBox sender2 = (SearchTextBox)e.Source;

            if (sender2.Text != null && sender2.Text.Length > 0) {
                this.loadArticleLibrary(sender2.Text);
            } else if (sender2.Text.Length == 0) {
                this.loadArticleLibrary(null);
            }
        }

        /// <summary>
        /// Checks the fields in form order and stops at the first failure with a warning, moving
        /// focus to that field. Name, category, unit, price and supplier are required. Position and
        /// nutrient fields are checked only when non-empty, and the dynamic factor only while its
        /// panel is visible.
        /// </summary>
        private bool validateForm() {
            if (this.NameTextBox.Text == "") {
                MessageBox.Show("Bitte geben Sie eine Bezeichnung an.", "Warnung", MessageBoxButton.OK, MessageBoxImage.Warning);
                this.NameTextBox.Focus();
                return false;
            }

            if (this.ArticleCategoryComboBox.SelectedValue == null) {
                MessageBox.Show("Bitte wählen Sie eine Lebensmittelgruppe aus.", "Warnung", MessageBoxButton.OK, MessageBoxImage.Warning);
                this.ArticleCategoryComboBox.Focus();
                return false;
            }

            if (this.UnitComboBox.SelectedValue == null) {
                MessageBox.Show("Bitte wählen Sie eine Einheit aus.", "Warnung", MessageBoxButton.OK, MessageBoxImage.Warning);
                this.UnitComboBox.Focus();
                return false;
            }

            float price = 0;
            // Empty text fails TryParse, so the price cannot be left blank, unlike the optional
            // numeric fields.
            if (!float.TryParse(this.PriceTextBox.Text, NumberStyles.Any, CultureInfo.CreateSpecificCulture("de-DE"), out price)) {
                MessageBox.Show("Bitte geben Sie einen Preis ein.", "Warnung", MessageBoxButton.OK, MessageBoxImage.Warning);
                this.PriceTextBox.Focus();
                return false;
            }

            if (this.SupplierComboBox.SelectedValue == null) {
                MessageBox.Show("Bitte wählen Sie einen Lieferanten aus.", "Warnung", MessageBoxButton.OK, MessageBoxImage.Warning);
                this.SupplierComboBox.Focus();
                return false;
            }

            int purchaselistposition = 0;
            
            // An empty position passes, and SaveButton_Click then writes "0" into the box.
            if (this.PurchaseListPositionTextBox.Text != ""
                && !int.TryParse(  this.PurchaseListPositionTextBox.Text, NumberStyles.Any, CultureInfo.CreateSpecificCulture("de-DE"), out purchaselistposition )
                )
            {
                    MessageBox.Show("Bitte geben Sie einen korrekten Wert (0-9999) für Position ein.", "Warnung", MessageBoxButton.OK, MessageBoxImage.Warning);
                    this.PurchaseListPositionTextBox.Focus();
                    return false;
            }

            // check whether dynamic factor has been defined
            if (this.DynamicCalculationFactorPanel.Visibility == System.Windows.Visibility.Visible )
            {
                // The panel is visible only for dynamic units, as set by
                // UnitComboBox_SelectionChanged or fillArticleFormValues, so other units skip this
                // check.
                float dyncalcfactor = 0;
                if (!float.TryParse(this.DynamicCalculationFactorTextBox.Text, NumberStyles.Any, CultureInfo.CreateSpecificCulture("de-DE"), out dyncalcfactor))
                {
                    MessageBox.Show("Bitte geben Sie einen korrekten Wert bei Menge in g an.", "Warnung", MessageBoxButton.OK, MessageBoxImage.Warning);
                    this.DynamicCalculationFactorTextBox.Focus();
                    return false;
                }
            }

            float nutrientcarbonhydrate = 0;
            if (this.NutrientCarbonHydrateTextBox.Text != ""
                && !float.TryParse(this.NutrientCarbonHydrateTextBox.Text, NumberStyles.Any, CultureInfo.CreateSpecificCulture("de-DE"), out nutrientcarbonhydrate)) {
                MessageBox.Show("Bitte geben Sie einen korrekten Wert für Kohlenhydrate (KH) ein.", "Warnung", MessageBoxButton.OK, MessageBoxImage.Warning);
                this.NutrientCarbonHydrateTextBox.Focus();
                return false;
            }

            float nutrientprotein = 0;
            if (this.NutrientProteinTextBox.Text != "" 
                && !float.TryParse(this.NutrientProteinTextBox.Text, NumberStyles.Any, CultureInfo.CreateSpecificCulture("de-DE"), out nutrientprotein)) {
                MessageBox.Show("Bitte geben Sie einen korrekten Wert für Eiweiß (EW) ein.", "Warnung", MessageBoxButton.OK, MessageBoxImage.Warning);
                this.NutrientProteinTextBox.Focus();
                return false;
            }

            float nutrientfat = 0;
            if (this.NutrientFatTextBox.Text != "" 
                && !float.TryParse(this.NutrientFatTextBox.Text, NumberStyles.Any, CultureInfo.CreateSpecificCulture("de-DE"), out nutrientfat)) {
                MessageBox.Show("Bitte geben Sie einen korrekten Wert für Fett ein.", "Warnung", MessageBoxButton.OK, MessageBoxImage.Warning);
                this.NutrientFatTextBox.Focus();
                return false;
            }

            float kcal = 0;
            if (this.KcalTextBox.Text != ""
                && !float.TryParse(this.KcalTextBox.Text, NumberStyles.Any, CultureInfo.CreateSpecificCulture("de-DE"), out kcal))
            {
                MessageBox.Show("Bitte geben Sie einen korrekten Wert für Kilokalorien (kcal) ein.", "Warnung", MessageBoxButton.OK, MessageBoxImage.Warning);
                this.KcalTextBox.Focus();
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns the mode field, which is -1 until the first setAccessMode call.
        /// </summary>
        private int getAccessMode() {
            return this.currentAccessMode;
        }

        /// <summary>
        /// Applies a mode only when it differs from the current one. For example, calling it with
        /// new mode while already in new mode neither resets the controls nor clears the fields,
        /// even with the flag true. Switching to update mode leaves the fields for the caller to
        /// fill. Values other than the new and update modes are ignored.
        /// </summary>
        private void setAccessMode(int mode, bool ClearAllArticleFieldsWhenNew = true) {
            if (mode == ACCESS_MODE_NEW) {
                if (this.getAccessMode() != this.ACCESS_MODE_NEW) {
                    this.currentAccessMode = this.ACCESS_MODE_NEW;

                    this.ModeNewRadioButton.IsChecked = true;
                    this.ModeNewRadioButtonLabel.Visibility = Visibility.Visible;
                    this.ModeUpdateRadioButtonLabel.Visibility = Visibility.Collapsed;
                    this.CopyArticleButton.Visibility = Visibility.Collapsed;
                    this.DeleteFunctionality.Visibility = Visibility.Collapsed;
                    this.NewArticleButton.IsEnabled = false;
                    this.NameTextBox.Focus();
                    // Unselecting raises the list's SelectionChanged with a null value, which its
                    // handler ignores.
                    this.ArticleLibraryListBox.UnselectAll();

                    if (ClearAllArticleFieldsWhenNew) {
                        // Skipped when the flag is false, which lets CopyArticleButton_Click keep
                        // the copied values in the form.
                        this.clearArticleFormValues();
                    }
                }
            } else if (mode == this.ACCESS_MODE_UPDATE) {
                if (this.getAccessMode() != this.ACCESS_MODE_UPDATE) {
                    this.currentAccessMode = this.ACCESS_MODE_UPDATE;

                    this.ModeUpdateRadioButton.IsChecked = true;
                    this.ModeUpdateRadioButtonLabel.Visibility = Visibility.Visible;
                    this.ModeNewRadioButtonLabel.Visibility = Visibility.Collapsed;
                    this.CopyArticleButton.Visibility = Visibility.Visible;
                    this.DeleteFunctionality.Visibility = Visibility.Visible;
                    // Enables the New button so the user can leave update mode. In new mode it is
                    // disabled, since it would do nothing.
                    this.NewArticleButton.IsEnabled = true;
                }
            }
        }

        /// <summary>
        /// Shows a coloured banner with the message and fades it out with the animation supplied by
        /// DorravexStatusMessages. A new storyboard is built on each call, and its Completed
        /// handler hides the panel once the fade ends.
        /// </summary>
        private void showStatusMessage(string message, string color) {
            StatusMessage.Text = message;
            // The color string is given by DorravexStatusMessages and parsed by ColorConverter. It
            // throws if the string is not a valid color.
            StatusPanel.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString(color));
            StatusPanel.Visibility = System.Windows.Visibility.Visible;
            DoubleAnimation storyboardAnimation = DorravexStatusMessages.GetDoubleAnimation();
            Storyboard storyboard = new Storyboard() { Children = { storyboardAnimation } };
            Storyboard.SetTarget(storyboardAnimation, StatusPanel);
            Storyboard.SetTargetProperty(storyboardAnimation, new PropertyPath(UIElement.OpacityProperty));
            storyboard.Completed += delegate {
                StatusPanel.Visibility = System.Windows.Visibility.Hidden;
            };
            storyboard.Begin();
        }
    }
}
