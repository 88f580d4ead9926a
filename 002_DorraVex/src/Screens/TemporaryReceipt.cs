using System.Collections.Generic;

namespace DorraVex.Screens
{
    /// <summary>
    /// Ein Beleg (Lieferschein und/oder Rechnung) als Zeile der Belegliste, mit seiner Aufteilung
    /// auf die Kostenarten.
    /// </summary>
    public class TemporaryReceipt
    {
        public int Id { get; set; }
        public string DeliveryDate { get; set; }
        public string ReceiptTypeName { get; set; }
        public string SupplierName { get; set; }
        public string DocumentNumber { get; set; }
        public float AmountAfterTax { get; set; }
        public float VAT { get; set; }
        public List<TemporaryInputCost> TemporaryReceiptInputCosts { get; set; }
    }
}
