/*
 * Replays how the calculation screens save and delete articles, dishes, menus and additives, then
 * checks what searches, price calculation and delete guards return. SaveNew and SaveNewArticle
 * store single entities; SaveNewDish saves a dish, adds its ingredient lines through
 * SetIngredients and updates it. DeleteDish and DeleteArticle refuse to delete while a menu or a
 * dish still holds the entity: they then commit without changes and return false. The helpers are
 * internal static, and the accounting tests use SaveNew and SaveNewArticle's siblings as well.
 * Most tests remove what they created, so the shared test database ends without their rows.
 */
using System.Collections.Generic;
using System.Linq;
using DorraVexBusinessObjects.Domain;
using DorraVexBusinessObjects.Persistence;
using Xunit;

namespace DorraVex.Tests
{
    /// <summary>
    /// Kalkulation: articles, dishes, menus and additives, each saved and deleted the way its screen does it.
    /// </summary>
    public class PersistenceCalculationTests
    {
        /// <summary>
        /// Clears the session first, so the entity is saved into a fresh session. It returns the
        /// same instance, whose Id the tests then use.
        /// </summary>
        internal static T SaveNew<T>(PersistenceManager pm, T entity)
        {
            pm.Clear();
            pm.BeginTransaction();
            pm.Save(entity);
            pm.CommitTransaction();
            return entity;
        }

        // TabItemCalculationArticles.SaveButton_Click in NEW mode
        internal static Article SaveNewArticle(PersistenceManager pm, string name, float price, ArticleCategory category, int unitId, int articleClassId)
        {
            // Related entities are loaded by Id inside the transaction, so the article refers to
            // instances held by the current session.
            pm.BeginTransaction();
            Article article = new Article();
            article.Name = name;
            article.ArticleCategory = (ArticleCategory)pm.Get(typeof(ArticleCategory), category.Id);
            article.ArticleClass = (ArticleClass)pm.Get(typeof(ArticleClass), articleClassId);
            article.Unit = (Unit)pm.Get(typeof(Unit), unitId);
            // "- Unbekannt -" has Id 0
            article.Supplier = (Supplier)pm.Get(typeof(Supplier), 0);
            article.Price = price;
            article.Kcal = 100;
            article.ShowInOrderList = 0;
            // Mirrors the screen's duplicate-name check; the article is saved only if no article
            // of that name exists.
            Assert.Null(pm.GetArticleMasterDataManager().GetArticleByName(article.Name));
            pm.Save(article);
            pm.CommitTransaction();
            // Reloads the committed article from the database before returning it.
            pm.GetSession().Refresh(article);
            return article;
        }

        // TabItemCalculationDishes.SaveButton_Click: save the dish, then one line per ingredient, then update it
        internal static DishCalculation SaveNewDish(PersistenceManager pm, string name, DishCategory category, params (Article article, float quantity1)[] lines)
        {
            // The dish is saved before its lines, since each DishCalculationArticle refers to it.
            // The Update afterwards stores the dish with its lines.
            pm.BeginTransaction();
            DishCalculation dish = new DishCalculation();
            dish.Name = name;
            dish.DishCategory = (DishCategory)pm.Get(typeof(DishCategory), category.Id);
            dish.ReleasingUnit = (ReleasingUnit)pm.Get(typeof(ReleasingUnit), 1);
            dish.PortionSize1 = 250;
            dish.PortionSize2 = 150;
            // PortionCount divides the ingredient costs in GetPortionSize1Price; with 2 portions,
            // the soup below comes to 1,50.
            dish.PortionCount = 2;
            Assert.Null(pm.GetDishMasterDataManager().GetDishCalculationByName(dish.Name));
            pm.Save(dish);
            SetIngredients(pm, dish, lines);
            pm.Update(dish);
            pm.CommitTransaction();
            pm.Clear();
            return dish;
        }

        // TabItemCalculationDishes.setDishCalculationArticleListFromForm
        private static void SetIngredients(PersistenceManager pm, DishCalculation dish, (Article article, float quantity1)[] lines)
        {
            // Existing lines are deleted and flushed before the collection is cleared and new
            // lines are saved. A new dish has no list yet, so a local list is used for it.
            ICollection<DishCalculationArticle> dishCalculationArticles = dish.DishCalculationArticlesList;
            if (dishCalculationArticles != null)
            {
                foreach (DishCalculationArticle line in dishCalculationArticles)
                {
                    pm.Delete(line);
                }
                pm.Flush();
                dishCalculationArticles.Clear();
            }
            else
            {
                dishCalculationArticles = new List<DishCalculationArticle>();
            }
            foreach ((Article article, float quantity1) line in lines)
            {
                DishCalculationArticle newLine = new DishCalculationArticle();
                newLine.Article = (Article)pm.Get(typeof(Article), line.article.Id);
                newLine.ReleaseUnitQuantity1 = line.quantity1;
                // The second quantity is always half of the first; for example, 500 gives 250.
                newLine.ReleaseUnitQuantity2 = line.quantity1 / 2;
                newLine.DishCalculation = dish;
                pm.Save(newLine);
                dishCalculationArticles.Add(newLine);
            }
        }

        // TabItemCalculationDishes.DeleteButton_Click; false when a menu still holds the dish
        internal static bool DeleteDish(PersistenceManager pm, int dishId)
        {
            pm.BeginTransaction();
            DishCalculation dish = (DishCalculation)pm.Get(typeof(DishCalculation), dishId);
            // While any menu lists the dish, the transaction is committed unchanged and false is
            // returned.
            if (pm.GetMealMasterDataManager().GetMealTemplatesByDishCalculation(dish).Count > 0)
            {
                pm.CommitTransaction();
                return false;
            }
            // Each dish plan use is removed, and a meal left with no components goes too; the soup
            // test checks that its meal disappears.
            foreach (MealComponent mealComponent in pm.GetMealMasterDataManager().GetAllMealComponents(dish))
            {
                pm.GetMealMasterDataManager().DeleteMealComponentAndMealIfEmpty(mealComponent, pm);
            }
            pm.Flush();
            // Lines are deleted and flushed, and the collection is cleared before the dish itself
            // is deleted.
            foreach (DishCalculationArticle line in dish.DishCalculationArticlesList)
            {
                pm.Delete(line);
            }
            pm.Flush();
            dish.DishCalculationArticlesList.Clear();
            pm.Delete(dish);
            pm.CommitTransaction();
            pm.Clear();
            return true;
        }

        // TabItemCalculationArticles.DeleteButton_Click; false while a dish uses the article
        internal static bool DeleteArticle(PersistenceManager pm, int articleId)
        {
            pm.BeginTransaction();
            Article article = (Article)pm.Get(typeof(Article), articleId);
            // Refused while any dish calculation uses the article; nothing is deleted then.
            if (pm.GetDishMasterDataManager().getDishCalculationsByArticle(article).Count > 0)
            {
                pm.CommitTransaction();
                return false;
            }
            pm.Delete(article);
            pm.CommitTransaction();
            pm.Clear();
            return true;
        }

        [Fact]
        public void ArticlesAreCreatedEditedCopiedFoundAndOnlyDeletedWhenNoDishUsesThem()
        {
            PersistenceManager pm = TestDatabase.Open();
            ArticleMasterDataManager articles = pm.GetArticleMasterDataManager();
            ArticleCategory category = SaveNew(pm, new ArticleCategory() { Name = "Kalkulationstest Obst" });

            Article apple = SaveNewArticle(pm, "Testapfel", 2.0f, category, 1, ArticleClass.NO_DISHPLAN_CHECK_ARTICLE);

            // edit (TabItemCalculationArticles in UPDATE mode)
            pm.BeginTransaction();
            Article a = (Article)pm.Get(typeof(Article), apple.Id);
            a.Name = "Testapfel rot";
            a.Price = 2.5f;
            // The class is changed to DISHPLAN_CHECK_ARTICLE, and the assert below expects this Id
            // to read back equal to ORDER_ARTICLE_CLASS.
            a.ArticleClass = (ArticleClass)pm.Get(typeof(ArticleClass), ArticleClass.DISHPLAN_CHECK_ARTICLE);
            // Clearing detaches a, and Update then attaches the changed object again for the
            // commit.
            pm.Clear();
            pm.Update(a);
            pm.CommitTransaction();
            pm.GetSession().Refresh(a);
            pm.Clear();
            a = (Article)pm.Get(typeof(Article), apple.Id);
            Assert.Equal(new object[] { "Testapfel rot", 2.5f, ArticleMasterDataManager.ORDER_ARTICLE_CLASS }, new object[] { a.Name, a.Price, a.ArticleClass.Id });

            // copy: the form is saved again as a new article under "KOPIE: <name>"
            Article copy = SaveNewArticle(pm, "KOPIE: " + a.Name, a.Price, category, 1, a.ArticleClass.Id);
            Assert.NotEqual(apple.Id, copy.Id);

            // search: more than 3 characters match anywhere, ignoring case; up to 3 only at the start
            Assert.Equal(new[] { "KOPIE: Testapfel rot", "Testapfel rot" }, articles.SearchAllArticles("APFEL", category).Select(x => x.Name));
            // "tes" has 3 characters, so it matches only at the start; the copy begins with
            // "KOPIE" and is not found.
            Assert.Equal(new[] { "Testapfel rot" }, articles.SearchAllArticles("tes", category).Select(x => x.Name));
            // "pfe" appears only inside the names, so a 3-character search finds nothing.
            Assert.Empty(articles.SearchAllArticles("pfe", category));
            Assert.Equal(2, articles.GetAllArticles(category).Count);

            DishCalculation dish = SaveNewDish(pm, "Kalkulationstest Apfelmus", (DishCategory)pm.Get(typeof(DishCategory), 1), (a, 500f));
            // The dish still uses the article, so the delete is refused; once the dish is deleted,
            // the article delete succeeds.
            Assert.False(DeleteArticle(pm, apple.Id));
            Assert.True(DeleteDish(pm, dish.Id));
            Assert.True(DeleteArticle(pm, apple.Id));
            Assert.True(DeleteArticle(pm, copy.Id));
            Assert.Null(pm.Get(typeof(Article), apple.Id));
        }

        [Fact]
        public void SearchesAndNameChecksIgnoreTheCaseOfUmlautsAsSqlServerCompactDid()
        {
            PersistenceManager pm = TestDatabase.Open();
            ArticleMasterDataManager articles = pm.GetArticleMasterDataManager();
            ArticleCategory category = SaveNew(pm, new ArticleCategory() { Name = "Ölsaaten" });
            Article oil = SaveNewArticle(pm, "Öl", 4.0f, category, 1, ArticleClass.NO_DISHPLAN_CHECK_ARTICLE);
            Article apples = SaveNewArticle(pm, "Äpfel", 2.0f, category, 1, ArticleClass.NO_DISHPLAN_CHECK_ARTICLE);

            // the search (lower(Name) like ?), the name check of a new article (like ?) and of a category (= ?)
            Assert.Equal(new[] { "Öl" }, articles.SearchAllArticles("öl", category).Select(x => x.Name));
            Assert.Equal(new[] { "Äpfel" }, articles.SearchAllArticles("Äpf", category).Select(x => x.Name));
            // The name checks also ignore case for umlauts, as "öL" and "ölsaaten" show.
            Assert.Equal(oil.Id, articles.GetArticleByName("öL").Id);
            Assert.Equal(category.Id, articles.GetArticleCategoryByName("ölsaaten").Id);

            // The articles go first, and then the category they belong to.
            Assert.True(DeleteArticle(pm, oil.Id));
            Assert.True(DeleteArticle(pm, apples.Id));
            pm.BeginTransaction();
            pm.Delete(pm.Get(typeof(ArticleCategory), category.Id));
            pm.CommitTransaction();
            pm.Clear();
        }

        [Fact]
        public void DishesAreSavedWithTheirIngredientsEditedAndDeletedWithTheirDishPlanUses()
        {
            PersistenceManager pm = TestDatabase.Open();
            ArticleCategory articleCategory = SaveNew(pm, new ArticleCategory() { Name = "Kalkulationstest Gemüse" });
            DishCategory dishCategory = SaveNew(pm, new DishCategory() { Name = "Kalkulationstest Suppen" });
            // 4,00 per kg; 0,50 per piece
            Article carrot = SaveNewArticle(pm, "Testmöhre", 4.0f, articleCategory, 1, ArticleClass.DISHPLAN_CHECK_ARTICLE);
            Article roll = SaveNewArticle(pm, "Testbrötchen", 0.5f, articleCategory, 3, ArticleClass.NO_DISHPLAN_CHECK_ARTICLE);

            DishCalculation soup = SaveNewDish(pm, "Kalkulationstest Möhrensuppe", dishCategory, (carrot, 500f), (roll, 2f));
            soup = (DishCalculation)pm.Get(typeof(DishCalculation), soup.Id);
            Assert.Equal(2, soup.DishCalculationArticlesList.Count);
            // (500 g * 4,00 / 1000 + 2 * 0,50) / 2 portions
            Assert.Equal(1.5f, soup.GetPortionSize1Price(), 4);
            // "möhren" is longer than 3 characters, so it matches inside "Kalkulationstest
            // Möhrensuppe".
            Assert.Equal(new[] { soup.Id }, pm.GetDishMasterDataManager().SearchAllDishCalculations("möhren", dishCategory).Select(d => d.Id));

            // edit: the ingredient lines are deleted and saved anew from the form
            pm.BeginTransaction();
            soup = (DishCalculation)pm.Get(typeof(DishCalculation), soup.Id);
            soup.PortionCount = 4;
            // The two lines are replaced by one: 1000 g of carrot.
            SetIngredients(pm, soup, new[] { (carrot, 1000f) });
            pm.Update(soup);
            pm.CommitTransaction();
            pm.Clear();
            soup = (DishCalculation)pm.Get(typeof(DishCalculation), soup.Id);
            Assert.Equal(carrot.Id, soup.DishCalculationArticlesList.Single().Article.Id);
            // 1000 g * 4,00 / 1000 = 4,00, over 4 portions = 1,00.
            Assert.Equal(1.0f, soup.GetPortionSize1Price(), 4);
            // The deleted roll line no longer ties the roll to the soup.
            Assert.Empty(pm.GetDishMasterDataManager().getDishCalculationsByArticle(roll));

            // a meal in the dish plan holding only this dish goes with it
            MealLabel label = (MealLabel)pm.Get(typeof(MealLabel), 1);
            Meal meal = SaveNew(pm, new Meal() { Date = new System.DateTime(2033, 3, 7), MealLabel = label });
            // This component is the meal's only one, so DeleteDish removes the meal with it.
            SaveNew(pm, new MealComponent() { Meal = meal, DishCalculation = soup, PortionSize1Count = 5 });
            pm.Clear();

            Assert.True(DeleteDish(pm, soup.Id));
            Assert.Null(pm.Get(typeof(DishCalculation), soup.Id));
            Assert.Null(pm.GetMealMasterDataManager().GetMealByDay(new System.DateTime(2033, 3, 7), label));
            Assert.Empty(pm.GetDishMasterDataManager().getDishCalculationsByArticle(carrot));
        }

        [Fact]
        public void MenusKeepTheirDishesInOrderAndHoldOffTheDishDelete()
        {
            PersistenceManager pm = TestDatabase.Open();
            MealMasterDataManager meals = pm.GetMealMasterDataManager();
            DishCategory category = (DishCategory)pm.Get(typeof(DishCategory), 1);
            // These dishes have no ingredient lines.
            DishCalculation soup = SaveNewDish(pm, "Menütest Suppe", category);
            DishCalculation roast = SaveNewDish(pm, "Menütest Braten", category);

            // TabItemCalculationMeals.SaveButton_Click in NEW mode, a dish may come twice
            pm.BeginTransaction();
            MealTemplate menu = new MealTemplate() { Name = "Menütest Sonntag" };
            Assert.Null(meals.GetMealTemplateByName(menu.Name));
            menu.MealTemplateComponentsList = new List<DishCalculation>();
            // The soup is listed twice, and the read-back expects both the order and the duplicate
            // to be kept.
            foreach (int id in new[] { soup.Id, roast.Id, soup.Id })
            {
                menu.MealTemplateComponentsList.Add((DishCalculation)pm.Get(typeof(DishCalculation), id));
            }
            pm.Save(menu);
            pm.CommitTransaction();
            pm.Clear();

            menu = meals.SearchAllMealTemplates("menütest").Single();
            Assert.Equal(new[] { soup.Id, roast.Id, soup.Id }, menu.MealTemplateComponentsList.Select(d => d.Id));
            Assert.Equal(new[] { menu.Id }, meals.GetMealTemplatesByDishCalculation(roast).Select(m => m.Id));
            // The roast is in the menu, so DeleteDish returns false and leaves it stored.
            Assert.False(DeleteDish(pm, roast.Id));

            // edit: the list is replaced by the dishes of the form
            pm.BeginTransaction();
            menu = (MealTemplate)pm.Get(typeof(MealTemplate), menu.Id);
            // The loaded list is emptied and then replaced, so only the roast remains in the menu.
            menu.MealTemplateComponentsList.Clear();
            menu.MealTemplateComponentsList = new List<DishCalculation>() { (DishCalculation)pm.Get(typeof(DishCalculation), roast.Id) };
            pm.Update(menu);
            pm.CommitTransaction();
            pm.Clear();
            Assert.Empty(meals.GetMealTemplatesByDishCalculation(soup));
            // No menu holds the soup any more, so its delete goes through.
            Assert.True(DeleteDish(pm, soup.Id));

            // TabItemCalculationMeals.DeleteButton_Click: no check, the menu goes
            pm.BeginTransaction();
            // The menu is deleted without any check; after that, the roast can be deleted too.
            pm.Delete(pm.Get(typeof(MealTemplate), menu.Id));
            pm.CommitTransaction();
            pm.Clear();
            Assert.Null(meals.GetMealTemplateByName("Menütest Sonntag"));
            Assert.True(DeleteDish(pm, roast.Id));
        }

        [Fact]
        public void AdditivesAssignedToAnArticleShowInItsDishesAndKeepTheAdditiveFromBeingDeleted()
        {
            PersistenceManager pm = TestDatabase.Open();
            ArticleCategory category = SaveNew(pm, new ArticleCategory() { Name = "Zusatzstofftest" });
            CriticalSubstance colour = SaveNew(pm, new CriticalSubstance() { Name = "Zusatzstofftest Farbstoff", ShortName = "1", SubstanceType = CriticalSubstance.ADDITIVE_TYPE });
            CriticalSubstance gluten = SaveNew(pm, new CriticalSubstance() { Name = "Zusatzstofftest Gluten", ShortName = "A", SubstanceType = CriticalSubstance.ALLERGEN_TYPE });
            Article sausage = SaveNewArticle(pm, "Zusatzstofftest Wurst", 8.0f, category, 1, ArticleClass.NO_DISHPLAN_CHECK_ARTICLE);
            DishCalculation dish = SaveNewDish(pm, "Zusatzstofftest Wurstbrot", (DishCategory)pm.Get(typeof(DishCategory), 1), (sausage, 100f));

            // TabItemCalculationCriticalSubstances.SaveButton_Click: the ticked substances replace the list
            foreach (CriticalSubstance[] ticked in new[] { new[] { gluten }, new[] { colour, gluten } })
            {
                // The first pass ticks gluten only, and the second ticks colour and gluten. Each
                // pass clears the list and refills it, so the second result replaces the first.
                pm.BeginTransaction();
                Article article = (Article)pm.Get(typeof(Article), sausage.Id);
                article.CriticalSubstancesList.Clear();
                foreach (CriticalSubstance substance in ticked)
                {
                    article.CriticalSubstancesList.Add((CriticalSubstance)pm.Get(typeof(CriticalSubstance), substance.Id));
                }
                pm.Update(article);
                pm.CommitTransaction();
                pm.Clear();
            }

            dish = (DishCalculation)pm.Get(typeof(DishCalculation), dish.Id);
            // The dish collects its substances from its articles. Ids are sorted so that the
            // comparison does not depend on list order.
            Assert.Equal(new[] { colour.Id, gluten.Id }, dish.GetCriticalSubstancesList().Select(s => s.Id).OrderBy(id => id));
            // PropertiesCriticalSubstances refuses the delete while articles use the substance
            Assert.Equal(new[] { sausage.Id }, pm.GetArticleMasterDataManager().GetAllArticles(colour).Select(x => x.Id));

            Assert.True(DeleteDish(pm, dish.Id));
            // Once the article is deleted, no article uses the colour substance any more.
            Assert.True(DeleteArticle(pm, sausage.Id));
            Assert.Empty(pm.GetArticleMasterDataManager().GetAllArticles(colour));
        }
    }
}
