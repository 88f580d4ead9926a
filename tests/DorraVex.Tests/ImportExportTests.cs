/*
 * Each test saves its own records through a database opened per test, runs one import or export
 * job with the arguments its screen would pass, and compares the written file line by line with
 * the expected text. Exports go through Written, which clears the per-program folder under the
 * temp path, runs the job and reads back the single file it left. Imports go through Import, which
 * writes a tab-separated text file for ArticleExcelImport to read. The dish plan tests share one
 * week of meals from DishPlanWeek, which creates it once and then finds it by meal type name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DorraVex.ImportExport;
using DorraVexBusinessObjects.Domain;
using DorraVexBusinessObjects.Persistence;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;
using static DorraVex.Tests.PersistenceCalculationTests;

namespace DorraVex.Tests
{
    /// <summary>
    /// The import and export jobs, each run with what its screen hands it, through the Excel and
    /// Word stand-ins; the tests read back what the stand-in wrote when the export showed it.
    /// </summary>
    public class ImportExportTests
    {
        // Runs the export and returns the lines of the one file the stand-in wrote into
        // <temp>/DorraVex-Excel (or -Word); the folder is removed again. A quoted cell holding a
        // line break spans two lines.
        private static string[] Written(string program, Action export)
        {
            // The folder name comes only from the program name, so every Excel export writes into
            // the same folder.
            string directory = Path.Combine(Path.GetTempPath(), "DorraVex-" + program);
            // An older folder is cleared first, so that Single below sees only the file from this
            // run; Single throws when the job wrote no file or more than one.
            if (Directory.Exists(directory))
            {
                Directory.Delete(directory, true);
            }
            export();
            string text = File.ReadAllText(Directory.GetFiles(directory).Single());
            Directory.Delete(directory, true);
            // The written text ends with a line break, so the split always yields a final empty
            // string, which is why every expected array ends with "".
            return text.Split(new[] { "\r\n" }, StringSplitOptions.None);
        }

        // An article as its form saves it: 100 kcal per 100 g, a piece weighs 60 g.
        private static Article SaveArticle(PersistenceManager pm, string name, float price, ArticleCategory category, int unitId,
            Supplier supplier = null, params CriticalSubstance[] substances)
        {
            // SaveNew comes from PersistenceCalculationTests through the static using; the article
            // gets the class fetched with ArticleClass.NO_DISHPLAN_CHECK_ARTICLE and the unit with
            // the given id, and the tests treat unit 1 as kg and unit 3 as Stk.
            return SaveNew(pm, new Article()
            {
                Name = name,
                Price = price,
                Kcal = 100,
                ArticleCategory = category,
                ArticleClass = (ArticleClass)pm.Get(typeof(ArticleClass), ArticleClass.NO_DISHPLAN_CHECK_ARTICLE),
                Unit = (Unit)pm.Get(typeof(Unit), unitId),
                Supplier = supplier,
                DynamicCalculationFactor = 60,
                CriticalSubstancesList = substances.ToList()
            });
        }

        [Fact]
        public void ArticleExportWritesTheChosenFieldsOfTheCategory()
        {
            PersistenceManager pm = TestDatabase.Open();
            ArticleCategory category = SaveNew(pm, new ArticleCategory() { Name = "Exporttest" });
            // ShortName "A" is what heads the allergen column, written together with the id as "A
            // #id#".
            CriticalSubstance gluten = SaveNew(pm, new CriticalSubstance() { Name = "Exporttest Gluten", ShortName = "A", SubstanceType = CriticalSubstance.ALLERGEN_TYPE });
            Article flour = SaveArticle(pm, "Exporttest Mehl", 1.2f, category, 1, null, gluten);
            // A price of 0f is saved so that the export can be checked for leaving the price cell
            // blank.
            Article egg = SaveArticle(pm, "Exporttest Ei", 0f, category, 3);
            HashSet<string> fields = new HashSet<string>() { "Id", "Name", "UnitName", "Price", "DynamicCalculationFactor", "CriticalSubstances" };

            // TabItemCalculationArticles: no search text is passed as null
            string[] lines = Written("Excel", () => new ArticleExcelExport(pm, null, category.Id, fields).exortArticles());

            // The header row is tab-separated; the first five titles follow the order of the
            // chosen fields, and the substance columns come after them.
            string[] header = lines[0].Split('\t');
            Assert.Equal(new[] { "Lebensmittel-ID", "Lebensmittel-Bezeichnung", "Einheit", "Preis", "Menge g/Stk" }, header.Take(5));
            // The substance column's position depends on how many other substances the database
            // holds, so it is looked up by title rather than fixed.
            int glutenColumn = Array.IndexOf(header, "A #" + gluten.Id + "#");
            Assert.True(glutenColumn >= 5);
            // by name; a zero price stays blank, grams per piece only for a piece unit
            Assert.Equal(new[] { egg.Id.ToString(), "Exporttest Ei", "Stk", "", "60" }, lines[1].Split('\t'));
            string[] flourRow = lines[2].Split('\t');
            // The price is written with a comma and two decimals, 1.2f becoming "1,20", and the
            // grams-per-piece cell stays empty for the kg unit.
            Assert.Equal(new[] { flour.Id.ToString(), "Exporttest Mehl", "kg", "1,20", "" }, flourRow.Take(5));
            // The flour row has exactly glutenColumn + 1 cells, so it ends at the gluten column,
            // where the "x" marks the substance.
            Assert.Equal(glutenColumn + 1, flourRow.Length);
            Assert.Equal("x", flourRow[glutenColumn]);
            // An empty fourth line proves that only the two articles of this category were
            // written.
            Assert.Equal("", lines[3]);
        }

        [Fact]
        public void InventoryListMultipliesPriceAndCountedQuantity()
        {
            PersistenceManager pm = TestDatabase.Open();
            ArticleCategory category = SaveNew(pm, new ArticleCategory() { Name = "Inventurtest" });
            // Flour and egg match the search text below, while "Inventur Zucker" lacks "test" and
            // must be left out.
            Article flour = SaveArticle(pm, "Inventurtest Mehl", 1.2f, category, 1);
            Article egg = SaveArticle(pm, "Inventurtest Ei", 0.25f, category, 3);
            SaveArticle(pm, "Inventur Zucker", 0.99f, category, 1);

            // with the search text of the article list
            string[] lines = Written("Excel", () => new ArticleInventoryExcelExport(pm, "inventurtest", category.Id).exortArticles());

            // The search text "inventurtest" is lower case yet matches "Inventurtest", so the
            // expected rows show that the search ignores case; rows come in name order, Ei before
            // Mehl.
            Assert.Equal(new[]
            {
                "Lebensmittel-ID\tLebensmittel-Bezeichnung\tEinheit\tPreis\tMenge(Anzahl)\tSumme             ",
                egg.Id + "\tInventurtest Ei\tStk\t0,25 €\t0\t=D2*E2",
                flour.Id + "\tInventurtest Mehl\tkg\t1,20 €\t0\t=D3*E3",
                "",
                // the label is merged into D:E
                "\t\t\tInventursumme:\t\t=SUM(F2:F4)",
                ""
            }, lines);
        }

        /// <summary>
        /// The file name is fixed, so each call overwrites the file from the call before; the seven
        /// chosen fields match the seven header columns used by the test.
        /// </summary>
        private static ArticleExcelImport Import(PersistenceManager pm, params string[] lines)
        {
            string fileName = Path.Combine(Path.GetTempPath(), "Importtest.txt");
            File.WriteAllLines(fileName, lines);
            return new ArticleExcelImport(pm, fileName, new HashSet<string>() { "Id", "Name", "ArticleCategoryId", "ArticleClassName", "UnitId", "Price", "SupplierId" });
        }

        [Fact]
        public void ArticleImportCreatesAndUpdatesAfterTheCheckAndRefusesMistakes()
        {
            PersistenceManager pm = TestDatabase.Open();
            ArticleCategory category = SaveNew(pm, new ArticleCategory() { Name = "Importtest" });
            Supplier supplier = SaveNew(pm, new Supplier() { Name = "Importtest Mühle" });
            Article flour = SaveArticle(pm, "Importtest Mehl", 1.2f, category, 1, supplier);
            string header = "Lebensmittel-ID\tLebensmittel-Bezeichnung\tLebensmittelkategorie-ID\tKlasse\tEinheit-ID\tPreis\tLieferant-ID";
            // rest fills the columns from category to unit and ends with a tab, so each row
            // continues with the price and then the supplier id.
            string rest = "\t" + category.Id + "\tLagerartikel\t1\t";
            string message = null;

            // ArticleImportPopupWindow: "Prüfen" (a dry run), then "Importieren"
            ArticleExcelImport import = Import(pm, header, flour.Id + "\tImporttest Mehl" + rest + "1,35\t" + supplier.Id, "n\tImporttest Zucker" + rest + "0,99\t" + supplier.Id);
            // With false the import only checks; the message counts both rows, the changed flour
            // and the new sugar, and the next assert shows that nothing was saved yet.
            Assert.True(import.importArticles(ref message, false));
            Assert.Equal("Zu ändernde Lebensmittel: 2", message);
            Assert.Null(pm.GetArticleMasterDataManager().GetArticleByName("Importtest Zucker"));
            // The same import object is run again with true, now saving, and the message switches
            // to the past-tense count.
            Assert.True(import.importArticles(ref message, true));
            Assert.Equal("Geänderte Lebensmittel: 2", message);
            // The persistence manager is cleared before each read-back, so the asserted values
            // come from a fresh Get.
            pm.Clear();
            Assert.Equal(1.35f, ((Article)pm.Get(typeof(Article), flour.Id)).Price);
            Article sugar = pm.GetArticleMasterDataManager().GetArticleByName("Importtest Zucker");
            // The row whose id cell reads "n" produced a new article, found by name, with every
            // chosen column applied.
            Assert.Equal(new object[] { category.Id, "Lagerartikel", 1, 0.99f, supplier.Id },
                new object[] { sugar.ArticleCategory.Id, sugar.ArticleClass.Name, sugar.Unit.Id, sugar.Price, sugar.Supplier.Id });

            // mistakes are reported by the check, which leaves the import disabled
            Assert.False(Import(pm, header.Replace("Preis", "Preis in €"), flour.Id + "\tImporttest Mehl" + rest + "1,40\t" + supplier.Id).importArticles(ref message, false));
            Assert.Equal("Folgende Spalten sind fehlerhaft gekennzeichnet:\r\nPreis", message);
            Assert.False(Import(pm, header, flour.Id + "\tImporttest Mehl" + rest + "1.40\t" + supplier.Id).importArticles(ref message, false));
            Assert.Equal("Fehler in Zeile 2.\r\nDie Preisangabe ist nicht korrekt.", message);
            // The price is still 1.35 after both refused checks, which shows that neither run
            // changed the article.
            pm.Clear();
            Assert.Equal(1.35f, ((Article)pm.Get(typeof(Article), flour.Id)).Price);

            // with only the price chosen, the rows are still found by their Lebensmittel-ID
            Import(pm, header, flour.Id + "\tImporttest Mehl" + rest + "1,40\t" + supplier.Id);
            // The file written by the call above is read again with only "Price" chosen; the flour
            // row is still matched by its id, and the price becomes 1.40.
            Assert.True(new ArticleExcelImport(pm, Path.Combine(Path.GetTempPath(), "Importtest.txt"), new HashSet<string>() { "Price" }).importArticles(ref message, true));
            pm.Clear();
            Assert.Equal(1.40f, ((Article)pm.Get(typeof(Article), flour.Id)).Price);
            File.Delete(Path.Combine(Path.GetTempPath(), "Importtest.txt"));
        }

        [Fact]
        public void RecipeExportWritesPricesIngredientsAndQuantities()
        {
            PersistenceManager pm = TestDatabase.Open();
            ArticleCategory articleCategory = SaveNew(pm, new ArticleCategory() { Name = "Rezeptexporttest" });
            DishCategory category = SaveNew(pm, new DishCategory() { Name = "Rezeptexporttest" });
            Article flour = SaveArticle(pm, "Rezeptexporttest Mehl", 1.2f, articleCategory, 1);
            Article egg = SaveArticle(pm, "Rezeptexporttest Ei", 0.25f, articleCategory, 3);
            // two portions; the small size takes half the quantities
            DishCalculation pancake = SaveNewDish(pm, "Rezeptexporttest Pfannkuchen", category, (flour, 1000f), (egg, 4f));
            HashSet<string> fields = new HashSet<string>() { "Id", "Name", "DishPrice", "PortionSize1", "PortionCount", "ArticleIds", "ArticleNames", "ReleaseUnitQuantity1" };

            string[] lines = Written("Excel", () => new DishCalculationExcelExport(pm, null, category.Id, fields).exortDishCalculations());

            // The ingredient names are joined with a line break inside one quoted cell, so that
            // cell spans two lines while the ids and quantities are joined with "#".
            Assert.Equal(new[]
            {
                "Speisen-ID\tSpeisen-Bezeichnung\tPreis Groß/Klein\tPortionsgröße-Groß\tPortionsanzahl\tLebensmittel-IDs\tLebensmittel-Namen\tLebensmittelmengen-Groß",
                // (1000 g * 1,20 / 1000 + 4 * 0,25) / 2 portions
                pancake.Id + "\tRezeptexporttest Pfannkuchen\t1,10€ / 0,55€\t250\t2\t" + flour.Id + "#" + egg.Id + "\t\"Rezeptexporttest Mehl",
                "Rezeptexporttest Ei\"\t1000#4",
                ""
            }, lines);
        }

        // The week 10/2031 (Monday 3 March) of a meal type served Monday, Wednesday and Friday: on
        // Monday menu A is a soup with gluten, on Wednesday menu B bread (two rolls of 60 g).
        private static MealType DishPlanWeek(PersistenceManager pm)
        {
            // The week is created only once; later tests find the meal type by name and reuse it,
            // so the dates and labels are never saved twice.
            MealType mealType = pm.GetMealMasterDataManager().GetMealTypeByName("Exportplantest");
            if (mealType != null)
            {
                return mealType;
            }
            // WeekDaysCode "MoWeFr" gives the plan three day rows, which is why Friday shows up
            // without any meal.
            mealType = SaveNew(pm, new MealType() { Name = "Exportplantest", OrderPosition = 9, WeekDaysCode = "MoWeFr" });
            MealCategory vegetarian = SaveNew(pm, new MealCategory() { Name = "Exportplantest Vegetarisch", ShortName = "V" });
            MealLabel a = SaveNew(pm, new MealLabel() { Name = "Exportplantest A", MealType = mealType, OrderPosition = 1 });
            // Only label B has a category; its short name "V" is what the template placeholder
            // MEAL-2-WED-MEALCATEGORY-SHORTNAME turns into.
            MealLabel b = SaveNew(pm, new MealLabel() { Name = "Exportplantest B", MealType = mealType, MealCategory = vegetarian, OrderPosition = 2 });

            ArticleCategory articleCategory = SaveNew(pm, new ArticleCategory() { Name = "Exportplantest" });
            CriticalSubstance gluten = SaveNew(pm, new CriticalSubstance() { Name = "Exportplantest Gluten", ShortName = "A", SubstanceType = CriticalSubstance.ALLERGEN_TYPE });
            Article flour = SaveArticle(pm, "Exportplantest Mehl", 1.2f, articleCategory, 1, null, gluten);
            Article roll = SaveArticle(pm, "Exportplantest Brötchen", 0.5f, articleCategory, 3);
            DishCategory category = (DishCategory)pm.Get(typeof(DishCategory), 1);
            // 500 g at 100 kcal per 100 g for two portions: 250 kcal
            DishCalculation soup = SaveNewDish(pm, "Exportplantest Suppe", category, (flour, 500f));
            // Two rolls of 60 g at 100 kcal per 100 g give 120 kcal, which is 60 kcal per portion
            // for the two portions, as the plan rows show.
            DishCalculation bread = SaveNewDish(pm, "Exportplantest Brot", category, (roll, 2f));

            // Only the Monday meal gets a sales price, 3.9f, which the template writes as "3,90".
            Meal monday = SaveNew(pm, new Meal() { Date = new DateTime(2031, 3, 3), MealLabel = a, SalesPricePG1PortionSize1 = 3.9f });
            SaveNew(pm, new MealComponent() { Meal = monday, DishCalculation = soup, PortionSize1Count = 40 });
            Meal wednesday = SaveNew(pm, new Meal() { Date = new DateTime(2031, 3, 5), MealLabel = b });
            SaveNew(pm, new MealComponent() { Meal = wednesday, DishCalculation = bread, PortionSize1Count = 12 });
            // Clearing before returning means the exports load the week from the database rather
            // than from the objects just saved.
            pm.Clear();
            return mealType;
        }

        [Fact]
        public void DishPlanExportHasDaysDownAndMealLabelsAcross()
        {
            PersistenceManager pm = TestDatabase.Open();
            MealType mealType = DishPlanWeek(pm);

            // DishplanExportPopupWindow, "StandardExport", with nutrient values
            string[] lines = Written("Excel", () => new DishplanExcelExport(pm, 2031, 10, mealType.Id, true).exportDishplan());

            // The title runs from Monday 03.03. to Sunday 09.03.; each cell shows the dish, the
            // gluten short name "A" after the soup, and the nutrient line below it inside one
            // quoted cell.
            Assert.Equal(new[]
            {
                " Speiseplan Exportplantest - KW 10 / 2031 (03.03. - 09.03.2031)",
                "",
                "Datum\tWochentag\tExportplantest A\tExportplantest B",
                "03.03.2031\tMontag\t\"Exportplantest Suppe A",
                "KH:0, EW:0, F:0, kcal:250\"",
                "05.03.2031\tMittwoch\t\t\"Exportplantest Brot ",
                "KH:0, EW:0, F:0, kcal:60\"",
                "07.03.2031\tFreitag",
                "Zusatzstoffe: A - Exportplantest Gluten",
                "Nährwertangaben in Gramm(g): KH - Kohlenhydrate, EW - Eiweiß, F - Fett",
                ""
            }, lines);
        }

        [Fact]
        public void DishPlanTemplateExportFillsThePlaceholdersAndClearsTheRest()
        {
            PersistenceManager pm = TestDatabase.Open();
            MealType mealType = DishPlanWeek(pm);
            // The template is a tab-separated text file that the Excel application opens as a
            // workbook.
            string template = Path.Combine(Path.GetTempPath(), "Speiseplanvorlage.txt");
            File.WriteAllLines(template, new[]
            {
                "Speiseplan",
                "Montag\t#MEAL-1-MON#\t#MEAL-2-MON#",
                "Mittwoch\t#MEAL-1-WED-NAME#\t#MEAL-2-WED-NAME# (#MEAL-2-WED-MEALCATEGORY-SHORTNAME#)",
                "Montag A\t#MEAL-1-MON-COMP-1#\t#MEAL-1-MON-COMP-2#\tAllergene: #MEAL-1-MON-ALLERGENES#",
                "Preis\t#MEAL-1-MON-PRICE-PG1-PS1# €\t#MEAL-1-MON-KCAL-PS1# kcal / #MEAL-1-MON-KJ-PS1# kJ\t#MEAL-1-MON-QUANTITY-PS1# Portionen"
            });

            // DishplanExportPopupWindow, "TemplateExport", without nutrient values
            string[] lines = Written("Excel", () => new DishplanExcelTemplateExport(pm, template, 2031, 10, mealType.Id, false).exportDishplan());

            // Placeholders without data, such as label B on Monday and the soup's second
            // component, are cleared; with nutrients off, the soup cell has no nutrient line, and
            // 250 kcal times 4.184 gives 1046 kJ.
            Assert.Equal(new[]
            {
                "Speiseplan",
                "Montag\tExportplantest Suppe A",
                "Mittwoch\t\tExportplantest Brot (V)",
                "Montag A\tExportplantest Suppe A\t\tAllergene: A",
                "Preis\t3,90 €\t250 kcal / 1046 kJ\t40 Portionen",
                ""
            }, lines);
            // the template itself stays as it was
            Assert.Contains("#MEAL-1-MON#", File.ReadAllText(template));
            File.Delete(template);
        }

        [Fact]
        public void TemplateMarksTakeLongTextsInAnyCaseAndNutrientsInGrey()
        {
            string template = Path.Combine(Path.GetTempPath(), "Speiseplanvorlage-Marken.txt");
            File.WriteAllLines(template, new[] { "#meal-1-mon-name# (Montag)\t#MEAL-1-MON#" });
            // No persistence manager or meal type is needed, because the test calls the two
            // replace methods directly on a range.
            DishplanExcelTemplateExport export = new DishplanExcelTemplateExport(null, template, 2031, 10, 0, true);
            // Twenty names of 20 characters with 19 ", " separators give 438 characters, more than
            // 255.
            string longName = string.Join(", ", Enumerable.Repeat("Exportplantest Suppe", 20));

            string[] lines = Written("Excel", () =>
            {
                Excel.Application excel = new Excel.Application();
                // UsedRange of the first sheet covers both marks in the one-line template.
                Excel.Range range = ((Excel.Worksheet)excel.Workbooks.Add(template).Worksheets[1]).UsedRange;
                // over 255 characters, for a mark written in small letters
                export.replacePlaceholder("#MEAL-1-MON-NAME#", longName, range);
                // the nutrient line below the name, in small grey letters
                export.replaceMeal("#MEAL-1-MON#", "Suppe", "A", "KH:0, EW:0, F:0, kcal:250", range);
                excel.Visible = true;
            });

            // The name replaced the mark inside a longer cell text and kept " (Montag)", while the
            // meal cell holds the name, the short name and the nutrient line below it.
            Assert.Equal(new[] { longName + " (Montag)\t\"Suppe A", "KH:0, EW:0, F:0, kcal:250\"", "" }, lines);
            File.Delete(template);
        }

        [Fact]
        public void WordExportWritesTheDishPlanAsATable()
        {
            PersistenceManager pm = TestDatabase.Open();
            MealType mealType = DishPlanWeek(pm);

            // TabItemDishplanMain, "Word-Export"
            string[] lines = Written("Word", () => new DishplanWordExport(pm, 2031, 10, mealType.Id, true).exportDishplan());

            // Unlike the Excel plan, the Word table has no leading blank line or space before the
            // title, and some rows end with empty cells after a tab.
            Assert.Equal(new[]
            {
                "Speiseplan Exportplantest - KW 10 / 2031 (03.03. - 09.03.2031)",
                "Datum\tWochentag\tExportplantest A\tExportplantest B",
                "03.03.2031\tMontag\t\"Exportplantest Suppe A",
                "KH:0, EW:0, F:0, kcal:250\"\t",
                "05.03.2031\tMittwoch\t\t\"Exportplantest Brot",
                "KH:0, EW:0, F:0, kcal:60\"",
                "07.03.2031\tFreitag\t\t",
                "Zusatzstoffe: A - Exportplantest Gluten",
                "Nährwertangaben in Gramm(g): KH - Kohlenhydrate, EW - Eiweiß, F - Fett",
                ""
            }, lines);
        }

        [Fact]
        public void SupplierOrderFormListsTheOrderArticlesUnderBothAddresses()
        {
            PersistenceManager pm = TestDatabase.Open();
            // PropertiesMandator: the own address
            pm.BeginTransaction();
            Mandator mandator = (Mandator)pm.Get(typeof(Mandator), 1);
            mandator.Name = "Bestelltest Küche";
            mandator.Street = "Hauptstraße 1";
            mandator.Zipcode = "12345";
            mandator.City = "Musterstadt";
            mandator.Phone = "0123 456";
            pm.Update(mandator);
            pm.CommitTransaction();
            ArticleCategory category = SaveNew(pm, new ArticleCategory() { Name = "Bestelltest" });
            Supplier supplier = SaveNew(pm, new Supplier() { Name = "Bestelltest Mühle", City = "Kornheim", Email = "mehl@example.org" });
            Article flour = SaveArticle(pm, "Bestelltest Mehl", 1.2f, category, 1, supplier);
            Article rye = SaveArticle(pm, "Bestelltest Roggen", 1.5f, category, 1, supplier);
            // Kleie is never marked for the order list, so it must be missing from the form.
            SaveArticle(pm, "Bestelltest Kleie", 0.5f, category, 1, supplier);
            // only articles shown in the order list, by their position
            foreach ((Article article, string orderId, int position) in new[] { (flour, "M-405", 2), (rye, "R-997", 1) })
            {
                pm.BeginTransaction();
                Article a = (Article)pm.Get(typeof(Article), article.Id);
                a.OrderId = orderId;
                a.PurchaseListPosition = position;
                a.ShowInOrderList = 1;
                pm.Update(a);
                pm.CommitTransaction();
            }
            pm.Clear();

            // TabItemPurchaseListSupplier, "Excel-Export"
            string[] lines = Written("Excel", () => new PurchaseListExcelExport(pm, supplier.Id).exortPurchaseList());

            // The own address comes first, then the supplier's, then the delivery line and today's
            // date; rows follow the list position, Roggen at 1 before Mehl at 2, with the quantity
            // cell left empty.
            Assert.Equal(new[]
            {
                "Bestelltest Küche", "Hauptstraße 1", "12345 Musterstadt", "Tel.: 0123 456", "", "",
                "Bestelltest Mühle", "Kornheim", "E-Mail: mehl@example.org", "", "",
                "Lieferdatum:", "", "",
                "Bestellung vom " + DateTime.Now.ToString("dd.MM.yyyy"),
                "Pos.\tBest.Nr.\tLebensmittel\tMenge\tEinheit",
                "1\tR-997\tBestelltest Roggen\t\tkg",
                "2\tM-405\tBestelltest Mehl\t\tkg",
                ""
            }, lines);
        }
    }
}
