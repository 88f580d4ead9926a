/*
 * Tests the lookup of master data by exact name and the delete guard of the Properties screens.
 * The guard lets an entry be deleted only while a query for the entries that use it returns
 * nothing. DeleteUnlessInUse replays that guard. Each test creates its own named entries and links
 * them through an article, dish, meal type or label so that the guard refuses. It then removes the
 * user and checks that the delete succeeds. The last test copies a logo into the installation
 * directory and stores its file name on mandator 1, then reverses both.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using DorraVexBusinessObjects.Domain;
using DorraVexBusinessObjects.Persistence;
using Xunit;

namespace DorraVex.Tests
{
    /// <summary>
    /// Stammdaten: the lookup by name that refuses a second entry of the same name, and the in-use list that holds
    /// off the delete (the Properties screens).
    /// </summary>
    public class PersistenceMasterDataTests
    {
        // The delete of a Properties screen: refused while the in-use list is not empty
        private static bool DeleteUnlessInUse(PersistenceManager pm, Type type, int id, Func<object, ICollection> inUse)
        {
            // The entity is loaded inside the transaction, and inUse runs on that instance.
            pm.BeginTransaction();
            object entity = pm.Get(type, id);
            if (inUse(entity).Count > 0)
            {
                // A refused delete still commits, which ends the open transaction with nothing
                // changed; the session is not cleared in this case.
                pm.CommitTransaction();
                return false;
            }
            pm.Delete(entity);
            pm.CommitTransaction();
            // Clearing after a delete keeps the removed entity from being served from the session
            // cache.
            pm.Clear();
            return true;
        }

        [Fact]
        public void ArticleMasterDataIsFoundByNameAndKeptWhileAnArticleUsesIt()
        {
            PersistenceManager pm = TestDatabase.Open();
            ArticleMasterDataManager articles = pm.GetArticleMasterDataManager();
            ArticleCategory category = PersistenceCalculationTests.SaveNew(pm, new ArticleCategory() { Name = "Stammdatentest Gruppe" });
            Unit unit = PersistenceCalculationTests.SaveNew(pm, new Unit() { Name = "Stammdatentest Gramm", ShortName = "g", ShortNameForCalculation = "g", CalculationFactor = 1, UnitType = Unit.STATIC_UNIT_TYPE });
            Supplier supplier = PersistenceCalculationTests.SaveNew(pm, new Supplier() { Name = "Stammdatentest Lieferant" });
            CriticalSubstance substance = PersistenceCalculationTests.SaveNew(pm, new CriticalSubstance() { Name = "Stammdatentest Sellerie", ShortName = "S", SubstanceType = CriticalSubstance.ALLERGEN_TYPE });

            // Each name lookup returns the entity just saved, in both the article manager and the
            // dish manager.
            Assert.Equal(category.Id, articles.GetArticleCategoryByName("Stammdatentest Gruppe").Id);
            Assert.Equal(unit.Id, articles.GetUnitByName("Stammdatentest Gramm").Id);
            Assert.Equal(supplier.Id, articles.GetSupplierByName("Stammdatentest Lieferant").Id);
            Assert.Equal(substance.Id, pm.GetDishMasterDataManager().GetCriticalSubstanceByName("Stammdatentest Sellerie").Id);
            // A name that is only a prefix of a stored one finds nothing.
            Assert.Null(articles.GetArticleCategoryByName("Stammdatentest"));

            // The article shares the substance's name; the lookups above are per type.
            Article article = PersistenceCalculationTests.SaveNewArticle(pm, "Stammdatentest Sellerie", 3f, category, unit.Id, ArticleClass.NO_DISHPLAN_CHECK_ARTICLE);
            pm.BeginTransaction();
            article = (Article)pm.Get(typeof(Article), article.Id);
            // Supplier and substance are loaded in the article's session before they are attached.
            article.Supplier = (Supplier)pm.Get(typeof(Supplier), supplier.Id);
            article.CriticalSubstancesList.Add((CriticalSubstance)pm.Get(typeof(CriticalSubstance), substance.Id));
            pm.Update(article);
            pm.CommitTransaction();
            pm.Clear();
            // the supplier's articles also make its order form
            Assert.Equal(new[] { article.Id }, articles.GetAllArticles(supplier, 0).Select(a => a.Id));
            // With 1 as the second argument, the same supplier yields no article.
            Assert.Empty(articles.GetAllArticles(supplier, 1));

            // The queries are paired with entries by index; if the order differed, each lambda's
            // cast would meet the wrong type and throw.
            Func<object, ICollection>[] inUse =
            {
                c => (ICollection)articles.GetAllArticles((ArticleCategory)c),
                u => (ICollection)articles.GetAllArticles((Unit)u),
                s => (ICollection)articles.GetAllArticles((Supplier)s),
                s => (ICollection)articles.GetAllArticles((CriticalSubstance)s)
            };
            (Type type, int id)[] entries = { (typeof(ArticleCategory), category.Id), (typeof(Unit), unit.Id), (typeof(Supplier), supplier.Id), (typeof(CriticalSubstance), substance.Id) };
            for (int i = 0; i < entries.Length; i++)
            {
                // All four entries are refused while the article uses them.
                Assert.False(DeleteUnlessInUse(pm, entries[i].type, entries[i].id, inUse[i]));
            }
            // Once the article is deleted, none of the four is in use.
            Assert.True(PersistenceCalculationTests.DeleteArticle(pm, article.Id));
            for (int i = 0; i < entries.Length; i++)
            {
                Assert.True(DeleteUnlessInUse(pm, entries[i].type, entries[i].id, inUse[i]));
            }
            // The deleted unit is no longer found by name.
            Assert.Null(articles.GetUnitByName("Stammdatentest Gramm"));
        }

        [Fact]
        public void DishAndMealMasterDataIsFoundByNameAndKeptWhileInUse()
        {
            PersistenceManager pm = TestDatabase.Open();
            DishMasterDataManager dishes = pm.GetDishMasterDataManager();
            MealMasterDataManager meals = pm.GetMealMasterDataManager();
            // The factor 12 is only stored data; no later assertion reads it.
            ReleasingUnit releasingUnit = PersistenceCalculationTests.SaveNew(pm, new ReleasingUnit() { Name = "Stammdatentest Blech", ShortName = "Bl.", ShortNameForCalculation = "Bl.", CalculationFactor = 12 });
            DishCategory dishCategory = PersistenceCalculationTests.SaveNew(pm, new DishCategory() { Name = "Stammdatentest Kuchen" });
            MealTypeCategory group = PersistenceCalculationTests.SaveNew(pm, new MealTypeCategory() { Name = "Stammdatentest Kita" });
            MealCategory mealCategory = PersistenceCalculationTests.SaveNew(pm, new MealCategory() { Name = "Stammdatentest Vegetarisch", ShortName = "V" });
            MealType mealType = PersistenceCalculationTests.SaveNew(pm, new MealType() { Name = "Stammdatentest Vesper", OrderPosition = 5, WeekDaysCode = "MoWeFr", MealTypeCategory = group });
            // "- KEINE -" leaves the category of a meal type empty
            MealType ungrouped = PersistenceCalculationTests.SaveNew(pm, new MealType() { Name = "Stammdatentest Frühstück", OrderPosition = 5, WeekDaysCode = "Mo" });
            MealLabel label = PersistenceCalculationTests.SaveNew(pm, new MealLabel() { Name = "Stammdatentest Vesper 1", MealType = mealType, MealCategory = mealCategory, MealComponentsCount = 2, OrderPosition = 1 });

            Assert.Equal(releasingUnit.Id, dishes.GetReleasingUnitByName("Stammdatentest Blech").Id);
            Assert.Equal(dishCategory.Id, dishes.GetDishCategoryByName("Stammdatentest Kuchen").Id);
            Assert.Equal(group.Id, meals.GetMealTypeCategoryByName("Stammdatentest Kita").Id);
            Assert.Equal(mealCategory.Id, meals.GetMealCategoryByName("Stammdatentest Vegetarisch").Id);
            Assert.Equal(mealType.Id, meals.GetMealTypeByName("Stammdatentest Vesper").Id);
            Assert.Equal(label.Id, meals.GetMealLabelByName("Stammdatentest Vesper 1").Id);
            // The ungrouped meal type reads back with a null category.
            Assert.Null(meals.GetMealTypeByName("Stammdatentest Frühstück").MealTypeCategory);

            pm.BeginTransaction();
            // The dish is saved by hand so that it can carry both the category and the releasing
            // unit, which the delete guards then find.
            DishCalculation cake = new DishCalculation() { Name = "Stammdatentest Blechkuchen", PortionCount = 24 };
            cake.DishCategory = (DishCategory)pm.Get(typeof(DishCategory), dishCategory.Id);
            cake.ReleasingUnit = (ReleasingUnit)pm.Get(typeof(ReleasingUnit), releasingUnit.Id);
            pm.Save(cake);
            pm.CommitTransaction();
            pm.Clear();
            // A meal with one component ties the cake to the label, so the cake's data stays in
            // use until the label's meals are deleted.
            Meal meal = PersistenceCalculationTests.SaveNew(pm, new Meal() { Date = new DateTime(2038, 9, 1), MealLabel = label });
            PersistenceCalculationTests.SaveNew(pm, new MealComponent() { Meal = meal, DishCalculation = cake, PortionSize1Count = 24 });
            pm.Clear();

            // Releasing unit and dish category are used by the cake, the group by the meal type,
            // and the meal type by its label.
            Assert.False(DeleteUnlessInUse(pm, typeof(ReleasingUnit), releasingUnit.Id, u => (ICollection)dishes.GetAllDishCalculations((ReleasingUnit)u)));
            Assert.False(DeleteUnlessInUse(pm, typeof(DishCategory), dishCategory.Id, c => (ICollection)dishes.GetAllDishCalculations((DishCategory)c)));
            Assert.False(DeleteUnlessInUse(pm, typeof(MealTypeCategory), group.Id, g => (ICollection)meals.GetAllMealTypes((MealTypeCategory)g)));
            Assert.False(DeleteUnlessInUse(pm, typeof(MealType), mealType.Id, t => (ICollection)meals.GetAllMealLabels((MealType)t)));
            // The ungrouped meal type has no labels, so it is deleted.
            Assert.True(DeleteUnlessInUse(pm, typeof(MealType), ungrouped.Id, t => (ICollection)meals.GetAllMealLabels((MealType)t)));

            // PropertiesMealCategories checks nothing: the label's foreign key refuses the delete
            pm.BeginTransaction();
            // The delete is only queued here; the error comes at commit.
            pm.Delete(pm.Get(typeof(MealCategory), mealCategory.Id));
            Assert.ThrowsAny<Exception>(() => pm.CommitTransaction());
            // The rollback ends the failed transaction so that the next BeginTransaction can
            // start.
            pm.RollbackTransaction();

            // PropertiesMealLabels.DeleteButton_Click takes the label's meals with it
            pm.BeginTransaction();
            MealLabel mealLabel = (MealLabel)pm.Get(typeof(MealLabel), label.Id);
            // Each of the label's meals is removed through DeleteMeal before the label itself.
            foreach (Meal entry in meals.GetAllMeals(mealLabel))
            {
                meals.DeleteMeal(entry, pm);
            }
            pm.Delete(mealLabel);
            pm.CommitTransaction();
            pm.Clear();
            // The cake is left without components, so DeleteMeal removed the meals' components as
            // well.
            Assert.Empty(meals.GetAllMealComponents(cake));

            pm.BeginTransaction();
            // Deleting the cake frees the releasing unit and the dish category.
            pm.Delete(pm.Get(typeof(DishCalculation), cake.Id));
            pm.CommitTransaction();
            pm.Clear();
            Assert.True(DeleteUnlessInUse(pm, typeof(ReleasingUnit), releasingUnit.Id, u => (ICollection)dishes.GetAllDishCalculations((ReleasingUnit)u)));
            Assert.True(DeleteUnlessInUse(pm, typeof(DishCategory), dishCategory.Id, c => (ICollection)dishes.GetAllDishCalculations((DishCategory)c)));
            // The meal type goes before its group; while it exists, GetAllMealTypes still finds it
            // under the group.
            Assert.True(DeleteUnlessInUse(pm, typeof(MealType), mealType.Id, t => (ICollection)meals.GetAllMealLabels((MealType)t)));
            Assert.True(DeleteUnlessInUse(pm, typeof(MealTypeCategory), group.Id, g => (ICollection)meals.GetAllMealTypes((MealTypeCategory)g)));
            pm.BeginTransaction();
            // With the label gone, the foreign key no longer refuses this delete.
            pm.Delete(pm.Get(typeof(MealCategory), mealCategory.Id));
            pm.CommitTransaction();
            pm.Clear();
            Assert.Null(meals.GetMealCategoryByName("Stammdatentest Vegetarisch"));
        }

        [Fact]
        public void TheChosenLogoIsCopiedIntoTheInstallationAndNamedOnMandatorOneUntilItIsDeleted()
        {
            PersistenceManager pm = TestDatabase.Open();
            // The chosen file lies outside the installation; the copy keeps its file name.
            string chosenFile = Path.Combine(Path.GetTempPath(), "Stammdatentest-Logo.png");
            string logoFile = Path.Combine(TestDatabase.InstallationDirectory, Path.GetFileName(chosenFile));
            // The content is arbitrary; only the file's existence is checked.
            File.WriteAllText(chosenFile, "Logo");
            try
            {
                // PropertiesMandator.ChooseLogoButton_Click: the file is copied, its name stored
                Mandator mandator = (Mandator)pm.Get(typeof(Mandator), 1);
                // File.Copy without overwrite throws if the target already exists, for instance
                // one left over from an earlier run.
                File.Copy(chosenFile, logoFile);
                pm.BeginTransaction();
                // Only the file name is stored, without a directory.
                mandator.LogoFilename = Path.GetFileName(chosenFile);
                pm.Update(mandator);
                pm.CommitTransaction();
                pm.Clear();
                // loadLogo (here and in the main window) finds the file by the stored name
                mandator = (Mandator)pm.Get(typeof(Mandator), 1);
                // The stored name resolves against the installation directory.
                Assert.True(File.Exists(Path.Combine(TestDatabase.InstallationDirectory, mandator.LogoFilename)));

                // PropertiesMandator.DeleteLogoButton_Click
                File.Delete(Path.Combine(TestDatabase.InstallationDirectory, mandator.LogoFilename));
                pm.BeginTransaction();
                mandator.LogoFilename = null;
                pm.Update(mandator);
                pm.CommitTransaction();
                pm.Clear();
                Assert.Null(((Mandator)pm.Get(typeof(Mandator), 1)).LogoFilename);
                // After the delete button, neither the file nor the name remains.
                Assert.False(File.Exists(logoFile));
            }
            finally
            {
                // The finally block removes both files whatever failed; File.Delete raises no
                // error for a file that does not exist.
                File.Delete(chosenFile);
                File.Delete(logoFile);
            }
        }
    }
}
