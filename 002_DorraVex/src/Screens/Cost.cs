namespace DorraVex.Screens
{
    /// <summary>
    /// Eine Zeile der Statistik: Soll, Ist und die Abweichung, die der Aufrufer setzt.
    /// </summary>
    public class Cost
    {
        public string Name { get; set; }
        public float TargetValue { get; set; }
        public float ActualValue { get; set; }
        public float Difference { get; set; }
    }
}
