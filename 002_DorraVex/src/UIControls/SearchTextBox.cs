using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace DorraVex.UIControls
{
    /// <summary>
    /// TextBox, der während der Eingabe das Ereignis Search auslöst, auch wenn der Text geleert wird.
    /// </summary>
    public class SearchTextBox : TextBox
    {
        public static readonly RoutedEvent SearchEvent = EventManager.RegisterRoutedEvent(
            "Search", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(SearchTextBox));

        public static readonly DependencyProperty SearchModeProperty = DependencyProperty.Register(
            "SearchMode", typeof(SearchMode), typeof(SearchTextBox), new PropertyMetadata(SearchMode.Instant));

        // Delayed waits this long after the last keystroke before searching.
        private DispatcherTimer searchEventDelayTimer;

        public SearchTextBox()
        {
            searchEventDelayTimer = new DispatcherTimer();
            searchEventDelayTimer.Interval = TimeSpan.FromMilliseconds(500);
            searchEventDelayTimer.Tick += new EventHandler(SearchEventDelayTimer_Tick);
        }

        public event RoutedEventHandler Search
        {
            add { AddHandler(SearchEvent, value); }
            remove { RemoveHandler(SearchEvent, value); }
        }

        public SearchMode SearchMode
        {
            get { return (SearchMode)GetValue(SearchModeProperty); }
            set { SetValue(SearchModeProperty, value); }
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);

            // Every change searches, an empty text too: the handlers then load the whole list.
            // Instant searches as soon as the change is done, before any further input, so a
            // caller that writes the text and then focuses the box (the search popups) finds it
            // focused.
            if (SearchMode == SearchMode.Instant)
            {
                Dispatcher.BeginInvoke(new Action(RaiseSearchEvent));
            }
            else
            {
                searchEventDelayTimer.Stop();
                searchEventDelayTimer.Start();
            }
        }

        private void SearchEventDelayTimer_Tick(object sender, EventArgs e)
        {
            searchEventDelayTimer.Stop();
            RaiseSearchEvent();
        }

        private void RaiseSearchEvent()
        {
            RaiseEvent(new RoutedEventArgs(SearchEvent, this));
        }
    }
}
