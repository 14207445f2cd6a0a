using System.Windows;

namespace BelsaRen.Common
{
    /// <summary>
    /// Message boxes that may be asked for from any thread: they are shown through the owner's
    /// Dispatcher, and the caller waits for the answer.
    /// </summary>
    public static class MessageBoxEx
    {
        public static MessageBoxResult Alert(Window owner, string text, string caption, MessageBoxImage image, bool ownedByWindow)
        {
            return Show(owner, text, caption, MessageBoxButton.OK, image, ownedByWindow);
        }

        public static MessageBoxResult Confirm(Window owner, string text, string caption, MessageBoxImage image, bool ownedByWindow)
        {
            return Show(owner, text, caption, MessageBoxButton.YesNo, image, ownedByWindow);
        }

        /// <summary>
        /// With ownedByWindow, the box belongs to the owner window: it stays in front of it and
        /// blocks it until answered.
        /// </summary>
        private static MessageBoxResult Show(Window owner, string text, string caption, MessageBoxButton button, MessageBoxImage image, bool ownedByWindow)
        {
            return owner.Dispatcher.Invoke(() => ownedByWindow
                ? MessageBox.Show(owner, text, caption, button, image)
                : MessageBox.Show(text, caption, button, image));
        }
    }
}
