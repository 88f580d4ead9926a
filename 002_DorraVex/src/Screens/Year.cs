namespace DorraVex.Screens
{
    /// <summary>
    /// Klasse, die ein Jahr für die Auswahlliste der Statistik beschreibt.
    /// </summary>
    public class Year
    {
        /// <summary>
        /// Year holds the numeric year as Id and its text as Name.
        /// </summary>
        private string _Name;

        public int Id { get; set; }
        public string Name { get { return _Name; } set { _Name = value; } }
    }
}
