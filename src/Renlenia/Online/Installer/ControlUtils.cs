/*
 * Adds an extension method that recolours a WinForms progress bar by sending a native message to
 * its window handle through user32 SendMessage.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Renlenia.Online.Installer
{
    public static class ControlUtils
    {
        private const uint PROGRESSBAR_SET_BAR_COLOR = 1040;

        #region User32.dll Import

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);

        #endregion

        /// <summary>
        /// Reading pBar.Handle creates the native control if it does not exist yet. The color's
        /// integer value goes in wParam, and lParam is zero.
        /// </summary>
        public static void SetProgressBarColor(this ProgressBar pBar, ProgressBarColor color)
        {
            SendMessage(pBar.Handle, PROGRESSBAR_SET_BAR_COLOR, (IntPtr)((int)color), IntPtr.Zero);
        }
    }
}
