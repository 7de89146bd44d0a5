using System;
using System.Windows.Forms;

namespace TransportManager
{
    /// <summary>
    /// Restarts the main form after an unhandled exception only if the user answers Yes.
    /// </summary>
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            TMLog log = TMLog.Logger;

            // reset flag
            bool restart = false;

            // set once, before the first window: a restart after a window was made can't set them
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            // loop if we are going to restart application after a fatal crash and unhandled exception
            do
            {
                try
                {
                    restart = false;
                    Application.Run(new Form1());
                }
                catch (Exception ex)
                {
                    // The dialog appears before logging, so the error is logged only after the
                    // user answers.
                    DialogResult answer = MessageBox.Show("A fatal error occured, would you like to restart the Transport Manager?", "ERROR", MessageBoxButtons.YesNo, MessageBoxIcon.Error);
                    log.Write(MessageHeader.ERROR, ex.Message, "MAIN APP");
                    log.Write(MessageHeader.TRACE, ex.Source, "MAIN APP");
                    log.Write(MessageHeader.TRACE, ex.StackTrace, "MAIN APP");
                    if (answer == DialogResult.Yes)
                    {
                        restart = true;
                    }
                }
            }
            while (restart);

        }


    }
}
