using System;
using System.Collections.ObjectModel;
using System.Windows.Threading;

namespace DorraVex.Screens
{
    /// <summary>
    /// ObservableCollection, die auch von einem BackgroundWorker aus geändert werden darf. An Add
    /// or Remove made on another thread is run on the dispatcher of the thread that created the
    /// collection, and waited for, so bound views are only told of changes on their own thread
    /// and Count is up to date right after the call.
    /// </summary>
    public class SafeObservable<T> : ObservableCollection<T>
    {
        private Dispatcher dispatcher;

        public SafeObservable()
        {
            dispatcher = Dispatcher.CurrentDispatcher;
        }

        protected override void InsertItem(int index, T item)
        {
            if (dispatcher.CheckAccess())
            {
                base.InsertItem(index, item);
            }
            else
            {
                dispatcher.Invoke(new Action(() => base.InsertItem(index, item)));
            }
        }

        protected override void RemoveItem(int index)
        {
            if (dispatcher.CheckAccess())
            {
                base.RemoveItem(index);
            }
            else
            {
                dispatcher.Invoke(new Action(() => base.RemoveItem(index)));
            }
        }
    }
}
