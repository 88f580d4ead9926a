namespace DorraVex.Screens
{
    /// <summary>
    /// Klasse, die einen Monat für die Auswahlliste der Statistik beschreibt.
    /// </summary>
    public class Month
    {
        /// <summary>
        /// Id is the month number 1 to 12, Name the German month name.
        /// </summary>
        private string _Name;

        public int Id { get; set; }
        public string Name { get { return _Name; } set { _Name = value; } }
    }
}
