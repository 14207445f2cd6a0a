using System.Windows;
using System.Windows.Input;

namespace BelsaRen.Common
{
    public static class WindowsEx
    {
        /// <summary>
        /// Lets the element drag the window, as a caption does.
        /// </summary>
        public static void SetCaption(Window window, UIElement element)
        {
            element.MouseLeftButtonDown += (sender, e) =>
            {
                if (e.ButtonState == MouseButtonState.Pressed)
                {
                    window.DragMove();
                }
            };
        }
    }
}
