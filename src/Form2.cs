/*
 * A debug window holding one read-only, unwrapped, scrollable text box that fills the form.
 * DisplayMessage appends each log record on its own line. A call from a thread other than the UI
 * thread is reposted to that thread with BeginInvoke, so the logging thread does not wait for the
 * window.
 */
using System;
using System.Windows.Forms;

namespace TransportManager
{
    /// <summary>
    /// Debug window shown in debug mode; TMLog hands it every log record, from any thread.
    /// </summary>
    public class Form2 : Form
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.TextBox txtLog;

        public Form2()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Appends one log record; a call from another thread is handed to the UI thread.
        /// </summary>
        public void DisplayMessage(string record)
        {
            // A record that arrives after the window has been closed is dropped rather than shown.
            if (this.IsDisposed)
                return;

            if (this.InvokeRequired)
            {
                this.BeginInvoke(new Action<string>(DisplayMessage), record);
                return;
            }

            txtLog.AppendText(record + Environment.NewLine);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.txtLog = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // txtLog
            this.txtLog.Dock = System.Windows.Forms.DockStyle.Fill;
            this.txtLog.Multiline = true;
            this.txtLog.Name = "txtLog";
            this.txtLog.ReadOnly = true;
            this.txtLog.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.txtLog.TabIndex = 0;
            this.txtLog.WordWrap = false;
            // Form2
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(640, 400);
            this.Controls.Add(this.txtLog);
            this.Name = "Form2";
            this.Text = "TransportManager Debug";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
