/*
 * Holds one critical substance's id, name and enabled flag plus two change-notifying values,
 * SubstanceType and Included; setting either raises PropertyChanged with that property's name.
 */
namespace DorraVex.Screens
{
    using System;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using DorraVex.Screens;
    public class TemporaryCriticalSubstanceAssignment : INotifyPropertyChanged
    {
        /// <summary>
        /// These auto-properties raise no PropertyChanged, so a bound view won't see later changes
        /// to them.
        /// </summary>
        public int CriticalSubstanceId { get; set; }
        public string CriticalSubstanceName { get; set; }
        public bool Enabled { get; set; }
        private int _SubstanceType;
        public int SubstanceType
        {
            get { return this._SubstanceType; }
            set
            {
                this._SubstanceType = value;
                // Raised on every set, even when the value is unchanged.
                this.NotifyPropertyChanged("SubstanceType");
            }
        }
        private Boolean _Included;
        public Boolean Included
        {
            get { return this._Included; }
            set
            {
                this._Included = value;
                this.NotifyPropertyChanged("Included");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(String name)
        {
            // Copying to a local keeps an unsubscribe between the null check and the call from
            // causing a null invocation.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (null != handler)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
