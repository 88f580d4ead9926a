/*
 * A WPF user control for entering receipts (delivery notes, invoices or both) with the net amount
 * split across input types, and for listing the receipts of a date interval with per-type column
 * sums. Loading goes through loadFormAsync: a BackgroundWorker waits briefly, then queues
 * fillFormValues and fillLibraryValues onto the UI thread through the Dispatcher.
 * currentAccessMode decides whether saving creates a new receipt or rewrites the selected one.
 * Picking a list row switches to update mode and loads that receipt into the form. Saving
 * validates the form, then writes the Receipt and its Debit rows in one persistence transaction
 * and reloads the list. The layoutIsUpToDate flag keeps handlers that fire during setup from
 * touching controls that are not initialized yet.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using DorraVex.UIControls;
using DorraVexBusinessObjects.Persistence;
using DorraVexBusinessObjects.Domain;
using System.Globalization;
using System.Windows.Media;
using System.Threading;
using System.Windows.Media.Animation;

namespace DorraVex.Screens {
  /// <summary>
  /// Interaction logic for AccountingDebits.xaml
  /// </summary>
  public partial class AccountingDebits : UserControl {
    /// <summary>
    /// Rows of the entry grid, one per input type, each holding the amount the current receipt
    /// books on that type. fillFormValues replaces this collection on every call, and validateForm
    /// and SaveButton_Click read its InputCosts values.
    /// </summary>
    public ObservableCollection<TemporaryInputCost> TemporaryInputCosts { get; private set; }
    // Lieferscheine und Rechnungen, die für das Intervall ermittelt wurden
    public ObservableCollection<TemporaryReceipt> TemporaryReceipts { get; private set; }
    // Summen der Kostenarten, die für das Intervall ermittelt wurden
    public ObservableCollection<TemporaryInputCost> TemporarySumInputCosts { get; private set; }

    /// <summary>
    /// Starts as undefined (-1), and only setAccessMode changes it. UserControl_Loaded sets it to
    /// new mode.
    /// </summary>
    private int currentAccessMode = -1;
    private bool databaseConnectionAvailable = true;
    /// <summary>
    /// Has no initializer, so it holds the int default 0, which keeps it distinct from update (1)
    /// and undefined (-1).
    /// </summary>
    private int ACCESS_MODE_NEW;
    private int ACCESS_MODE_UPDATE = 1; // dies ist global und kann so initialisiert werden
    private int ACCESS_MODE_UNDEFINED = -1;
    /// <summary>
    /// CurrentDayFrom and CurrentDayUntil bound the interval passed to GetReceiptsByTimespan, and
    /// the date picker handlers keep them in step. CurrentDay is the delivery date written on save.
    /// </summary>
    private DateTime CurrentDayFrom;
    private DateTime CurrentDayUntil;
    private DateTime CurrentDay;
    /// <summary>
    /// Stays false until UserControl_Loaded has set up the pickers and combo boxes. While it is
    /// false, recalculation on text change, clearing the form and showing the loading panel are all
    /// skipped.
    /// </summary>
    private bool layoutIsUpToDate;
    /// <summary>
    /// The background worker sets this on the first load, so loadDataBySuperordinateInitEvent
    /// starts at most one full load once the flag is set.
    /// </summary>
    private bool initializationLoadDone;

    public AccountingDebits() {
      InitializeComponent();
      // The list interval defaults to a seven-day window centred on today, from three days before
      // to three days after. The constructor also registers the instance on the application object
      // so refreshMasterData can reach it.
      this.CurrentDay = System.DateTime.Today;
      this.CurrentDayFrom = CurrentDay.AddDays(-3);
      this.CurrentDayUntil = CurrentDay.AddDays(3);
      ((DorraVexApplication)Application.Current).AccountingDebits = this;
    }

    #region Ereignis-Handling
    /**
     * Diese Methode wird von der Zentrale aufgerufen, wenn der Artikelstamm aktualisiert
     * wurde. Sie führt zu einem neuen Laden der entsprechenden Comboboxen
     */
    public void refreshMasterData(string part) {
      // part selects what to reload, and null reloads both. loadFormAsync returns at once, so the
      // flag is true again before the background load has filled the grids.
      layoutIsUpToDate = false;
      // Ladevorgang der Artikelstammdaten, nur wenn dies unbedingt neu geladen werden muss
      if (part == null || part == "InputTypes") {
        // Input types define the rows of both the entry grid and the list columns, so both are
        // rebuilt.
        loadFormAsync(false);
      }
      if (part == null || part == "Suppliers") {
        // Suppliers are reloaded synchronously, replacing the combo box items.
        this.initializeSuppliers();
      }
      layoutIsUpToDate = true;
    }

    public void loadDataBySuperordinateInitEvent() {
      // After the first load has run, this call does nothing.
      if (!initializationLoadDone) { 
        this.loadFormAsync(false);
      }
    }

    private void initializeReceiptTypes() {
      ICollection<ReceiptType> newList = new List<ReceiptType>();
      // The Ids are the AccountingMasterDataManager constants, so SelectedValue is the same int
      // that is stored in Receipt.ReceiptType and compared in fillLibraryValues.
      newList.Add(new ReceiptType() { Id = AccountingMasterDataManager.RECEIPT_IS_DELIVERY_NOTE, Name = "Lieferschein" });
      newList.Add(new ReceiptType() { Id = AccountingMasterDataManager.RECEIPT_IS_INVOICE, Name = "Rechnung" });
      newList.Add(new ReceiptType() { Id = AccountingMasterDataManager.RECEIPT_IS_BOTH, Name = "Rechnung / Lieferschein" });
      this.ReceiptTypeComboBox.ItemsSource = newList;
      this.ReceiptTypeComboBox.DisplayMemberPath = "Name";
      this.ReceiptTypeComboBox.SelectedValuePath = "Id";
    }

    private void initializeSuppliers() {
      // With SelectedValuePath set to Id, SaveButton_Click can read the supplier id and fetch the
      // Supplier entity by it.
      ICollection<Supplier> newSuppliers = ((DorraVexApplication)Application.Current).PersistenceManager.GetArticleMasterDataManager().GetAllSuppliers();
      this.SupplierComboBox.ItemsSource = newSuppliers;
      this.SupplierComboBox.DisplayMemberPath = "Name";
      this.SupplierComboBox.SelectedValuePath = "Id";
    }

    private void UserControl_Loaded(object sender, RoutedEventArgs e) {
      // Setup runs only while the layout is stale. Loaded can fire again when the control
      // re-enters the visual tree, and then this block is skipped.
      if (!layoutIsUpToDate) {
        this.CurrentDayDatePicker.SelectedDate = CurrentDay;
        this.DayFromDatePicker.SelectedDate = CurrentDayFrom;
        this.DayUntilDatePicker.SelectedDate = CurrentDayUntil;

        this.initializeReceiptTypes();
        this.initializeSuppliers();
        // Checking the new-mode radio button here can raise ModeNewRadioButton_Checked.
        // clearEntityFormValues then does nothing because the flag is still false.
        this.setAccessMode(ACCESS_MODE_NEW);

        // Set last so that handlers raised by the steps above skip their work.
        layoutIsUpToDate = true;
      }
    }

    private void CalculateAmountAfterTax_TextChanged(object sender, TextChangedEventArgs e) {
      // Recomputes the net amount, the VAT percentage and the auto-assigned input cost, but only
      // once setup is done.
      if (this.layoutIsUpToDate) {
        this.RefreshAutoValueAssignmentAfterTax();
      }
    }

    private void TemporaryReceiptsList_SelectionChanged(object sender, SelectionChangedEventArgs e) {
      // A TemporaryReceipt row holds only display values, so the full Receipt with its debits is
      // fetched by id before the form is filled.
      PersistenceManager persistenceManager = ((DorraVexApplication)Application.Current).PersistenceManager;
      if (this.TemporaryReceiptsList.SelectedValue != null) {
        this.setAccessMode(this.ACCESS_MODE_UPDATE);
        TemporaryReceipt tempReceipt = (TemporaryReceipt)this.TemporaryReceiptsList.SelectedValue;
        Receipt selectedReceipt = (Receipt)persistenceManager.Get(typeof(Receipt), tempReceipt.Id);
        this.fillFormValues(selectedReceipt);
      }
    }

    private void DayFromDatePicker_SelectedDateChanged(object sender, SelectionChangedEventArgs e) {
      // This only stores the bound. The list changes after the next refresh.
      if (DayFromDatePicker.SelectedDate.HasValue) {
        this.CurrentDayFrom = DayFromDatePicker.SelectedDate.Value;
      }
    }

    private void DayUntilDatePicker_SelectedDateChanged(object sender, SelectionChangedEventArgs e) {
      if (DayUntilDatePicker.SelectedDate.HasValue) {
        this.CurrentDayUntil = DayUntilDatePicker.SelectedDate.Value;
      }
    }

    private void CurrentDayDatePicker_SelectedDateChanged(object sender, SelectionChangedEventArgs e) {
      if (CurrentDayDatePicker.SelectedDate.HasValue) {
        this.CurrentDay = CurrentDayDatePicker.SelectedDate.Value;
      }
    }

    private void ModeUpdateRadioButton_Checked(object sender, RoutedEventArgs e) {
    }

    private void ModeNewRadioButton_Unchecked(object sender, RoutedEventArgs e) {
      // Falls back to new mode only when the control is loaded and no mode has been set yet.
      if (this.IsLoaded && this.getAccessMode() == this.ACCESS_MODE_UNDEFINED) {
        this.setAccessMode(this.ACCESS_MODE_NEW);
      }
    }

    private void ModeNewRadioButton_Checked(object sender, RoutedEventArgs e) {
      // Checking the new-mode radio button clears the entry form. The clear is skipped before
      // layout setup.
      this.clearEntityFormValues();
    }

    private void RefreshButton_Click(object sender, RoutedEventArgs e) {
      // true means that only the receipt list and sums reload, and the entry form keeps its
      // contents.
      this.loadFormAsync(true);
    }

    private void SaveButton_Click(object sender, RoutedEventArgs e) {
      // validateForm shows its own message and focuses the offending control when it fails.
      if (!this.validateForm()) {
        return;
      }
      PersistenceManager persistenceManager = ((DorraVexApplication)Application.Current).PersistenceManager;
      persistenceManager.GetAccountingMasterDataManager();
      // Everything from the receipt header to the last debit runs in one transaction, and any
      // exception in the try block rolls all of it back.
      persistenceManager.BeginTransaction();

      try {
        // Collects the form values. New mode saves this object itself, while update mode copies
        // its fields onto the loaded receipt.
        Receipt actualReceipt = new Receipt();
        actualReceipt.DeliveryDate = this.CurrentDay;
        actualReceipt.ReceiptType = (int)this.ReceiptTypeComboBox.SelectedValue;
        actualReceipt.Supplier = (Supplier)persistenceManager.Get(typeof(Supplier), (int)this.SupplierComboBox.SelectedValue);
        actualReceipt.DocumentNumber = this.DocumentNumberTextBox.Text;
        float amount = 0;
        // Parses with German formatting, so "1.234,50" becomes 1234.5. The TryParse result can be
        // ignored because validateForm already required both texts to parse.
        float.TryParse(this.AmountTextBox.Text, NumberStyles.Any, CultureInfo.CreateSpecificCulture("de-DE"), out amount);
        actualReceipt.Amount = amount;
        float vat = 0;
        float.TryParse(this.VATTextBox.Text, NumberStyles.Any, CultureInfo.CreateSpecificCulture("de-DE"), out vat);
        actualReceipt.VAT = vat;

        // In new mode the header is saved first so that each Debit can reference a persisted
        // receipt.
        if (this.getAccessMode() == this.ACCESS_MODE_NEW) {
          // Speichern Sie Belegkopf in der Datenbank
          persistenceManager.Save(actualReceipt);

          // Only non-zero input costs become debits. For example, a net of 100 split as 60, 40 and
          // 0 gives two Debit rows, and the receipt is updated after each one.
          actualReceipt.DebitsList = new List<Debit>();
          foreach (TemporaryInputCost tic in TemporaryInputCosts) {
            if (tic.InputCosts != 0) {
              Debit debit = new Debit();
              debit.InputType = (InputType)persistenceManager.Get(typeof(InputType), tic.Id);
              debit.Receipt = actualReceipt;
              debit.Amount = tic.InputCosts;
              debit.Date = actualReceipt.DeliveryDate;
              persistenceManager.Save(debit);
              actualReceipt.DebitsList.Add(debit);
              persistenceManager.Update(actualReceipt);
            }
          }
          // Resets the form for the next entry. The mode stays new, so the next save creates
          // another receipt.
          this.clearEntityFormValues();
        }
        else if (this.getAccessMode() == this.ACCESS_MODE_UPDATE) {
          // IdTextBox was filled by fillFormValues when a list row was selected.
          int id = int.Parse(this.IdTextBox.Text);
          if (id > 0) {
            Receipt receipt = (Receipt)persistenceManager.Get(typeof(Receipt), id);
            receipt.DeliveryDate = actualReceipt.DeliveryDate;
            receipt.ReceiptType = actualReceipt.ReceiptType;
            receipt.Supplier = actualReceipt.Supplier;
            receipt.DocumentNumber = actualReceipt.DocumentNumber;
            receipt.Amount = actualReceipt.Amount;
            receipt.VAT = actualReceipt.VAT;

            // All existing debits are deleted and rebuilt from the grid, so a type whose amount
            // was set to 0 loses its debit. For example, changing 60/40 to 100/0 leaves a single
            // debit of 100.
            foreach (Debit debit in receipt.DebitsList) {
              persistenceManager.Delete(debit);
            }
            receipt.DebitsList = new List<Debit>();
            persistenceManager.Update(receipt);
            // Speichern Sie jetzt alle Debits  (mit leeren müssen auch Löschvorgänge mit durchgeführt werden),
            // und im Anschuß dann alle Buchungsliste neu erstellen
            foreach (TemporaryInputCost tic in TemporaryInputCosts) {
              if (tic.InputCosts != 0) {
                Debit debit = new Debit();
                debit.InputType = (InputType)persistenceManager.Get(typeof(InputType), tic.Id);
                debit.Receipt = receipt;
                debit.Amount = tic.InputCosts;
                debit.Date = actualReceipt.DeliveryDate;
                persistenceManager.Save(debit);
                receipt.DebitsList.Add(debit);
                persistenceManager.Update(receipt);
              }
            }
          }
        }

        // Commits, shows the status and reloads the list. On failure the catch rolls back and
        // keeps the form input so the user can retry.
        persistenceManager.CommitTransaction();
        // View aktualisieren
        this.showStatusMessage("Speichern erfolgreich", DorravexStatusMessages.SUCCESS);
        this.loadFormAsync(true);

      } catch (Exception exc) {
        persistenceManager.RollbackTransaction();
        MessageBox.Show("Beim Speichern ist ein Fehler aufgetreten: " + exc.Message, "Warnung", MessageBoxButton.OK, MessageBoxImage.Exclamation);
      }
    }

    private void DeleteButton_Click(object sender, RoutedEventArgs e) {
      // Abfrage um unbeabsichtigtes Löschen zu unterbinden
      if (this.IdTextBox.Text == null) {
        MessageBox.Show("Es wurde kein Beleg ausgewählt.", "Warnung", MessageBoxButton.OK, MessageBoxImage.Exclamation);
        return;
      }
      // Asks for confirmation before anything is deleted.
      MessageBoxResult result = MessageBox.Show("Soll der ausgewählte Beleg wirklich gelöscht werden?", "Löschen bestätigen",
          MessageBoxButton.YesNo, MessageBoxImage.Question);
      if (result == MessageBoxResult.Yes) {
        int id = int.Parse(this.IdTextBox.Text);
        PersistenceManager persistenceManager = ((DorraVexApplication)Application.Current).PersistenceManager;
        persistenceManager.BeginTransaction();

        // Des Entity löschen
        try {
          // The receipt is loaded and handed to DeleteReceipt together with the persistence
          // manager, inside the transaction opened above.
          Receipt receipt = (Receipt)persistenceManager.Get(typeof(Receipt), id);
          ((AccountingMasterDataManager)persistenceManager.GetAccountingMasterDataManager()).DeleteReceipt(receipt, persistenceManager);

          persistenceManager.CommitTransaction();
          // Clear runs only after a successful commit.
          persistenceManager.Clear();
          this.showStatusMessage("Löschen erfolgreich", DorravexStatusMessages.SUCCESS);

        } catch (Exception exc) {
          persistenceManager.RollbackTransaction();
          MessageBox.Show("Beim Löschen des Belegs ist ein Fehler aufgetreten: " + exc.Message, "Fehler", MessageBoxButton.OK, MessageBoxImage.Hand);
        }

        // Eingabeformular in den Anfangszustand versetzen
        this.setAccessMode(this.ACCESS_MODE_NEW);
        ((DorraVexApplication)Application.Current).notifyArticleMasterDataChanged("Receipts");
        // Resetting to new mode, notifying with "Receipts" and reloading the list come after the
        // try/catch, so they run whether the delete succeeded or not.
        this.loadFormAsync(true);
      }
    }

    private void NewEntityButton_Click(object sender, RoutedEventArgs e) {
      this.setAccessMode(ACCESS_MODE_NEW);
    }

    #endregion Ereignis-Handling

    #region Formularansteuerung

    /**
     * Diese Methode befüllt alle Formularelemente mit den Werten des übergebenen Belegs.
     * Ist kein Beleg übergeben, werden die Formularelemente auf ihre Ausgangswerte zurückgesetzt.
     * Die Liste der Kostenarten wird in jedem Fall neu aufgebaut.
     * @param r Beleg, der im Formular anzuzeigen ist
     */
    private void fillFormValues(Receipt r) {
      // A fresh collection is bound on every call, so the grid never shows rows of a previously
      // displayed receipt.
      TemporaryInputCosts = new ObservableCollection<TemporaryInputCost>();
      TemporaryInputCostsList.ItemsSource = TemporaryInputCosts;
      PersistenceManager persistenceManager = ((DorraVexApplication)Application.Current).PersistenceManager;

      if (r != null) {
        // Copies the header fields into the controls, and sets CurrentDay as well so a later save
        // keeps this delivery date.
        IdTextBox.Text = r.Id.ToString() ?? "";
        CurrentDayDatePicker.SelectedDate = r.DeliveryDate;
        this.CurrentDay = r.DeliveryDate;
        ReceiptTypeComboBox.SelectedValue = r.ReceiptType;
        SupplierComboBox.SelectedValue = r.Supplier.Id;
        DocumentNumberTextBox.Text = r.DocumentNumber;
        // Uses German number formatting, which matches the de-DE parsing used on save.
        AmountTextBox.Text = r.Amount.ToString("0.0,0", System.Globalization.CultureInfo.GetCultureInfo("de-DE").NumberFormat);
        VATTextBox.Text = r.VAT.ToString("0.0,0", System.Globalization.CultureInfo.GetCultureInfo("de-DE").NumberFormat);
      }
      else {
        // With no receipt, the controls go back to their start values. This does nothing before
        // layout setup.
        this.clearEntityFormValues();
      }

      // Creates one row per input type, in the order GetAllInputTypes returns them. The first row
      // is the one RefreshAutoValueAssignmentAfterTax fills automatically.
      foreach (InputType inputType in persistenceManager.GetAccountingMasterDataManager().GetAllInputTypes()) {
        TemporaryInputCost tic = new TemporaryInputCost();
        tic.Id = inputType.Id;
        tic.InputTypeName = inputType.Name;
        tic.InputTypeShortName = inputType.ShortName;
        tic.InputCosts = 0;

        // Wenn aktueller Receipt Debits enthält, dann passende Werte befüllen
        if (r != null && r.DebitsList != null && r.DebitsList.Count > 0) {
          foreach (Debit debit in r.DebitsList) {
            // The first debit of the matching type sets the amount, and the loop stops there.
            if (debit.InputType.Id == inputType.Id) {
              tic.InputCosts = debit.Amount;
              break;
            }
          }
        }
        this.TemporaryInputCosts.Add(tic);
      }

    }

    /// <summary>
    /// Builds one list row per receipt in the interval, with one cost cell per input type, plus a
    /// sum row per type and totals for net and VAT.
    /// </summary>
    private void fillLibraryValues() {
      // Die Anfangs- und Endzeit beziehen sich auf die Werte der letzten Kalenderwochenauswahl
      DateTime startDate = this.CurrentDayFrom;
      DateTime endDate = this.CurrentDayUntil;

      TemporaryReceipts = new ObservableCollection<TemporaryReceipt>();
      TemporaryReceiptsList.ItemsSource = TemporaryReceipts;

      TemporaryInputCostHeaderNamesList.ItemsSource = null;
      // Clearing ItemsSource first forces the header list to rebind, including when the same
      // collection instance is assigned again.
      TemporaryInputCostHeaderNamesList.ItemsSource = this.TemporaryInputCosts;

      TemporarySumInputCosts = new ObservableCollection<TemporaryInputCost>();
      TemporarySumInputCostsList.ItemsSource = TemporarySumInputCosts;

      AccountingMasterDataManager accountingMasterDataManager =
          (AccountingMasterDataManager)((DorraVexApplication)Application.Current).PersistenceManager.GetAccountingMasterDataManager();
      // 1. Initialisierung : Erstelle Kopieliste der TemporaryInputCosts mit dem Wert 0 für die Kosten
      ICollection<InputType> allInputTypes = accountingMasterDataManager.GetAllInputTypes();
      ICollection<Receipt> allReceiptsOfTimespan = accountingMasterDataManager.GetReceiptsByTimespan(startDate, endDate);
      float sumAmountAfterTax = 0;
      float sumAmountVAT = 0;

      // Each sum row starts at 0 and is raised below by every matching debit.
      foreach (InputType it in allInputTypes) {
        TemporaryInputCost tic = new TemporaryInputCost();
        tic.Id = it.Id;
        tic.InputTypeName = it.Name;
        tic.InputCosts = 0;
        this.TemporarySumInputCosts.Add(tic);
      }

      foreach (Receipt receipt in allReceiptsOfTimespan) {
        TemporaryReceipt tr = new TemporaryReceipt();
        tr.Id = receipt.Id;
        tr.DeliveryDate = receipt.DeliveryDate.ToString("d");

        // Maps the receipt type to a short code. Any other value leaves ReceiptTypeName unset.
        if (receipt.ReceiptType == AccountingMasterDataManager.RECEIPT_IS_INVOICE) {
          tr.ReceiptTypeName = "R";
        }
        else if(receipt.ReceiptType == AccountingMasterDataManager.RECEIPT_IS_DELIVERY_NOTE) {
          tr.ReceiptTypeName = "L";
        }
        else if (receipt.ReceiptType == AccountingMasterDataManager.RECEIPT_IS_BOTH) {
          tr.ReceiptTypeName = "L/R";
        }

        tr.SupplierName = receipt.Supplier.Name;
        tr.DocumentNumber = receipt.DocumentNumber;
        // The net amount is gross minus VAT, for example 119 - 19 = 100. It is added to the
        // running total shown below.
        tr.AmountAfterTax = receipt.Amount - receipt.VAT;
        sumAmountAfterTax += tr.AmountAfterTax;
        tr.VAT = receipt.VAT;
        sumAmountVAT += tr.VAT;
        tr.TemporaryReceiptInputCosts = null;
        tr.TemporaryReceiptInputCosts = new List<TemporaryInputCost>();

        foreach (InputType it in allInputTypes) {
          TemporaryInputCost tic = new TemporaryInputCost();
          tic.Id = it.Id;
          tic.InputTypeName = it.Name;
          tic.InputCosts = 0;

          // Each matching debit fills this receipt's cell and is also added to the type's sum row.
          foreach (Debit debit in receipt.DebitsList) {
            if (debit.InputType.Id == it.Id) {
              tic.InputCosts = debit.Amount;
              // Summe der bebuchten Kosten erhöhen
              foreach (TemporaryInputCost tic2 in this.TemporarySumInputCosts) {
                if (tic2.Id == it.Id) {
                  tic2.InputCosts += debit.Amount;
                  break;
                }
              }
            }
          }
          tr.TemporaryReceiptInputCosts.Add(tic);
        }
        this.TemporaryReceipts.Add(tr);
      }
      // "C" formats using the currency of the current culture.
      this.LibrarySumAfterTaxValueTextBox.Text = sumAmountAfterTax.ToString("C");
      this.LibrarysumVATValueTextBox.Text = sumAmountVAT.ToString("C");
    }


    /**
     * Diese Methode dient Reinitialisierung der Formularelementewerte auf dem Ausgangswert;
     * Hierbei wird lediglich die Ausgangsbelegung der Formularelement wieder hergestellt,
     * es wirden keine Informationen aus der Datenbank geladen.
     */
    private void clearEntityFormValues() {
      // Before layout setup nothing is reset. The method only restores start values and loads
      // nothing from the database.
      if (this.layoutIsUpToDate) {
        IdTextBox.Text = "";
        DocumentNumberTextBox.Text = "";
        ReceiptTypeComboBox.SelectedIndex = -1;
        SupplierComboBox.SelectedIndex = -1;
        AmountTextBox.Text = "0,00";
        VATTextBox.Text = "0,00";
        this.CurrentDay = System.DateTime.Today;
        CurrentDayDatePicker.SelectedDate = CurrentDay;
        // Zeroes the existing rows in place rather than rebuilding the collection.
        foreach (TemporaryInputCost tic in this.TemporaryInputCosts) {
          tic.InputCosts = 0;
        }
        this.AmountAfterTax.Text = "0,00";
        this.VATPercentTextBox.Text = "0,00 %";
      }
    }

    /// <summary>
    /// Diese Methode prüft die Formulareingaben und im Rahmen einer Zusatzvalidierung, dass die Summe
    /// der Kostenarten gleich dem Nettobetrag (Brutto-Betrag abzüglich Mehrwertsteuer) ist.
    /// Diese Überprüfung ist notwendig, damit die Bilanzsumme auch mit der Summe der Kostenarten aufgeht.
    /// </summary>
    private bool validateForm() {
      // Allgemeine Angaben
      if (this.CurrentDayDatePicker.SelectedDate == null) {
        MessageBox.Show("Bitte wählen Sie ein Datum aus.", "Warnung", MessageBoxButton.OK, MessageBoxImage.Exclamation);
        CurrentDayDatePicker.Focus();
        return false;
      }
      if (this.ReceiptTypeComboBox.SelectedValue == null) {
        MessageBox.Show("Bitte wählen Sie eine Belegart aus.", "Warnung", MessageBoxButton.OK, MessageBoxImage.Exclamation);
        ReceiptTypeComboBox.Focus();
        return false;
      }
      if (this.SupplierComboBox.SelectedValue == null) {
        MessageBox.Show("Bitte wählen Sie einen Lieferanten aus.", "Warnung", MessageBoxButton.OK, MessageBoxImage.Exclamation);
        SupplierComboBox.Focus();
        return false;
      }
      if (this.DocumentNumberTextBox.Text == "") {
        MessageBox.Show("Bitte geben Sie eine Belegnummer an.", "Warnung", MessageBoxButton.OK, MessageBoxImage.Exclamation);
        DocumentNumberTextBox.Focus();
        return false;
      }
      float amount = 0;
      if (
          this.AmountTextBox.Text == "" ||
          !float.TryParse(this.AmountTextBox.Text, NumberStyles.Any, CultureInfo.CreateSpecificCulture("de-DE"), out amount)
          ) {
        MessageBox.Show("Bitte geben Sie einen korrekten Wert für Summe (brutto) ein.", "Warnung", MessageBoxButton.OK, MessageBoxImage.Exclamation);
        AmountTextBox.Focus();
        return false;
      }
      float vat = 0;
      if (
          this.VATTextBox.Text == "" ||
          !float.TryParse(this.VATTextBox.Text, NumberStyles.Any, CultureInfo.CreateSpecificCulture("de-DE"), out vat)
          ) {
        MessageBox.Show("Bitte geben Sie einen korrekten Wert für \"enthaltene MwSt.\" ein.", "Warnung", MessageBoxButton.OK, MessageBoxImage.Exclamation);
        VATTextBox.Focus();
        return false;
      }

      // sumTax below holds the net amount (gross minus VAT), and sumValues holds the total over
      // all input types.
      float sumValues = 0;
      float sumTax;
      foreach (TemporaryInputCost t in TemporaryInputCosts) {
        sumValues += t.InputCosts;
      }
      sumTax = amount - vat;
      // Rejects gross and VAT with opposite signs, or VAT larger in magnitude than gross. For
      // example, 100 and 150 are rejected, as are -50 and 10.
      if (amount < 0 && vat > 0 || amount > 0 && vat < 0 || Math.Abs(amount) < Math.Abs(vat)) {
        MessageBox.Show("Das angegebene Verhältnis aus Brutto-Betrag und Mehrwertsteuer ist unplausibel.", "Warnung", MessageBoxButton.OK, MessageBoxImage.Exclamation);
        VATTextBox.Focus();
        return false;
      }
      else if (Math.Round(sumTax, 3) != Math.Round(sumValues, 3)) {
        MessageBox.Show("Die Summe der Kostenarten \"" + sumValues.ToString("C") + "\" ergibt in der Summe nicht "
            + "den Nettobetrag von \"" + sumTax.ToString("C") + "\". Bitte korrigieren Sie die Zuordnung durch Anpassung der Beträge.",
            "Warnung", MessageBoxButton.OK, MessageBoxImage.Exclamation);
        return false;
      }

      return true;
    }

    /// <summary>
    /// Shows the loading panel, which only happens after setup, and then starts a worker. true
    /// reloads the list only, and false reloads both form and list.
    /// </summary>
    private void loadFormAsync(bool loadLibraryOnly) {
      this.showLoadingPopup();
      BackgroundWorker loadEntitiesWorker = new BackgroundWorker();
      if (loadLibraryOnly) {
        loadEntitiesWorker.DoWork += new DoWorkEventHandler(this.DoLoadLibraryWork);
      }
      else {
        loadEntitiesWorker.DoWork += new DoWorkEventHandler(this.DoAllWork);
      }
      loadEntitiesWorker.RunWorkerAsync();
    }
    /// <summary>
    /// Runs on a worker thread. It marks the first load done, waits 250 ms, and then queues the UI
    /// work through Dispatcher.BeginInvoke, because controls may only be touched on the UI thread.
    /// </summary>
    private void DoAllWork(object sender, DoWorkEventArgs e) {
      if (!this.initializationLoadDone) {
        this.initializationLoadDone = true;
      }
      Thread.Sleep(250);
      this.Dispatcher.BeginInvoke(
          new Action(
        () => {
          // fillFormValues runs first so that TemporaryInputCosts exists when fillLibraryValues
          // binds it to the header list.
          this.fillFormValues(null);
          this.fillLibraryValues();
          this.hideLoadingPopup();
        }));
    }

    /// <summary>
    /// Like DoAllWork, but refreshes only the list, keeping the entry form as it is.
    /// </summary>
    private void DoLoadLibraryWork(object sender, DoWorkEventArgs e) {
      if (!this.initializationLoadDone) {
        this.initializationLoadDone = true;
      }
      Thread.Sleep(250);
      this.Dispatcher.BeginInvoke(
          new Action(
        () => {
          this.fillLibraryValues();
          this.hideLoadingPopup();
        }));
    }

    /**
     * Diese Methode berechnet die Belasungen für die Kostenarten automatisch neu
     */
    private void RefreshAutoValueAssignmentAfterTax() {
      // Text that cannot be parsed counts as 0.
      float grossAmount = 0;
      float vat = 0;
      float netAmount = 0;
      float vatPercent = 0;
      float.TryParse(
          this.AmountTextBox.Text,
          NumberStyles.Any, CultureInfo.CreateSpecificCulture("de-DE"),
          out grossAmount);
      float.TryParse(
          this.VATTextBox.Text,
          NumberStyles.Any, CultureInfo.CreateSpecificCulture("de-DE"),
          out vat);
      // For example, "119,00" and "19,00" give a net of 100 and a VAT percentage of 19.
      netAmount = grossAmount - vat;
      this.AmountAfterTax.Text = netAmount.ToString("0.0,0");

      vatPercent = ((vat * 100) / netAmount);
      this.VATPercentTextBox.Text = vatPercent.ToString("0.0,0") + " %";

      // Kostenartwerte aktualisieren
      bool updateInputCosts = true;
      // If any row after the first already has a non-zero amount, the user has split the costs by
      // hand and the auto assignment stops.
      if (TemporaryInputCosts.Count > 1) {
        int index = 0;
        foreach (TemporaryInputCost tic in TemporaryInputCosts) {
          // Falls bereits Kostenartberechnungen (ungleich 0,00) durchgeführt worden sind
          // Auto-Berechung aufheben
          if (index > 0 && tic.InputCosts != 0) {
            updateInputCosts = false;
            break;
          }
          index++;
        }
      }
      if (updateInputCosts && TemporaryInputCosts.Count > 0) {
        // Otherwise the whole net amount goes to the first input type. For example, a net of 100
        // sets row 0 to 100.
        this.TemporaryInputCosts.ElementAt(0).InputCosts = netAmount;
      }
    }

    /**
     * Diese Methoden steuern die Anzeige des Ladedialogs im Rahmen von Hintergrundarbeiten während
     * des Programmablaufs steuern
     */
    private void showLoadingPopup() {
      // The panel appears only after setup. hideLoadingPopup always restores the main part.
      if (layoutIsUpToDate) {
        this.LoadingPanel.Visibility = Visibility.Visible;
        this.MainPart.Visibility = Visibility.Hidden;
      }
    }

    private void hideLoadingPopup() {
      this.LoadingPanel.Visibility = Visibility.Hidden;
      this.MainPart.Visibility = Visibility.Visible;
    }

    private void deactivateHeaderControls() {
      // Takes the date picker and the save button out of use and records the connection state.
      // activateHeaderControls reverses both.
      this.databaseConnectionAvailable = false;
      CurrentDayDatePicker.IsEnabled = false;
      SaveButton.IsEnabled = false;
    }

    private void activateHeaderControls() {
      this.databaseConnectionAvailable = true;
      CurrentDayDatePicker.IsEnabled = true;
      SaveButton.IsEnabled = true;
    }

    private Int32 getAccessMode() {
      return this.currentAccessMode;
    }

    private void setAccessMode(int mode) {
      // New mode hides the delete controls, disables the new-entry button and deselects the list.
      // Deselecting raises SelectionChanged with no selected value, so no receipt is loaded.
      if (mode == this.ACCESS_MODE_NEW) {
        this.currentAccessMode = this.ACCESS_MODE_NEW;
        this.ModeNewRadioButton.IsChecked = true;
        this.ModeNewRadioButtonLabel.Visibility = Visibility.Visible;
        this.ModeUpdateRadioButtonLabel.Visibility = Visibility.Hidden;
        this.DeleteFunctionality.Visibility = Visibility.Hidden;
        this.NewEntityButton.IsEnabled = false;
        this.TemporaryReceiptsList.UnselectAll();
      }
      else if (mode == this.ACCESS_MODE_UPDATE) {
        // Update mode shows the delete controls and enables the new-entry button. Any other mode
        // value is ignored and leaves the current mode in place.
        this.currentAccessMode = this.ACCESS_MODE_UPDATE;
        this.ModeUpdateRadioButton.IsChecked = true;
        this.ModeUpdateRadioButtonLabel.Visibility = Visibility.Visible;
        this.ModeNewRadioButtonLabel.Visibility = Visibility.Hidden;
        this.DeleteFunctionality.Visibility = Visibility.Visible;
        this.NewEntityButton.IsEnabled = true;
      }
    }

    /// <summary>
    /// Diese Methode dient der Anzeige von Statusmeldungen nach errfolgten Datenbankoperationen
    /// und anderen Informationen
    /// </summary>
    /// <param name="message"></param>
    private void showStatusMessage(string message, string color) {
      StatusMessage.Text = message;
      // color is a string that ColorConverter understands, such as DorravexStatusMessages.SUCCESS.
      StatusPanel.Background = (Brush)new SolidColorBrush((Color)ColorConverter.ConvertFromString(color));
      StatusPanel.Visibility = Visibility.Visible;

      // Animation zum Ausblenden der Statusmeldung
      DoubleAnimation animation = DorravexStatusMessages.GetDoubleAnimation();
      // Animates the panel's opacity, and when the storyboard finishes, Completed hides the panel.
      Storyboard storyboard = new Storyboard() { Children = { animation } };
      Storyboard.SetTarget(animation, StatusPanel);
      Storyboard.SetTargetProperty(animation, new PropertyPath(StackPanel.OpacityProperty));
      storyboard.Completed += (s, e) => {
        StatusPanel.Visibility = Visibility.Hidden;
      };
      storyboard.Begin();
    }

    #endregion Formularansteuerung
  }
}
