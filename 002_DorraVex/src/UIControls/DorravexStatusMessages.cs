using System;
using System.Windows;
using System.Windows.Media.Animation;

namespace DorraVex.UIControls
{
    /// <summary>
    /// Farben und Ausblend-Animation der Statusmeldungen auf den Masken.
    /// </summary>
    public static class DorravexStatusMessages
    {
        public static string SUCCESS = "#FF2E8B57";

        /// <summary>
        /// A new animation on every call, because each caller sets its own target on it. It
        /// starts from 1, since the previous fade holds the panel at 0.
        /// </summary>
        public static DoubleAnimation GetDoubleAnimation()
        {
            DoubleAnimation animation = new DoubleAnimation();
            animation.From = 1.0;
            animation.To = 0.0;
            animation.BeginTime = TimeSpan.FromSeconds(2);
            animation.Duration = new Duration(TimeSpan.FromSeconds(1));
            return animation;
        }
    }
}
