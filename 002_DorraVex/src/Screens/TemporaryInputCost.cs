using System;
using System.ComponentModel;

namespace DorraVex.Screens
{
    /// <summary>
    /// Eine Kostenart mit ihrem Betrag, als Zeile der Aufteilung eines Belegs und der Summen.
    /// The amount is changed while the row is shown (filled in, reset to 0), so it notifies
    /// bound views.
    /// </summary>
    public class TemporaryInputCost : INotifyPropertyChanged
    {
        public int Id { get; set; }
        public string InputTypeName { get; set; }
        public string InputTypeShortName { get; set; }

        public float InputCosts
        {
            get
            {
                return _InputCosts;
            }
            set
            {
                _InputCosts = value;
                NotifyPropertyChanged("InputCosts");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(String name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (null != handler)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        private float _InputCosts;
    }
}
