using NHibernate.Criterion;

using DorraVexBusinessObjects;

namespace DorraVex.Screens
{
    /// <summary>
    /// Only RepetitionRuleIsActive notifies, so changing Id or Name won't refresh bound views.
    /// </summary>
    internal class DishLibraryEntry : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Entry identificator
        /// </summary>
        public int Id { get; set; }
        /// <summary>
        /// Entry name
        /// </summary>
        public string Name { get; set; }

        private int _RepetitionRuleIsActive;

        /// <summary>
        /// are rules active
        /// </summary>
        public int RepetitionRuleIsActive
        {
            get { return _RepetitionRuleIsActive; }
            // Raises the event on every assignment, even an unchanged one; the string must match
            // the property name or bindings ignore it.
            set { _RepetitionRuleIsActive = value; NotifyPropertyChanged("RepetitionRuleIsActive"); }
        }
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Method notifies that parameter changed
        /// </summary>
        /// <param name="name">parameter name</param>
        public void NotifyPropertyChanged(string name)
        {
            // Null while nothing is subscribed.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(name));
            }
        }

    }

}
