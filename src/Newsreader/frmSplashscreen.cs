/*
 * Start window shown while the main window loads data and fetches feeds. fetchFeeds advances the
 * progress bar pgBar one step per fetched part; the main window hides and closes it once it is
 * shown itself.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace QuameTix.Newsreader
{
	internal class frmSplashscreen : Form1000Kilder
	{
		private System.Windows.Forms.Label lblApplicationName;
		internal System.Windows.Forms.ProgressBar pgBar;

		internal frmSplashscreen()
		{
			InitializeComponent();
			lblApplicationName.Text = ApplicationName + " v" + ApplicationVersionNo;
		}

		#region Designer Stuff
		private void InitializeComponent()
		{
			this.lblApplicationName = new System.Windows.Forms.Label();
			this.pgBar = new System.Windows.Forms.ProgressBar();
			this.SuspendLayout();
			// 
			// lblApplicationName
			// 
			this.lblApplicationName.Font = new System.Drawing.Font("Verdana", 18F, System.Drawing.FontStyle.Bold);
			this.lblApplicationName.Location = new System.Drawing.Point(16, 24);
			this.lblApplicationName.Name = "lblApplicationName";
			this.lblApplicationName.Size = new System.Drawing.Size(328, 48);
			this.lblApplicationName.TabIndex = 0;
			this.lblApplicationName.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// pgBar
			// 
			this.pgBar.Location = new System.Drawing.Point(16, 96);
			this.pgBar.Name = "pgBar";
			this.pgBar.Size = new System.Drawing.Size(328, 16);
			this.pgBar.TabIndex = 1;
			// 
			// frmSplashscreen
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.BackColor = System.Drawing.Color.White;
			this.ClientSize = new System.Drawing.Size(360, 136);
			this.ControlBox = false;
			this.Controls.Add(this.pgBar);
			this.Controls.Add(this.lblApplicationName);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Name = "frmSplashscreen";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = ApplicationName;
			this.ResumeLayout(false);
		}
		#endregion
	}
}
