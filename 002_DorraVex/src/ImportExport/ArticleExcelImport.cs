/*
 * Reads article master data from the first worksheet of an Excel workbook and checks it against,
 * or writes it into, the persisted articles. Row 1 of the used range holds header texts:
 * checkHeaderColumns and checkCriticalSubstancesColumnTable map each selected attribute, and each
 * header ending in a #number# marker, to a column index. importArticles then walks rows 2 onward,
 * looks up or creates an article from the Id column, and compares each selected cell with the
 * stored value. In update mode every change runs in one persistence transaction that is committed
 * only if no row fails; otherwise it only counts the articles that would change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DorraVexBusinessObjects.Domain;
using DorraVexBusinessObjects.Persistence;
using System.Collections;
using System.Text.RegularExpressions;

namespace DorraVex.ImportExport
{
	/// <summary>
	/// Holds the persistence manager, the workbook path and the set of attribute keys to import.
	/// The header checks depend on that key set, and importArticles calls them before it reads any
	/// data row.
	/// </summary>
	class ArticleExcelImport
	{
		/// <summary>
		/// Persistence manager used for lookups by id, for the transaction and for saving or
		/// updating articles.
		/// </summary>
		private PersistenceManager pm;

		/// <summary>
		/// Path of the workbook to read; importArticles stops with a message when it is null or the
		/// file does not exist.
		/// </summary>
		private string excelFileName;

		/// <summary>
		/// Attribute keys chosen for import, such as "Name" or "Price"; only these columns are
		/// looked up, compared and written.
		/// </summary>
		private HashSet<string> SelectedArticleAttributes;

		public ArticleExcelImport(PersistenceManager pm, string excelFileName, HashSet<string> SelectedArticleAttributes)
		{
			this.pm = pm;
			this.excelFileName = excelFileName;
			this.SelectedArticleAttributes = SelectedArticleAttributes;
		}

		/// <summary>
		/// Scans row 1 of the range from column 1 upward and returns the 1-based index of the first
		/// header cell whose text equals columnName exactly, or null if none does. The index is
		/// relative to the range, which matches the Cells[row, column] reads made on the same range
		/// later. A cell whose Value2 is not a string, such as a number, makes the cast throw; the
		/// empty catch skips that column.
		/// </summary>
		public int? checkHeaderColumn(Microsoft.Office.Interop.Excel.Range articleRange, string columnName)
		{
			int? index = null;

			for (int i = 1; i <= articleRange.Columns.Count; i++)
			{
				try
				{
					if ((string)((Microsoft.Office.Interop.Excel.Range)articleRange.Cells[1, i]).Value2 == columnName)
					{
						index = i;
						break;
					}
				}
				catch
				{ }
			}
			return index;
		}

		/// <summary>
		/// Returns true only when all seven attributes needed for a new article (Id, Name,
		/// ArticleCategoryId, ArticleClassName, UnitId, Price, SupplierId) are in the selected set.
		/// The result depends only on that set, not on the table argument.
		/// </summary>
		public bool checkHeaderForCreationOFArticles(Hashtable attributeColumnTable)
		{
			bool result = false;

			if (SelectedArticleAttributes.Contains("Id") && SelectedArticleAttributes.Contains("Name") 
				&& SelectedArticleAttributes.Contains("ArticleCategoryId") && SelectedArticleAttributes.Contains("ArticleClassName") 
				&& SelectedArticleAttributes.Contains("UnitId") && SelectedArticleAttributes.Contains("Price") 
				&& SelectedArticleAttributes.Contains("SupplierId"))
			{
				result = true;
			}

			return result;

		}

		/// <summary>
		/// True when the article has a non-empty name and has a category, class, unit and supplier
		/// assigned; price is not checked.
		/// </summary>
		public bool checkCompletenessOfAttrForCreation(Article ThisArticle)
		{
			bool result = false;
			if (ThisArticle.Name != null && ThisArticle.Name.Length > 0 && ThisArticle.ArticleCategory != null
				&& ThisArticle.ArticleClass != null && ThisArticle.Unit != null && ThisArticle.Supplier != null)
			{
				result = true;
			}

			return result;
		}
		/// <summary>
		/// For each of sixteen attribute keys that is selected, finds the column whose header
		/// carries the matching fixed header text and adds key → column index to
		/// attributeColumnTable. Headers that are missing are joined into a comma-separated list,
		/// so if "Klasse" and "Preis" are both missing, the result is "Klasse, Preis". Returns null
		/// when every selected header was found. Keys outside these sixteen, such as
		/// "CriticalSubstances", are ignored here. Hashtable.Add throws on a duplicate key, so the
		/// table passed in must not already hold these keys.
		/// </summary>
		public string checkHeaderColumns(Microsoft.Office.Interop.Excel.Range articleRange, Hashtable attributeColumnTable)
		{
			string errorMessage = null;

			if (SelectedArticleAttributes.Contains("Id"))
			{
				int? columnIndex = checkHeaderColumn(articleRange, "Lebensmittel-ID");
				if (columnIndex.HasValue) attributeColumnTable.Add("Id", columnIndex);
				else
				{
					if (errorMessage != null) errorMessage = errorMessage + ", " + "Lebensmittel-ID";
					else errorMessage = "Lebensmittel-ID";
				}
			}
			if (SelectedArticleAttributes.Contains("Name"))
			{
				int? columnIndex = checkHeaderColumn(articleRange,  "Lebensmittel-Bezeichnung");
				if (columnIndex.HasValue) attributeColumnTable.Add("Name", columnIndex);
				else
				{
					if (errorMessage != null) errorMessage = errorMessage + ", " + "Lebensmittel-Bezeichnung";
					else errorMessage = "Lebensmittel-Bezeichnung";
				}
			}
			if (SelectedArticleAttributes.Contains("ArticleCategoryId"))
			{
				int? columnIndex = checkHeaderColumn(articleRange, "Lebensmittelkategorie-ID");
				if (columnIndex.HasValue) attributeColumnTable.Add("ArticleCategoryId", columnIndex);
				else
				{
					if (errorMessage != null) errorMessage = errorMessage + ", " + "Lebensmittelkategorie-ID";
					else errorMessage = "Lebensmittelkategorie-ID";
				}
			}
			if (SelectedArticleAttributes.Contains("ArticleClassName"))
			{
				int? columnIndex = checkHeaderColumn(articleRange, "Klasse");
				if (columnIndex.HasValue) attributeColumnTable.Add("ArticleClassName", columnIndex);
				else
				{
					if (errorMessage != null) errorMessage = errorMessage + ", " + "Klasse";
					else errorMessage = "Klasse";
				}
			}
			if (SelectedArticleAttributes.Contains("UnitId"))
			{
				int? columnIndex = checkHeaderColumn(articleRange, "Einheit-ID");
				if (columnIndex.HasValue) attributeColumnTable.Add("UnitId", columnIndex);
				else
				{
					if (errorMessage != null) errorMessage = errorMessage + ", " + "Einheit-ID";
					else errorMessage = "Einheit-ID";
				}
			}
			if (SelectedArticleAttributes.Contains("Price"))
			{
				int? columnIndex = checkHeaderColumn(articleRange, "Preis");
				if (columnIndex.HasValue) attributeColumnTable.Add("Price", columnIndex);
				else
				{
					if (errorMessage != null) errorMessage = errorMessage + ", " + "Preis";
					else errorMessage = "Preis";
				}
			}
			if (SelectedArticleAttributes.Contains("SupplierId"))
			{
				int? columnIndex = checkHeaderColumn(articleRange, "Lieferant-ID");
				if (columnIndex.HasValue) attributeColumnTable.Add("SupplierId", columnIndex);
				else
				{
					if (errorMessage != null) errorMessage = errorMessage + ", " + "Lieferant-ID";
					else errorMessage = "Lieferant-ID";
				}
			}

			if (SelectedArticleAttributes.Contains("NutrientCarbonHyrate"))
			{
				int? columnIndex = checkHeaderColumn(articleRange, "Kohlenhydrate");
				if (columnIndex.HasValue) attributeColumnTable.Add("NutrientCarbonHyrate", columnIndex);
				else
				{
					if (errorMessage != null) errorMessage = errorMessage + ", " + "Kohlenhydrate";
					else errorMessage = "Kohlenhydrate";
				}
			}
			if (SelectedArticleAttributes.Contains("NutrientProtein"))
			{
				int? columnIndex = checkHeaderColumn(articleRange, "Eiweiß");
				if (columnIndex.HasValue) attributeColumnTable.Add("NutrientProtein", columnIndex);
				else
				{
					if (errorMessage != null) errorMessage = errorMessage + ", " + "Eiweiß";
					else errorMessage = "Eiweiß";
				}
			}
			if (SelectedArticleAttributes.Contains("NutrientFat"))
			{
				int? columnIndex = checkHeaderColumn(articleRange, "Fett");
				if (columnIndex.HasValue) attributeColumnTable.Add("NutrientFat", columnIndex);
				else
				{
					if (errorMessage != null) errorMessage = errorMessage + ", " + "Fett";
					else errorMessage = "Fett";
				}
			}
			if (SelectedArticleAttributes.Contains("Kcal"))
			{
				int? columnIndex = checkHeaderColumn(articleRange, "Kalorien");
				if (columnIndex.HasValue) attributeColumnTable.Add("Kcal", columnIndex);
				else
				{
					if (errorMessage != null) errorMessage = errorMessage + ", " + "Kalorien";
					else errorMessage = "Kalorien";
				}
			}
			if (SelectedArticleAttributes.Contains("OrderId"))
			{
				int? columnIndex = checkHeaderColumn(articleRange, "Bestellungsnummer");
				if (columnIndex.HasValue) attributeColumnTable.Add("OrderId", columnIndex);
				else
				{
					if (errorMessage != null) errorMessage = errorMessage + ", " + "Bestellungsnummer";
					else errorMessage = "Bestellungsnummer";
				}
			}
			if (SelectedArticleAttributes.Contains("OrderUnitText"))
			{
				int? columnIndex = checkHeaderColumn(articleRange, "Bestelleinheit");
				if (columnIndex.HasValue) attributeColumnTable.Add("OrderUnitText", columnIndex);
				else
				{
					if (errorMessage != null) errorMessage = errorMessage + ", " + "Bestelleinheit";
					else errorMessage = "Bestelleinheit";
				}
			}
			if (SelectedArticleAttributes.Contains("ShowInOrderList"))
			{
				int? columnIndex = checkHeaderColumn(articleRange, "In Bestellung zeigen");
				if (columnIndex.HasValue) attributeColumnTable.Add("ShowInOrderList", columnIndex);
				else
				{
					if (errorMessage != null) errorMessage = errorMessage + ", " + "In Bestellung zeigen";
					else errorMessage = "In Bestellung zeigen";
				}
			}
			if (SelectedArticleAttributes.Contains("TargetQuantityStored"))
			{
				int? columnIndex = checkHeaderColumn(articleRange, "Lagerzielmenge");
				if (columnIndex.HasValue) attributeColumnTable.Add("TargetQuantityStored", columnIndex);
				else
				{
					if (errorMessage != null) errorMessage = errorMessage + ", " + "Lagerzielmenge";
					else errorMessage = "Lagerzielmenge";
				}
			}
			if (SelectedArticleAttributes.Contains("PurchaseListPosition"))
			{
				int? columnIndex = checkHeaderColumn(articleRange, "Position");
				if (columnIndex.HasValue) attributeColumnTable.Add("PurchaseListPosition", columnIndex);
				else
				{
					if (errorMessage != null) errorMessage = errorMessage + ", " + "Position";
					else errorMessage = "Position";
				}
			}

			return errorMessage;
		}

		/// <summary>
		/// Builds a table from critical-substance id to column index. It picks every header in row
		/// 1 whose text ends with '#', digits and '#', and takes the id from between the last two
		/// '#' characters. Any exception in the loop discards the whole table and returns null.
		/// This includes an id that will not parse, an id with no stored substance, a duplicate id,
		/// or a header cell that the string cast or regex match cannot handle.
		/// </summary>
		public Hashtable checkCriticalSubstancesColumnTable(Microsoft.Office.Interop.Excel.Range articleRange, ArticleMasterDataManager am)
		{
			Hashtable columnTable = new Hashtable();
			// Matches text that ends in a '#', optional digits and a closing '#'; the negative
			// lookahead allows no further character after the closing '#'.
			Regex r = new Regex(@".*([#][0-9]*[#]){1}(?!.)");
			string[] seperator = new string[] { "#" };

			try
			{
				for (int i = 1; i <= articleRange.Columns.Count; i++)
				{
					string val = (string)((Microsoft.Office.Interop.Excel.Range)articleRange.Cells[1, i]).Value2;
					if (r.Match(val).Success)
					{
						string[] splitted = val.Split(seperator, StringSplitOptions.None);
						// Splitting "Name #12#" on '#' gives ["Name ", "12", ""], so the
						// second-to-last part, "12", is the id. A header ending in "##" gives an
						// empty part, and int.Parse throws on it.
						int id = int.Parse(splitted[splitted.Length - 2]);
						int column = i;

						CriticalSubstance cs = (CriticalSubstance)pm.Get(typeof(CriticalSubstance), id);
						if (cs != null)
						{
							columnTable.Add(cs.Id, column);						
						}
						else
						{
							// Thrown only so that the catch below turns an unknown substance id
							// into a null result.
							throw new Exception();
						}
					}
				}
			}
			catch
			{
				columnTable = null;
			}
			return columnTable;
		}

		/// <summary>
		/// Imports or dry-runs the workbook and reports the outcome through message. With update
		/// false nothing is written; message gives the number of articles that would change. With
		/// update true all rows are applied in one transaction that is rolled back on the first
		/// failing row. Returns true when at least one article counted as modified, either in a dry
		/// run or after a successful commit. It returns false for every error, including header
		/// errors.
		/// </summary>
		public bool importArticles(ref string message, bool update)
		{
			// return value: true if there may be a demand of calculation (at least one article was modified)
			bool demandOfCalculation = false;

			///////////////////////////////
			// open EXCEL-Workbook

			if (excelFileName == null)
			{
				message = "Es ist keine Import-Datei angegeben.";
				return false;
			}
			if (!System.IO.File.Exists(excelFileName))
			{
				message = "Die Import-Datei existiert nicht.";
				return false;
			}
			// Used below to resolve article classes by name.
			ArticleMasterDataManager am = pm.GetArticleMasterDataManager();

			// Starts Excel through its COM class. If Excel is not registered, creating it throws
			// before the null check below is reached.
			Microsoft.Office.Interop.Excel.Application excelApp = new Microsoft.Office.Interop.Excel.Application();

			if (excelApp == null)
			{
				message = "EXCEL could not be started. Check that your office installation and project references are correct.";
				return false;
			}
			// Opens the workbook read-only (third argument true).
			Microsoft.Office.Interop.Excel.Workbook excelWorkbook = excelApp.Workbooks.Open(excelFileName, 0, true, 5, "", "", true,
				Microsoft.Office.Interop.Excel.XlPlatform.xlWindows, "t", false, false, 0, true, 1, 0);

			// Only the first worksheet is read.
			Microsoft.Office.Interop.Excel.Worksheet excelSheet = (Microsoft.Office.Interop.Excel.Worksheet)excelWorkbook.Worksheets.get_Item(1);

			if (excelSheet == null)
			{
				message = "Worksheet could not be created. Check that your office installation and project references are correct.";
				return false;
			}

			// Header and data positions are all relative to the used range, so row 1 of the range
			// is the header row and data starts at range row 2.
			Microsoft.Office.Interop.Excel.Range articleRange = excelSheet.UsedRange;

			///////////////////////////////
			// check column structure

			Hashtable attributeColumnTable = new Hashtable();
			// The table is filled with key → column index for each selected attribute whose header
			// was found; errorMessage lists the headers that were not found.
			string errorMessage = checkHeaderColumns(articleRange, attributeColumnTable);
			if (!attributeColumnTable.ContainsKey("Id"))
			{
				// The Id column identifies each row, so it is needed even when Id is not selected.
				int? idColumnIndex = checkHeaderColumn(articleRange, "Lebensmittel-ID");
				if (idColumnIndex.HasValue) attributeColumnTable.Add("Id", idColumnIndex);
				else errorMessage = errorMessage != null ? errorMessage + ", " + "Lebensmittel-ID" : "Lebensmittel-ID";
			}

			// Stays null unless critical substances are selected; the substance loop further down
			// relies on it being non-null only in that case.
			Hashtable ColumnTableCriticalSubstances = null;
			if (SelectedArticleAttributes.Contains("CriticalSubstances"))
			{
				ColumnTableCriticalSubstances = checkCriticalSubstancesColumnTable(articleRange, am);
				if (ColumnTableCriticalSubstances == null)
				{
					errorMessage = errorMessage != null ? errorMessage + ", " + "Zusatzstoff (Falsche ID)" : "Zusatzstoff (Falsche ID)";
				}
			}

			// Rows are processed only when every required header was found; otherwise message
			// lists the faulty headers.
			if (errorMessage == null)
			{
				string theErrorMessage = null;
				int numberOfModifiedArticles = 0;

				// Only update mode opens a transaction, which is why each rollback below is
				// guarded by update.
				if (update) pm.BeginTransaction();

				// walk through articles in worksheet
				for (int row = 2; row <= articleRange.Rows.Count; row++)
				{
					bool creationOfArticleMode = false;
					Article thisArticle = null;
					bool modificationNeeded = false;

					///////////////////////////////
					// if Id exists: search object by Id

					int attrColumn = (int)attributeColumnTable["Id"];
					// Value2 is a double for numeric cells and a string for text cells, which is
					// why each id parse below branches on the type.
					Object value = ((Microsoft.Office.Interop.Excel.Range)articleRange.Cells[row, attrColumn]).Value2;
					// An empty Id cell skips the lookup; thisArticle stays null and the check
					// after this block reports the row as an unknown id.
					if (value != null)
					{
						try
						{
							int id = -1;
							// A numeric cell such as 12.0 becomes id 12.
							if (value is double) id = Convert.ToInt32(value);
							else
							{
								string strValue = (string)value;
								// The text "n" in the Id column marks a row that creates a new
								// article instead of changing an existing one.
								if (strValue == "n")
								{
									if (checkHeaderForCreationOFArticles(attributeColumnTable))
									{
										creationOfArticleMode = true;
										// A new article is counted as modified at once, so the
										// per-field checks below never count it a second time.
										numberOfModifiedArticles++;
										modificationNeeded = true;
									}
									else
									{
										// Creation is refused unless all seven creation attributes
										// are selected; the message is raised as an error just
										// below.
										theErrorMessage = "Das Neuanlegen von Lebensmitteln erfordert folgende Attribute:\n"
											+ "Lebensmittel-ID, Lebensmittel-Bezeichnung, Lebensmittelkategorie-ID,\n" 
											+ "Klasse, Einheit-ID, Preis, Lieferant-ID.";
									}
								}
								else
								{
									id = int.Parse(strValue);
								}
							}

							// Throws into the catch so that this row stops; the catch keeps this
							// message because it is already set.
							if (theErrorMessage != null) throw new Exception();
							if (creationOfArticleMode)
							{
								// don't find article, because its a new article, which should be created
								if (update) thisArticle = new Article();
							}
							else
							{
								// A null result is treated below as an id that does not exist.
								thisArticle = (Article)pm.Get(typeof(Article), id);
							}
						}
						catch
						{
							// Reached when a text id fails int.Parse, or through the throw above,
							// which leaves the creation message in place.
							if (theErrorMessage == null) theErrorMessage = "Fehler in Zeile " + row.ToString() + ".\r\n" + "Die Lebensmittel-ID existiert nicht.";
						}
					}
					// Stops the whole import when this row has an error or no article was found
					// for a non-new row.
					if (theErrorMessage != null || (creationOfArticleMode == false && thisArticle == null))
					{
						if (theErrorMessage == null) theErrorMessage = "Fehler in Zeile " + row.ToString() + ".\r\n" + "Die Lebensmittel-ID existiert nicht.";
						if (update) pm.RollbackTransaction();
						break;
					}

					///////////////////////////////
					// check attribute Name

					if (SelectedArticleAttributes.Contains("Name"))
					{
						string newName = null;
						attrColumn = (int)attributeColumnTable["Name"];
						value = ((Microsoft.Office.Interop.Excel.Range)articleRange.Cells[row, attrColumn]).Value2;
						try
						{
							// An empty name cell is rejected.
							if (value == null) throw new Exception();
							newName = value.ToString();
							// Uniqueness is checked only for new articles or changed names, so an
							// article that keeps its own name does not collide with itself.
							if (creationOfArticleMode || newName != thisArticle.Name)
							{
								// check, whether there exists already an article with this name
								if (pm.GetArticleMasterDataManager().GetArticleByName(newName) != null) throw new Exception();
							}
						}
						catch
						{
							theErrorMessage = "Fehler in Zeile " + row.ToString() + ".\r\n" + "Die Lebensmittel-Bezeichnung ist nicht korrekt oder existiert bereits.";
							if (update) pm.RollbackTransaction();
							break;
						}

						// The modificationNeeded flag makes each article count at most once in
						// numberOfModifiedArticles, however many of its fields change.
						if (creationOfArticleMode || newName != thisArticle.Name)
						{
							if (!modificationNeeded)
							{
								numberOfModifiedArticles++;
								modificationNeeded = true;
							}
							if (update)
							{
								thisArticle.Name = newName;
							}
						}
					}

					///////////////////////////////
					// check ArticleCategoryId

					if (SelectedArticleAttributes.Contains("ArticleCategoryId"))
					{
						attrColumn = (int)attributeColumnTable["ArticleCategoryId"];
						value = ((Microsoft.Office.Interop.Excel.Range)articleRange.Cells[row, attrColumn]).Value2;
						try
						{
							if (value == null) throw new Exception();
							int newArticleCategoryId;
							if (value is double)
							{
								newArticleCategoryId = Convert.ToInt32(value);
							}
							else
							{
								newArticleCategoryId = int.Parse((string)value);
							}

							// The category is looked up only when it differs or the article is
							// new; a lookup that returns null is reported as an unknown category.
							if (creationOfArticleMode || thisArticle.ArticleCategory.Id != newArticleCategoryId)
							{
								ArticleCategory ac = (ArticleCategory)pm.Get(typeof(ArticleCategory), newArticleCategoryId);
								if (ac == null) throw new Exception();
								if (!modificationNeeded)
								{
									numberOfModifiedArticles++;
									modificationNeeded = true;
								}
								if (update)
								{
									thisArticle.ArticleCategory = ac;
								}
							}
						}
						catch
						{
							theErrorMessage = "Fehler in Zeile " + row.ToString() + ".\r\n" + "Die Lebensmittelkategorie-ID ist nicht korrekt oder existiert nicht.";
							if (update) pm.RollbackTransaction();
							break;
						}
					}

					///////////////////////////////
					// check ArticleClassName

					if (SelectedArticleAttributes.Contains("ArticleClassName"))
					{
						attrColumn = (int)attributeColumnTable["ArticleClassName"];
						value = ((Microsoft.Office.Interop.Excel.Range)articleRange.Cells[row, attrColumn]).Value2;
						try
						{
							if (value == null) throw new Exception();
							string newArticleClassName = value.ToString();
							// Classes are matched by name through the master data manager rather
							// than by id; an article with no class always counts as changed.
							if (creationOfArticleMode || (thisArticle.ArticleClass == null || thisArticle.ArticleClass.Name != newArticleClassName))
							{
								ArticleClass ac = am.GetArticleClassByName(newArticleClassName);
								if (ac == null) throw new Exception();
								if (!modificationNeeded)
								{
									numberOfModifiedArticles++;
									modificationNeeded = true;
								}
								if (update)
								{
									thisArticle.ArticleClass = ac;
								}
							}
						}
						catch (Exception)
						{
							theErrorMessage = "Fehler in Zeile " + row.ToString() + ".\r\n" + "Die Artikel-Klasse ist nicht korrekt oder existiert nicht.";
							if (update) pm.RollbackTransaction();
							break;
						}
					}

					///////////////////////////////
					// check UnitId

					if (SelectedArticleAttributes.Contains("UnitId"))
					{
						attrColumn = (int)attributeColumnTable["UnitId"];
						value = ((Microsoft.Office.Interop.Excel.Range)articleRange.Cells[row, attrColumn]).Value2;
						try
						{
							if (value == null) throw new Exception();
							int newUnitId;
							if (value is double)
							{
								newUnitId = Convert.ToInt32(value);
							}
							else
							{
								newUnitId = int.Parse((string)value);
							}
							// An article with no unit, or a different unit id, gets the looked-up
							// unit; a null lookup fails the row.
							if (creationOfArticleMode || (thisArticle.Unit == null || thisArticle.Unit.Id != newUnitId))
							{
								Unit u = (Unit)pm.Get(typeof(Unit), newUnitId);
								if (u == null) throw new Exception();
								if (!modificationNeeded)
								{
									numberOfModifiedArticles++;
									modificationNeeded = true;
								}
								if (update)
								{
									thisArticle.Unit = u;
								}
							}
						}
						catch
						{
							theErrorMessage = "Fehler in Zeile " + row.ToString() + ".\r\n" + "Die Einheit-ID ist nicht korrekt oder existiert nicht.";
							if (update) pm.RollbackTransaction();
							break;
						}
					}

					///////////////////////////////
					// check Price

					if (SelectedArticleAttributes.Contains("Price"))
					{
						attrColumn = (int)attributeColumnTable["Price"];
						value = ((Microsoft.Office.Interop.Excel.Range)articleRange.Cells[row, attrColumn]).Value2;
						float newPrice;
						// An empty price cell means 0.
						if (value == null)
						{
							newPrice = 0;
						}
						else
						{
							try
							{
								string strValue = value.ToString();
								// Any text containing a period is rejected before float.Parse,
								// which uses the current culture. So "2.5" fails, while "2,5"
								// parses where the culture uses a comma as its decimal separator.
								if (strValue.IndexOf(".") >= 0) throw new Exception();
								newPrice = float.Parse(strValue);
							}
							catch
							{
								theErrorMessage = "Fehler in Zeile " + row.ToString() + ".\r\n" + "Die Preisangabe ist nicht korrekt.";
								if (update) pm.RollbackTransaction();
								// break inside the catch leaves the row loop, not only this
								// attribute block.
								break;
							}
						}
						if (creationOfArticleMode || newPrice != thisArticle.Price)
						{
							if (!modificationNeeded)
							{
								numberOfModifiedArticles++;
								modificationNeeded = true;
							}
							if (update)
							{
								thisArticle.Price = newPrice;
							}
						}
					}

					///////////////////////////////
					// check SupplierId

					if (SelectedArticleAttributes.Contains("SupplierId"))
					{
						attrColumn = (int)attributeColumnTable["SupplierId"];
						value = ((Microsoft.Office.Interop.Excel.Range)articleRange.Cells[row, attrColumn]).Value2;
						try
						{
							if (value == null) throw new Exception();
							int newSupplierId;
							if (value is double)
							{
								newSupplierId = Convert.ToInt32(value);
							}
							else
							{
								newSupplierId = int.Parse((string)value);
							}
							// Same pattern as unit: the supplier is looked up only when it is
							// missing or differs, and a null lookup fails the row.
							if (creationOfArticleMode || (thisArticle.Supplier == null || thisArticle.Supplier.Id != newSupplierId))
							{
								Supplier supplier = (Supplier)pm.Get(typeof(Supplier), newSupplierId);
								if (supplier == null) throw new Exception();
								if (!modificationNeeded)
								{
									numberOfModifiedArticles++;
									modificationNeeded = true;
								}
								if (update)
								{
									thisArticle.Supplier = supplier;
								}
							}
						}
						catch
						{
							theErrorMessage = "Fehler in Zeile " + row.ToString() + ".\r\n" + "Die Lieferant-ID ist nicht korrekt oder existiert nicht.";
							if (update) pm.RollbackTransaction();
							break;
						}
					}

					///////////////////////////////
					// check NutrientCarbonHyrate

					if (SelectedArticleAttributes.Contains("NutrientCarbonHyrate"))
					{
						attrColumn = (int)attributeColumnTable["NutrientCarbonHyrate"];
						value = ((Microsoft.Office.Interop.Excel.Range)articleRange.Cells[row, attrColumn]).Value2;
						float newNutrientCarbonHyrate;
						// Empty means 0. The nutrient values and Kcal below follow the same
						// period-rejection and culture parsing rule as the price.
						if (value == null)
						{
							newNutrientCarbonHyrate = 0;
						}
						else
						{
							try
							{
								string strValue = value.ToString();
								if (strValue.IndexOf(".") >= 0) throw new Exception();
								newNutrientCarbonHyrate = float.Parse(strValue);
							}
							catch
							{
								theErrorMessage = "Fehler in Zeile " + row.ToString() + ".\r\n" + "Der Kohlenhydrat-Wert ist nicht korrekt.";
								if (update) pm.RollbackTransaction();
								break;
							}
						}
						if (creationOfArticleMode || newNutrientCarbonHyrate != thisArticle.NutrientCarbonHyrate)
						{
							if (!modificationNeeded)
							{
								numberOfModifiedArticles++;
								modificationNeeded = true;
							}
							if (update)
							{
								thisArticle.NutrientCarbonHyrate = newNutrientCarbonHyrate;
							}
						}
					}

					///////////////////////////////
					// check NutrientProtein

					if (SelectedArticleAttributes.Contains("NutrientProtein"))
					{
						attrColumn = (int)attributeColumnTable["NutrientProtein"];
						value = ((Microsoft.Office.Interop.Excel.Range)articleRange.Cells[row, attrColumn]).Value2;
						float newNutrientProtein;
						if (value == null)
						{
							newNutrientProtein = 0;
						}
						else
						{
							try
							{
								string strValue = value.ToString();
								if (strValue.IndexOf(".") >= 0) throw new Exception();
								newNutrientProtein = float.Parse(strValue);
							}
							catch
							{
								theErrorMessage = "Fehler in Zeile " + row.ToString() + ".\r\n" + "Der Eiweiß-Wert ist nicht korrekt.";
								if (update) pm.RollbackTransaction();
								break;
							}
						}
						if (creationOfArticleMode || newNutrientProtein != thisArticle.NutrientProtein)
						{
							if (!modificationNeeded)
							{
								numberOfModifiedArticles++;
								modificationNeeded = true;
							}
							if (update)
							{
								thisArticle.NutrientProtein = newNutrientProtein;
							}
						}
					}

					///////////////////////////////
					// check NutrientFat

					if (SelectedArticleAttributes.Contains("NutrientFat"))
					{
						attrColumn = (int)attributeColumnTable["NutrientFat"];
						value = ((Microsoft.Office.Interop.Excel.Range)articleRange.Cells[row, attrColumn]).Value2;
						float newNutrientFat;
						if (value == null)
						{
							newNutrientFat = 0;
						}
						else
						{
							try
							{
								string strValue = value.ToString();
								if (strValue.IndexOf(".") >= 0) throw new Exception();
								newNutrientFat = float.Parse(strValue);
							}
							catch
							{
								theErrorMessage = "Fehler in Zeile " + row.ToString() + ".\r\n" + "Der Fett-Wert ist nicht korrekt.";
								if (update) pm.RollbackTransaction();
								break;
							}
						}
						if (creationOfArticleMode || newNutrientFat != thisArticle.NutrientFat)
						{
							if (!modificationNeeded)
							{
								numberOfModifiedArticles++;
								modificationNeeded = true;
							}
							if (update)
							{
								thisArticle.NutrientFat = newNutrientFat;
							}
						}
					}

					///////////////////////////////
					// check Kcal

					if (SelectedArticleAttributes.Contains("Kcal"))
					{
						attrColumn = (int)attributeColumnTable["Kcal"];
						value = ((Microsoft.Office.Interop.Excel.Range)articleRange.Cells[row, attrColumn]).Value2;
						float newKcal;
						if (value == null)
						{
							newKcal = 0;
						}
						else
						{
							try
							{
								string strValue = value.ToString();
								if (strValue.IndexOf(".") >= 0) throw new Exception();
								newKcal = float.Parse(strValue);
							}
							catch
							{
								theErrorMessage = "Fehler in Zeile " + row.ToString() + ".\r\n" + "Der Kalorien-Wert ist nicht korrekt.";
								if (update) pm.RollbackTransaction();
								break;
							}
						}
						if (creationOfArticleMode || newKcal != thisArticle.Kcal)
						{
							if (!modificationNeeded)
							{
								numberOfModifiedArticles++;
								modificationNeeded = true;
							}
							if (update)
							{
								thisArticle.Kcal = newKcal;
							}
						}
					}

					///////////////////////////////
					// check OrderId

					if (SelectedArticleAttributes.Contains("OrderId"))
					{
						attrColumn = (int)attributeColumnTable["OrderId"];
						value = ((Microsoft.Office.Interop.Excel.Range)articleRange.Cells[row, attrColumn]).Value2;
						string newOrderId;
						// An empty cell becomes an empty string, so against a stored null it
						// differs and counts as a change.
						if (value == null)
						{
							newOrderId = "";
						}
						else
						{
							newOrderId = value.ToString();
						}
						if (creationOfArticleMode || newOrderId != thisArticle.OrderId)
						{
							if (!modificationNeeded)
							{
								numberOfModifiedArticles++;
								modificationNeeded = true;
							}
							if (update)
							{
								thisArticle.OrderId = newOrderId;
							}
						}
					}

					///////////////////////////////
					// check OrderUnitText

					if (SelectedArticleAttributes.Contains("OrderUnitText"))
					{
						attrColumn = (int)attributeColumnTable["OrderUnitText"];
						value = ((Microsoft.Office.Interop.Excel.Range)articleRange.Cells[row, attrColumn]).Value2;
						string newOrderUnitText;
						// As with OrderId, an empty cell is compared as "".
						if (value == null)
						{
							newOrderUnitText = "";
						}
						else
						{
							newOrderUnitText = value.ToString();
						}
						if (creationOfArticleMode || newOrderUnitText != thisArticle.OrderUnitText)
						{
							if (!modificationNeeded)
							{
								numberOfModifiedArticles++;
								modificationNeeded = true;
							}
							if (update)
							{
								thisArticle.OrderUnitText = newOrderUnitText;
							}
						}
					}

					///////////////////////////////
					// check TargetQuantityStored

					if (SelectedArticleAttributes.Contains("TargetQuantityStored"))
					{
						attrColumn = (int)attributeColumnTable["TargetQuantityStored"];
						value = ((Microsoft.Office.Interop.Excel.Range)articleRange.Cells[row, attrColumn]).Value2;
						// This value is compared and stored as text, without any numeric parsing.
						string newValue;
						if (value == null)
						{
							newValue = "";
						}
						else
						{
							newValue = value.ToString();
						}
						if (creationOfArticleMode || newValue != thisArticle.TargetQuantityStored)
						{
							if (!modificationNeeded)
							{
								numberOfModifiedArticles++;
								modificationNeeded = true;
							}
							if (update)
							{
								thisArticle.TargetQuantityStored = newValue;
							}
						}
					}

					///////////////////////////////
					// check ShowInOrderList

					if (SelectedArticleAttributes.Contains("ShowInOrderList"))
					{
						attrColumn = (int)attributeColumnTable["ShowInOrderList"];
						value = ((Microsoft.Office.Interop.Excel.Range)articleRange.Cells[row, attrColumn]).Value2;
						int newValue;
						// An empty cell means 0; otherwise only the integers 0 and 1 are accepted,
						// and "2" or "1.0" fail the row.
						if (value == null)
						{
							newValue = 0;
						}
						else
						{
							try
							{
								string strValue = value.ToString();
								if (strValue.IndexOf(".") >= 0) throw new Exception();
								newValue = int.Parse(strValue);
								if (newValue != 0 && newValue != 1) throw new Exception();
							}
							catch
							{
								theErrorMessage = "Fehler in Zeile " + row.ToString() + ".\r\n" + "Der Wert für 'In Bestellung anzeigen' ist nicht korrekt.";
								if (update) pm.RollbackTransaction();
								break;
							}
						}
						if (creationOfArticleMode || newValue != thisArticle.ShowInOrderList)
						{
							if (!modificationNeeded)
							{
								numberOfModifiedArticles++;
								modificationNeeded = true;
							}
							if (update)
							{
								thisArticle.ShowInOrderList = newValue;
							}
						}
					}

					///////////////////////////////
					// check PurchaseListPosition

					if (SelectedArticleAttributes.Contains("PurchaseListPosition"))
					{
						attrColumn = (int)attributeColumnTable["PurchaseListPosition"];
						value = ((Microsoft.Office.Interop.Excel.Range)articleRange.Cells[row, attrColumn]).Value2;
						int newValue;
						// An empty cell means position 0; otherwise the text must parse as an
						// integer without a period.
						if (value == null)
						{
							newValue = 0;
						}
						else
						{
							try
							{
								string strValue = value.ToString();
								if (strValue.IndexOf(".") >= 0) throw new Exception();
								newValue = int.Parse(strValue);
							}
							catch
							{
								theErrorMessage = "Fehler in Zeile " + row.ToString() + ".\r\n" + "Der Wert für 'Position' ist nicht korrekt.";
								if (update) pm.RollbackTransaction();
								break;
							}
						}
						if (creationOfArticleMode || newValue != thisArticle.PurchaseListPosition)
						{
							if (!modificationNeeded)
							{
								numberOfModifiedArticles++;
								modificationNeeded = true;
							}
							if (update)
							{
								thisArticle.PurchaseListPosition = newValue;
							}
						}
					}

					///////////////////////////////
					// check criticalsubstances

					if (SelectedArticleAttributes.Contains("CriticalSubstances"))
					{
						// The table is non-null here because a null table would have stopped the
						// import before the row loop. Hashtable enumeration order is not defined,
						// so the substance columns are not visited in sheet order.
						foreach (DictionaryEntry de in ColumnTableCriticalSubstances)
						{
							int substanceId = (int)de.Key;
							int substanceColumn = (int)de.Value;
							value = ((Microsoft.Office.Interop.Excel.Range)articleRange.Cells[row, substanceColumn]).Value2;
							string strValue;
							if (value == null)
							{
								strValue = "";
							}
							else
							{
								strValue = value.ToString().Trim();
							}
							// Per substance column, an empty or whitespace-only cell removes the
							// substance, "x" adds it, and anything else, including "X", fails the
							// row.
							if (strValue == "")
							{
								// A new article has no list yet, so an empty cell needs no change
								// for it.
								if (!creationOfArticleMode)
								{
									// the critical substance has to be removed from the article
									CriticalSubstance cs = (CriticalSubstance)pm.Get(typeof(CriticalSubstance), substanceId);
									if (thisArticle.CriticalSubstancesList != null && thisArticle.CriticalSubstancesList.Contains(cs))
									{
										if (!modificationNeeded)
										{
											numberOfModifiedArticles++;
											modificationNeeded = true;
										}
										if (update)
										{
											thisArticle.CriticalSubstancesList.Remove(cs);										
										}
									}
								}
							}
							else if (strValue == "x")
							{
								// the critical substance has to be added to the article, if not yet added
								CriticalSubstance cs = (CriticalSubstance)pm.Get(typeof(CriticalSubstance), substanceId);
								// A new article, a missing list or an absent substance all count
								// as a change.
								if (creationOfArticleMode || thisArticle.CriticalSubstancesList == null || !thisArticle.CriticalSubstancesList.Contains(cs))
								{
									if (!modificationNeeded)
									{
										numberOfModifiedArticles++;
										modificationNeeded = true;
									}
									if (update)
									{
										if (thisArticle.CriticalSubstancesList == null)
										{
											// The list is created on first use so that Add does
											// not run on a null list.
											thisArticle.CriticalSubstancesList = new List<CriticalSubstance>();
										}
										thisArticle.CriticalSubstancesList.Add(cs);
									}
								}
							}
							else
							{
								theErrorMessage = "Fehler in Zeile " + row.ToString() + " / Spalte " + substanceColumn.ToString() + " (nur leer oder 'x' erlaubt).\r\n";
								if (update) pm.RollbackTransaction();
								// This break leaves only the foreach; the check after the loop
								// then leaves the row loop.
								break;
							}
						}
						if (theErrorMessage != null) break;
					}

					///////////////////////////////
					// save, if modification needed

					if (update & modificationNeeded)
					{
						try
						{
							// New articles are saved and existing ones updated.
							if (creationOfArticleMode)
							{
								pm.Save(thisArticle);
							}
							else
							{
								pm.Update(thisArticle);
							}
						}
						catch (Exception)
						{
							theErrorMessage = "Fehler in Zeile " + row.ToString() + ". ";
							// This runs only in update mode, so a transaction is open.
							pm.RollbackTransaction();
							break;
						}
					}
				}


				///////////////////////////////
				// commit or rollback transaction

				if (theErrorMessage != null)
				{
					message = theErrorMessage;
				}
				else
				{
					if (update)
					{
						try
						{
							// All rows passed, so the single transaction is committed. A commit
							// failure is reported as bad data and rolled back, and the method then
							// returns false.
							pm.CommitTransaction();
							message = "Geänderte Lebensmittel: " + numberOfModifiedArticles.ToString();
							if (numberOfModifiedArticles > 0) demandOfCalculation = true;
						}
						catch
						{
							message = "Fehler in der Import-Datei.\r\nDie Daten sind nicht korrekt.";
							pm.RollbackTransaction();
						}
					}
					else
					{
						// Dry run: reports how many articles would change and returns true when
						// that count is positive.
						if (numberOfModifiedArticles > 0) demandOfCalculation = true;
						message = "Zu ändernde Lebensmittel: " + numberOfModifiedArticles.ToString();
					}
				}

				// refresh MasterdataCache in client
				if (update && numberOfModifiedArticles > 0)
				{
					pm.GetSession().Clear();
					pm.GetSession().Flush();
				}
			}
			else
			{
				// Lists the missing headers, plus the critical-substance marker when those headers
				// could not be resolved.
				message = "Folgende Spalten sind fehlerhaft gekennzeichnet:\r\n" + errorMessage;
			}

			///////////////////////////////
			// close EXCEL-workbook

			excelWorkbook.Close(true);
			excelApp = null;

			// False for all error paths; true only when articles changed, or would change in a dry
			// run.
			return demandOfCalculation;

		}
	}
}
