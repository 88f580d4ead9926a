-- The shipped database DorraVex_DB.sdf (an SQLite file): the schema of the mappings in
-- src/Domain/*.hbm.xml and the rows a fresh installation needs.
-- Every text column is COLLATE NOCASE, which stubs/Sqlite makes ignore the case of every letter.
-- make_database.sh makes DorraVex_DB.sdf and DorraVex_DB_Fingerprint.hash from this file.

CREATE TABLE Mandator (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    Name TEXT COLLATE NOCASE,
    Street TEXT COLLATE NOCASE,
    Zipcode TEXT COLLATE NOCASE,
    City TEXT COLLATE NOCASE,
    Country TEXT COLLATE NOCASE,
    ContactPerson TEXT COLLATE NOCASE,
    Phone TEXT COLLATE NOCASE,
    Fax TEXT COLLATE NOCASE,
    Email TEXT COLLATE NOCASE,
    LogoFilename TEXT COLLATE NOCASE,
    ProductKey TEXT COLLATE NOCASE,
    ProductNumber TEXT COLLATE NOCASE,
    ReleaseYear TEXT COLLATE NOCASE,
    DateOfInstallation TEXT COLLATE NOCASE,
    StartMonthForStatistics INTEGER
);

CREATE TABLE Supplier (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    Name TEXT COLLATE NOCASE,
    CompanyName TEXT COLLATE NOCASE,
    Street TEXT COLLATE NOCASE,
    Zipcode TEXT COLLATE NOCASE,
    City TEXT COLLATE NOCASE,
    Country TEXT COLLATE NOCASE,
    ContactPerson TEXT COLLATE NOCASE,
    Phone TEXT COLLATE NOCASE,
    Fax TEXT COLLATE NOCASE,
    Email TEXT COLLATE NOCASE,
    Comment TEXT COLLATE NOCASE
);

CREATE TABLE ArticleCategory (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    Name TEXT COLLATE NOCASE
);

CREATE TABLE ArticleClass (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    Name TEXT COLLATE NOCASE
);

CREATE TABLE Unit (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    Name TEXT COLLATE NOCASE,
    ShortName TEXT COLLATE NOCASE,
    ShortNameForCalculation TEXT COLLATE NOCASE,
    CalculationFactor REAL,
    UnitType INTEGER
);

CREATE TABLE CriticalSubstance (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    Name TEXT COLLATE NOCASE,
    SubstanceType INTEGER,
    ShortName TEXT COLLATE NOCASE
);

CREATE TABLE Article (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    Name TEXT COLLATE NOCASE,
    ArticleCategoryId INTEGER REFERENCES ArticleCategory,
    ArticleClassId INTEGER REFERENCES ArticleClass,
    SupplierId INTEGER REFERENCES Supplier,
    UnitId INTEGER REFERENCES Unit,
    Price REAL,
    NutrientCarbonHyrate REAL,
    NutrientProtein REAL,
    NutrientFat REAL,
    Kcal REAL,
    OrderId TEXT COLLATE NOCASE,
    OrderUnitText TEXT COLLATE NOCASE,
    ShowInOrderList INTEGER,
    DynamicCalculationFactor REAL,
    PurchaseListPosition INTEGER,
    TargetQuantityStored TEXT COLLATE NOCASE
);

CREATE TABLE Article_X_CriticalSubstance (
    ArticleId INTEGER NOT NULL REFERENCES Article,
    CriticalSubstanceId INTEGER NOT NULL REFERENCES CriticalSubstance
);

CREATE TABLE DishCategory (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    Name TEXT COLLATE NOCASE
);

CREATE TABLE ReleasingUnit (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    Name TEXT COLLATE NOCASE,
    ShortName TEXT COLLATE NOCASE,
    ShortNameForCalculation TEXT COLLATE NOCASE,
    CalculationFactor REAL
);

CREATE TABLE DishCalculation (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    Name TEXT COLLATE NOCASE,
    GastroName TEXT COLLATE NOCASE,
    DishCategoryId INTEGER REFERENCES DishCategory,
    ReleasingUnitId INTEGER REFERENCES ReleasingUnit,
    PortionSize1 REAL,
    PortionSize2 REAL,
    PreparationText TEXT COLLATE NOCASE,
    RegenerationText TEXT COLLATE NOCASE,
    PortionCount INTEGER,
    RepetitionRuleWeekCount INTEGER,
    RepetitionRuleIsActive INTEGER
);

CREATE TABLE DishCalculationArticle (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    ArticleId INTEGER REFERENCES Article,
    ReleaseUnitQuantity1 REAL,
    ReleaseUnitQuantity2 REAL,
    DishCalculationId INTEGER REFERENCES DishCalculation
);

CREATE TABLE MealTemplate (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    Name TEXT COLLATE NOCASE
);

CREATE TABLE DishCalculation_X_MealTemplate (
    MealTemplateId INTEGER NOT NULL REFERENCES MealTemplate,
    DishCalculationId INTEGER NOT NULL REFERENCES DishCalculation,
    Position INTEGER NOT NULL,
    PRIMARY KEY (MealTemplateId, Position)
);

CREATE TABLE MealTypeCategory (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    Name TEXT COLLATE NOCASE
);

CREATE TABLE MealType (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    Name TEXT COLLATE NOCASE,
    OrderPosition INTEGER,
    WeekDaysCode TEXT COLLATE NOCASE,
    DeliveryAddressText TEXT COLLATE NOCASE,
    MealTypeCategoryId INTEGER REFERENCES MealTypeCategory
);

CREATE TABLE MealCategory (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    Name TEXT COLLATE NOCASE,
    ShortName TEXT COLLATE NOCASE
);

CREATE TABLE MealLabel (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    Name TEXT COLLATE NOCASE,
    MealTypeId INTEGER REFERENCES MealType,
    MealCategoryId INTEGER REFERENCES MealCategory,
    MealComponentsCount INTEGER,
    OrderPosition INTEGER,
    DefaultCountPortionSize1 INTEGER,
    DefaultCountPortionSize2 INTEGER,
    DefaultSalesPricePG1PortionSize1 REAL,
    DefaultSalesPricePG1PortionSize2 REAL,
    DefaultSalesPricePG2PortionSize1 REAL,
    DefaultSalesPricePG2PortionSize2 REAL,
    IsActiveForTotalMealSum INTEGER
);

CREATE TABLE Meal (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    Date TEXT COLLATE NOCASE,
    MealLabelId INTEGER REFERENCES MealLabel,
    SalesPricePG1PortionSize1 REAL,
    SalesPricePG1PortionSize2 REAL,
    SalesPricePG2PortionSize1 REAL,
    SalesPricePG2PortionSize2 REAL,
    MealCustomName TEXT COLLATE NOCASE
);

CREATE TABLE MealComponent (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    MealId INTEGER REFERENCES Meal,
    DishCalculationId INTEGER REFERENCES DishCalculation,
    PortionSize1Count INTEGER,
    PortionSize2Count INTEGER
);

CREATE TABLE OutputType (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    Name TEXT COLLATE NOCASE,
    OutputClass INTEGER,
    CostsPerPortion REAL,
    PlannedNumberOfPortions INTEGER,
    PlannedOtherCosts REAL,
    OrderPosition INTEGER
);

CREATE TABLE Credit (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    Date TEXT COLLATE NOCASE,
    OutputTypeId INTEGER REFERENCES OutputType,
    OutputCount INTEGER,
    OutputCosts REAL
);

CREATE TABLE InputType (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    Name TEXT COLLATE NOCASE,
    ShortName TEXT COLLATE NOCASE,
    OrderPosition INTEGER
);

CREATE TABLE Receipt (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    DeliveryDate TEXT COLLATE NOCASE,
    ReceiptType INTEGER,
    SupplierId INTEGER REFERENCES Supplier,
    DocumentNumber TEXT COLLATE NOCASE,
    Amount REAL,
    VAT REAL
);

CREATE TABLE Debit (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    Date TEXT COLLATE NOCASE,
    ReceiptId INTEGER REFERENCES Receipt,
    InputTypeId INTEGER REFERENCES InputType,
    Amount REAL
);

-- The own company, always read with Id 1: no product key (trial), statistics from January.
-- DateOfInstallation is written at the first start.
INSERT INTO Mandator (Id, ProductNumber, ReleaseYear, StartMonthForStatistics) VALUES (1, '2', '14', 1);

-- ArticleClass.NO_DISHPLAN_CHECK_ARTICLE and ArticleClass.DISHPLAN_CHECK_ARTICLE (ordered for the purchase lists).
INSERT INTO ArticleClass (Id, Name) VALUES (1, 'Lagerartikel');
INSERT INTO ArticleClass (Id, Name) VALUES (2, 'Bestellartikel');

-- The cost types a receipt is split into; no screen creates them.
INSERT INTO InputType (Id, Name, ShortName, OrderPosition) VALUES (1, 'Lebensmittel', 'LM', 1);
INSERT INTO InputType (Id, Name, ShortName, OrderPosition) VALUES (2, 'Getränke', 'GE', 2);
INSERT INTO InputType (Id, Name, ShortName, OrderPosition) VALUES (3, 'Sonstiges', 'SO', 3);

-- A first choice in each list the forms need.
INSERT INTO Unit (Id, Name, ShortName, ShortNameForCalculation, CalculationFactor, UnitType) VALUES (1, 'Kilogramm', 'kg', 'g', 1000, 0);
INSERT INTO Unit (Id, Name, ShortName, ShortNameForCalculation, CalculationFactor, UnitType) VALUES (2, 'Liter', 'l', 'ml', 1000, 0);
INSERT INTO Unit (Id, Name, ShortName, ShortNameForCalculation, CalculationFactor, UnitType) VALUES (3, 'Stück', 'Stk', 'Stk', 0, 1);
INSERT INTO ArticleCategory (Id, Name) VALUES (1, 'Allgemein');
INSERT INTO DishCategory (Id, Name) VALUES (1, 'Allgemein');
INSERT INTO ReleasingUnit (Id, Name, ShortName, ShortNameForCalculation, CalculationFactor) VALUES (1, 'Portion', 'Port.', 'Port.', 1);
INSERT INTO MealType (Id, Name, OrderPosition, WeekDaysCode) VALUES (1, 'Mittagessen', 1, 'MoTuWeThFr');
INSERT INTO MealLabel (Id, Name, MealTypeId, MealComponentsCount, OrderPosition, DefaultCountPortionSize1, DefaultCountPortionSize2,
    DefaultSalesPricePG1PortionSize1, DefaultSalesPricePG1PortionSize2, DefaultSalesPricePG2PortionSize1, DefaultSalesPricePG2PortionSize2,
    IsActiveForTotalMealSum) VALUES (1, 'Menü 1', 1, 4, 1, 0, 0, 0, 0, 0, 0, 1);
INSERT INTO MealLabel (Id, Name, MealTypeId, MealComponentsCount, OrderPosition, DefaultCountPortionSize1, DefaultCountPortionSize2,
    DefaultSalesPricePG1PortionSize1, DefaultSalesPricePG1PortionSize2, DefaultSalesPricePG2PortionSize1, DefaultSalesPricePG2PortionSize2,
    IsActiveForTotalMealSum) VALUES (2, 'Menü 2', 1, 4, 2, 0, 0, 0, 0, 0, 0, 1);
