/*
 * Defines four data-holder classes whose properties carry type names, integer counts and float
 * cost values. Each notifying setter stores the new value and then raises PropertyChanged with the
 * property's name, so anything bound through INotifyPropertyChanged, such as WPF data binding, can
 * refresh. Every class has its own copy of the event and of the private helper that raises it, and
 * no state is shared between instances or classes. Only Id is a plain auto-property, and it raises
 * no notification.
 */
namespace DorraVex.Screens
{
    using System;
    using System.Windows;
    using System.Windows.Controls;

    using System.ComponentModel;
    using System.Windows.Xps.Packaging;
    using System.Windows.Xps;
    using System.Windows.Xps.Serialization;
    using System.Printing;
    using Microsoft.Win32;

    /// <summary>
    /// Pairs a type name with an integer count, and both of them notify listeners when they are
    /// set.
    /// </summary>
    public class TemporaryOutputPerPortion : INotifyPropertyChanged
    {
        private string _OutputTypeName;
        /// <summary>
        /// A view bound to Id is not told when Id changes after binding, because this auto-property
        /// raises no event.
        /// </summary>
        public int Id { get; set; }
        public string OutputTypeName
        {
            get { return _OutputTypeName; }
            // The value is assigned before the event is raised, so handlers that read the property
            // see the new value. The event fires on every set, even when the value is unchanged.
            set { _OutputTypeName = value; NotifyPropertyChanged("OutputTypeName"); }
        }
        private int _OutputCount;
        public int OutputCount
        {
            get { return _OutputCount; }
            set { _OutputCount = value; NotifyPropertyChanged("OutputCount"); }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Copying the delegate to a local means that a handler removed on another thread between
        /// the null check and the call cannot cause a NullReferenceException. When there are no
        /// subscribers, nothing happens.
        /// </summary>
        private void NotifyPropertyChanged(String name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                // Listeners match the name string against the bound property. If a property is
                // renamed but this string is not, the view goes stale.
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
    }

    /// <summary>
    /// Holds an integer count with its previous and accumulated counterparts, alongside four float
    /// cost figures.
    /// </summary>
    public class TemporaryLibraryOutputPerPortion : INotifyPropertyChanged
    {
        public int Id { get; set; }
        private int _OutputCount;
        public int OutputCount
        {
            get { return _OutputCount; }
            set { _OutputCount = value; NotifyPropertyChanged("OutputCount"); }
        }
        private int _PreviousCount;
        public int PreviousCount
        {
            get { return _PreviousCount; }
            set { _PreviousCount = value; NotifyPropertyChanged("PreviousCount"); }
        }
        private int _PrePreviousCountCummulated;
        public int PrePreviousCountCummulated
        {
            get { return _PrePreviousCountCummulated; }
            set { _PrePreviousCountCummulated = value; NotifyPropertyChanged("PrePreviousCountCummulated"); }
        }
        /// <summary>
        /// These costs are single-precision floats, which keep about seven significant digits. For
        /// example, 16777217 is stored as 16777216.
        /// </summary>
        private float _CalculatedOutputCosts;
        public float CalculatedOutputCosts
        {
            get { return _CalculatedOutputCosts; }
            set { _CalculatedOutputCosts = value; NotifyPropertyChanged("CalculatedOutputCosts"); }
        }
        private float _PreviousCalculatedOutputCosts;
        public float PreviousCalculatedOutputCosts
        {
            get { return _PreviousCalculatedOutputCosts; }
            set { _PreviousCalculatedOutputCosts = value; NotifyPropertyChanged("PreviousCalculatedOutputCosts"); }
        }
        private float _PrePreviousCummulatedOutputCosts;
        public float PrePreviousCummulatedOutputCosts
        {
            get { return _PrePreviousCummulatedOutputCosts; }
            set { _PrePreviousCummulatedOutputCosts = value; NotifyPropertyChanged("PrePreviousCummulatedOutputCosts"); }
        }
        private float _CummulatedOutputCosts;
        public float CummulatedOutputCosts
        {
            get { return _CummulatedOutputCosts; }
            set { _CummulatedOutputCosts = value; NotifyPropertyChanged("CummulatedOutputCosts"); }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(String name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
    }

    /// <summary>
    /// Pairs a type name with a single float cost, following the same notify-on-set pattern as the
    /// count class above.
    /// </summary>
    public class TemporaryOutputPerCosts : INotifyPropertyChanged
    {
        private string _OutputTypeName;
        public int Id { get; set; }
        public string OutputTypeName
        {
            get { return _OutputTypeName; }
            set { _OutputTypeName = value; NotifyPropertyChanged("OutputTypeName"); }
        }
        private float _OutputCosts;
        public float OutputCosts
        {
            get { return _OutputCosts; }
            set { _OutputCosts = value; NotifyPropertyChanged("OutputCosts"); }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(String name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
    }

    /// <summary>
    /// Carries the same four cost properties as TemporaryLibraryOutputPerPortion, but without its
    /// count fields.
    /// </summary>
    public class TemporaryLibraryOutputPerCosts : INotifyPropertyChanged
    {
        public int Id { get; set; }
        private float _CalculatedOutputCosts;
        public float CalculatedOutputCosts
        {
            get { return _CalculatedOutputCosts; }
            set { _CalculatedOutputCosts = value; NotifyPropertyChanged("CalculatedOutputCosts"); }
        }
        private float _PreviousCalculatedOutputCosts;
        public float PreviousCalculatedOutputCosts
        {
            get { return _PreviousCalculatedOutputCosts; }
            set { _PreviousCalculatedOutputCosts = value; NotifyPropertyChanged("PreviousCalculatedOutputCosts"); }
        }
        private float _PrePreviousCummulatedOutputCosts;
        public float PrePreviousCummulatedOutputCosts
        {
            get { return _PrePreviousCummulatedOutputCosts; }
            set { _PrePreviousCummulatedOutputCosts = value; NotifyPropertyChanged("PrePreviousCummulatedOutputCosts"); }
        }
        private float _CummulatedOutputCosts;
        public float CummulatedOutputCosts
        {
            get { return _CummulatedOutputCosts; }
            set { _CummulatedOutputCosts = value; NotifyPropertyChanged("CummulatedOutputCosts"); }
        }
        /// <summary>
        /// Each class declares its own event and helper, so any change to how notification works
        /// has to be repeated in all four classes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(String name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
