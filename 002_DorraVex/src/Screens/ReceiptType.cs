/*
 * Holds an integer Id and a Name string stored in a private field.
 */
namespace DorraVex.Screens
{
    public class ReceiptType
    {
        private string _Name;

        public int Id { get; set; }
        public string Name { get { return _Name; } set { _Name = value; } }
    }
}
