/*
 * Takes the user's name and registration code. OK stores them only when
 * clsRegistry.validateRegistrationCode accepts them and then returns Yes, so the main window can
 * show the registered state; a wrong or empty code is refused with a message and nothing is
 * stored.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace QuameTix.Newsreader
{
	/// <summary>
	/// Checks a name and code pair and stores it only when the pair is valid. OK keeps the dialog
	/// open after a refusal. Cancel, through its DialogResult, closes the dialog with nothing
	/// stored.
	/// </summary>
	internal class frmRegistration : Form1000Kilder
	{
		private System.Windows.Forms.Label lblName;
		private System.Windows.Forms.TextBox txtName;
		private System.Windows.Forms.Label lblRegCode;
		private System.Windows.Forms.TextBox txtRegCode;
		private System.Windows.Forms.Button btnOk;
		private System.Windows.Forms.Button btnCancel;

		internal frmRegistration(frm1000Kilder p_frm1000Kilder)
		{
			InitializeComponent();
			UpdateUI();
		}

		#region Designer Stuff
		private void InitializeComponent()
		{
			this.lblName = new System.Windows.Forms.Label();
			this.txtName = new System.Windows.Forms.TextBox();
			this.lblRegCode = new System.Windows.Forms.Label();
			this.txtRegCode = new System.Windows.Forms.TextBox();
			this.btnOk = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// lblName
			// 
			this.lblName.Location = new System.Drawing.Point(16, 16);
			this.lblName.Name = "lblName";
			this.lblName.Size = new System.Drawing.Size(112, 20);
			this.lblName.TabIndex = 0;
			this.lblName.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// txtName
			// 
			this.txtName.Location = new System.Drawing.Point(128, 16);
			this.txtName.Name = "txtName";
			this.txtName.Size = new System.Drawing.Size(240, 20);
			this.txtName.TabIndex = 1;
			this.txtName.Text = "";
			// 
			// lblRegCode
			// 
			this.lblRegCode.Location = new System.Drawing.Point(16, 48);
			this.lblRegCode.Name = "lblRegCode";
			this.lblRegCode.Size = new System.Drawing.Size(112, 20);
			this.lblRegCode.TabIndex = 2;
			this.lblRegCode.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// txtRegCode
			// 
			this.txtRegCode.Location = new System.Drawing.Point(128, 48);
			this.txtRegCode.Name = "txtRegCode";
			this.txtRegCode.Size = new System.Drawing.Size(240, 20);
			this.txtRegCode.TabIndex = 3;
			this.txtRegCode.Text = "";
			// 
			// btnOk
			// 
			this.btnOk.Location = new System.Drawing.Point(192, 84);
			this.btnOk.Name = "btnOk";
			this.btnOk.Size = new System.Drawing.Size(80, 28);
			this.btnOk.TabIndex = 4;
			this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(288, 84);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(80, 28);
			this.btnCancel.TabIndex = 5;
			// 
			// frmRegistration
			// 
			this.AcceptButton = this.btnOk;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(384, 124);
			this.Controls.Add(this.lblName);
			this.Controls.Add(this.txtName);
			this.Controls.Add(this.lblRegCode);
			this.Controls.Add(this.txtRegCode);
			this.Controls.Add(this.btnOk);
			this.Controls.Add(this.btnCancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "frmRegistration";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Load += new System.EventHandler(this.frmRegistration_Load);
			this.ResumeLayout(false);
		}
		#endregion

		private void btnOk_Click(object sender, System.EventArgs e)
		{
			// Both values are trimmed before checking, so the pair that is validated is exactly
			// the pair that is stored.
			string name = txtName.Text.Trim();
			string regCode = txtRegCode.Text.Trim();
			if (!clsRegistry.validateRegistrationCode(name, regCode))
			{
				// Focus moves to the code box so the user can retype it; the dialog stays open.
				MessageBox.Show(this, frm1000Kilder.AppResources.getString("frmRegistration_InvalidCode"), ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
				txtRegCode.Focus();
				return;
			}
			clsRegistry.insertRegCode(name, regCode);
			// Setting DialogResult closes a modally shown form, so no Hide is needed here.
			this.DialogResult = DialogResult.Yes;
		}

		private void frmRegistration_Load(object sender, System.EventArgs e)
		{
			SetXPDesign();
		}

		/// <summary>
		/// Captions come only from the resource strings; the designer sets none.
		/// </summary>
		internal void UpdateUI()
		{
			lblName.Text = frm1000Kilder.AppResources.getString("frmRegistration_lblName");
			lblRegCode.Text = frm1000Kilder.AppResources.getString("frmRegistration_lblRegCode");
			btnOk.Text = frm1000Kilder.AppResources.getString("frmRegistration_btnOk");
			btnCancel.Text = frm1000Kilder.AppResources.getString("frmRegistration_btnCancel");
		}
	}
}
