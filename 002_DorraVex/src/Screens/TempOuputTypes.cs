/*
 * Two bindable row models for planned output costs: one prices output per portion, the other by a
 * flat amount. Each setter stores its value and raises PropertyChanged with the property's name,
 * and input setters also raise it for CalculatedCosts. CalculatedCosts stores nothing and is
 * recomputed on every read, so that extra notification is what makes bound views refresh the
 * total.
 */
using System;
using System.ComponentModel;

namespace DorraVex.Screens
{
    public class TemporaryOutputTypePerPortion : INotifyPropertyChanged
    {

        public int Id { get; set; }

        public string OutputTypeName
        {
            get
            {
                return _OutputTypeName;
            }
            set
            {
                _OutputTypeName = value;
                NotifyPropertyChanged("OutputTypeName");
            }
        }

        public float CostsPerPortion 
        {
            get
            {
                return _CostsPerPortion;
            }
            set
            {
                _CostsPerPortion = value;
                NotifyPropertyChanged("CostsPerPortion");
                // The total depends on this value, so listeners are told to re-read it too;
                // without this a bound total would stay stale.
                NotifyPropertyChanged("CalculatedCosts");
            }
        }

        public int PlannedNumberOfPortions 
        {
            get
            {
                return _PlannedNumberOfPortions;
            }
            set
            {
                _PlannedNumberOfPortions = value;
                NotifyPropertyChanged("PlannedNumberOfPortions");
                // The total is a product of both inputs, so a change here also invalidates it.
                NotifyPropertyChanged("CalculatedCosts");
            }
        }

        public float CalculatedCosts
        {
            get
            {
                // The int count is widened to float, e.g. 2.5 per portion times 4 portions gives
                // 10.
                return CostsPerPortion * PlannedNumberOfPortions;
            }
            private set
            {
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(String name)
        {
            // Copying the delegate first means a listener unsubscribing between the null check and
            // the call cannot cause a null dereference.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (null != handler)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// OutputTypeName reads as null until first assigned.
        /// </summary>
        private string _OutputTypeName = null;
        private float _CostsPerPortion;
        private int _PlannedNumberOfPortions;
        private float _CalculatedCosts;
    }

    public class TemporaryOutputTypePerCosts : INotifyPropertyChanged
    {

        public int Id { get; set; }

        public string OutputTypeName
        {
            get
            {
                return _OutputTypeName;
            }
            set
            {
                _OutputTypeName = value;
                NotifyPropertyChanged("OutputTypeName");
            }
        }

        public float PlannedOtherCosts
        {
            get
            {
                return _PlannedOtherCosts;
            }
            set
            {
                _PlannedOtherCosts = value;
                NotifyPropertyChanged("PlannedOtherCosts");
                // The total is this amount itself, so it changes whenever this does.
                NotifyPropertyChanged("CalculatedCosts");
            }
        }

        public float CalculatedCosts
        {
            get
            {
                // No per-portion factor applies here: planned other costs of 120 give a total of
                // 120.
                return PlannedOtherCosts;
            }
            private set
            {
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

        private string _OutputTypeName = null;
        private float _PlannedOtherCosts;
        private float _CalculatedCosts;
    }
}
