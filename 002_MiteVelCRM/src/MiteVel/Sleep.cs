/*
 * Provides a blocking wait that keeps the UI responsive: Sleeper arms the form's WinForms timer
 * and spins, sleeping 100 ms and pumping messages on each pass, until the timer's Tick handler
 * switches the timer off.
 */
using System;
using System.Threading;
using System.Windows.Forms;

namespace MiteVel
{
    public class Sleep : Form
    {
        private System.Windows.Forms.Timer timer1;
        private System.ComponentModel.IContainer components = null;

        public Sleep()
        {
            InitializeComponent();
        }

        private void Sleep_Load(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// The wait ends at the first 100 ms check after the tick, so a request for 250 ms returns
        /// after about 300 ms. DoEvents is what lets Tick run at all, so without it the loop never
        /// ends.
        /// </summary>
        public void Sleeper(int milliseconds)
        {
            timer1.Interval = milliseconds;
            timer1.Enabled = true;

            while (timer1.Enabled)
            {
                Thread.Sleep(100);
                Application.DoEvents();
            }
        }

        #region event

        private void timer1_Tick(object sender, EventArgs e)
        {
            timer1.Enabled = false;
        }

        #endregion

        #region IDisposable Members

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion

        #region InitializeComponent

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();

            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);

            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(284, 264);
            this.Name = "Sleep";
            this.Text = "Sleep";
            this.Load += new System.EventHandler(this.Sleep_Load);
            this.ResumeLayout(false);

        }

        #endregion
    }
}
