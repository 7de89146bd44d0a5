/*
 * Posts window messages to every running process whose name equals a TargetApp value, or to a
 * window found by its title. Each PostMsg overload looks up the processes afresh on every call and
 * posts to each main window handle. PostMessage returns without waiting for the message to be
 * handled, and its result is not checked.
 */
using System;
using System.Runtime.InteropServices;
using System.Diagnostics;

namespace TransportManager
{
    class MessagingManager
    {
        [DllImport("user32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        private static extern IntPtr PostMessage(IntPtr hwnd, uint Msg, IntPtr wParam, IntPtr lParam);

        [DllImport("User32.dll", SetLastError = true)]
        private static extern IntPtr FindWindow(String lpClassName, String lpWindowName);


        private TargetApp targetApp;

        public MessagingManager(TargetApp destination)
        {
            targetApp = destination;
        }

        public void PostMsg(uint message)
        {
            // Matching is by process name without extension, so the enum name must equal the
            // executable name; when no process matches, nothing is posted.
            Process[] processes = Process.GetProcessesByName(targetApp.ToString());

            foreach (Process process in processes)
            {
                PostMessage(process.MainWindowHandle, message, IntPtr.Zero, IntPtr.Zero);
            }
        }

        public void PostMsg(uint message, IntPtr wParam)
        {
            Process[] processes = Process.GetProcessesByName(targetApp.ToString());

            foreach (Process process in processes)
            {
                PostMessage(process.MainWindowHandle, message, wParam, IntPtr.Zero);
            }
        }

        public void PostMsg(uint message, IntPtr wParam, IntPtr lParam)
        {
            Process[] processes = Process.GetProcessesByName(targetApp.ToString());

            foreach (Process process in processes)
            {
                PostMessage(process.MainWindowHandle, message, wParam, lParam);
            }
        }

        /// <summary>
        /// Finds the window whose title is the PackageManager enum name, and returns true whether
        /// or not such a window was found.
        /// </summary>
        static public bool PostMsgToPM(uint message)
        {
            IntPtr windowHandle;
            windowHandle = FindWindow(null, TargetApp.PackageManager.ToString());

            PostMessage(windowHandle, message, IntPtr.Zero, IntPtr.Zero);
            return true;
        }
    }
}
