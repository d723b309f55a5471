/*
 * Dialog that Main's crash handler shows with the error text before the crash report is sent;
 * OK closes it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace QuameTix.Newsreader
{
	/// <summary>
	/// Shows the given error text in a read-only, scrollable box that does not wrap lines; OK,
	/// Enter and Escape all close it with DialogResult OK.
	/// </summary>
	internal class frmErrorMessageBox : Form1000Kilder
	{
		private System.Windows.Forms.TextBox txtError;
		private System.Windows.Forms.Button btnOk;

		internal frmErrorMessageBox(string p_error)
		{
			InitializeComponent();
			this.Text = ApplicationName;
			txtError.Text = p_error;
		}

		#region Designer Stuff
		private void InitializeComponent()
		{
			this.txtError = new System.Windows.Forms.TextBox();
			this.btnOk = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// txtError
			// 
			this.txtError.Location = new System.Drawing.Point(8, 8);
			this.txtError.Multiline = true;
			this.txtError.Name = "txtError";
			this.txtError.ReadOnly = true;
			this.txtError.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this.txtError.Size = new System.Drawing.Size(456, 248);
			this.txtError.TabIndex = 1;
			this.txtError.WordWrap = false;
			// 
			// btnOk
			// 
			this.btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOk.Location = new System.Drawing.Point(192, 264);
			this.btnOk.Name = "btnOk";
			this.btnOk.Size = new System.Drawing.Size(88, 28);
			this.btnOk.TabIndex = 0;
			this.btnOk.Text = "OK";
			// 
			// frmErrorMessageBox
			// 
			this.AcceptButton = this.btnOk;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.btnOk;
			this.ClientSize = new System.Drawing.Size(472, 300);
			this.Controls.Add(this.btnOk);
			this.Controls.Add(this.txtError);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "frmErrorMessageBox";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.ResumeLayout(false);
		}
		#endregion
	}
}
