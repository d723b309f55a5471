/*
 * Lets the user choose one of the five page layouts that clsLayout.RenderLayout knows. formReset
 * preselects AppData.ActiveTemplate; OK renders the chosen layout through the main window, which
 * stores it in AppData, and returns Yes, while Cancel changes nothing. The dialog hides itself
 * instead of closing, so the main window reuses one instance.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace QuameTix.Newsreader
{
	/// <summary>
	/// Maps five radio buttons to layout numbers through the prTemplates array: the button at index
	/// i stands for layout i + 1. formReset checks the button of the stored layout. OK hands the
	/// checked button's number to the main window's RenderLayout before returning Yes. Cancel only
	/// hides the dialog, so the stored layout stays.
	/// </summary>
	internal class frmChooseTemplate : Form1000Kilder
	{
		private System.Windows.Forms.GroupBox grpTemplates;
		private System.Windows.Forms.RadioButton rbDefault;
		private System.Windows.Forms.RadioButton rb5Spalter;
		private System.Windows.Forms.RadioButton rb1Spalte;
		private System.Windows.Forms.RadioButton rb3Spalter;
		private System.Windows.Forms.RadioButton rbOverskrifter;
		private System.Windows.Forms.Button btnOk;
		private System.Windows.Forms.Button btnCancel;
		/// <summary>
		/// The radio buttons in the order of the layout numbers 1 to 5 of clsLayout.RenderLayout.
		/// </summary>
		private RadioButton[] prTemplates;
		/// <summary>
		/// Main window given to the constructor; OK calls its RenderLayout.
		/// </summary>
		private frm1000Kilder prFrm1000Kilder;
		private AppData prAppData;

		internal frmChooseTemplate(frm1000Kilder p_frm1000Kilder)
		{
			InitializeComponent();
			// Built after InitializeComponent, since the buttons are null until then; the order
			// here fixes the layout numbers.
			prTemplates = new RadioButton[] { rbDefault, rb5Spalter, rb1Spalte, rb3Spalter, rbOverskrifter };
			prFrm1000Kilder = p_frm1000Kilder;
			UpdateUI();
		}

		#region Designer Stuff
		private void InitializeComponent()
		{
			this.grpTemplates = new System.Windows.Forms.GroupBox();
			this.rbDefault = new System.Windows.Forms.RadioButton();
			this.rb5Spalter = new System.Windows.Forms.RadioButton();
			this.rb1Spalte = new System.Windows.Forms.RadioButton();
			this.rb3Spalter = new System.Windows.Forms.RadioButton();
			this.rbOverskrifter = new System.Windows.Forms.RadioButton();
			this.btnOk = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.grpTemplates.SuspendLayout();
			this.SuspendLayout();
			// 
			// grpTemplates
			// 
			this.grpTemplates.Controls.Add(this.rbDefault);
			this.grpTemplates.Controls.Add(this.rb5Spalter);
			this.grpTemplates.Controls.Add(this.rb1Spalte);
			this.grpTemplates.Controls.Add(this.rb3Spalter);
			this.grpTemplates.Controls.Add(this.rbOverskrifter);
			this.grpTemplates.Location = new System.Drawing.Point(8, 8);
			this.grpTemplates.Name = "grpTemplates";
			this.grpTemplates.Size = new System.Drawing.Size(272, 160);
			this.grpTemplates.TabIndex = 0;
			this.grpTemplates.TabStop = false;
			// 
			// rbDefault
			// 
			this.rbDefault.Location = new System.Drawing.Point(16, 24);
			this.rbDefault.Name = "rbDefault";
			this.rbDefault.Size = new System.Drawing.Size(240, 24);
			this.rbDefault.TabIndex = 0;
			// 
			// rb5Spalter
			// 
			this.rb5Spalter.Location = new System.Drawing.Point(16, 50);
			this.rb5Spalter.Name = "rb5Spalter";
			this.rb5Spalter.Size = new System.Drawing.Size(240, 24);
			this.rb5Spalter.TabIndex = 1;
			// 
			// rb1Spalte
			// 
			this.rb1Spalte.Location = new System.Drawing.Point(16, 76);
			this.rb1Spalte.Name = "rb1Spalte";
			this.rb1Spalte.Size = new System.Drawing.Size(240, 24);
			this.rb1Spalte.TabIndex = 2;
			// 
			// rb3Spalter
			// 
			this.rb3Spalter.Location = new System.Drawing.Point(16, 102);
			this.rb3Spalter.Name = "rb3Spalter";
			this.rb3Spalter.Size = new System.Drawing.Size(240, 24);
			this.rb3Spalter.TabIndex = 3;
			// 
			// rbOverskrifter
			// 
			this.rbOverskrifter.Location = new System.Drawing.Point(16, 128);
			this.rbOverskrifter.Name = "rbOverskrifter";
			this.rbOverskrifter.Size = new System.Drawing.Size(240, 24);
			this.rbOverskrifter.TabIndex = 4;
			// 
			// btnOk
			// 
			this.btnOk.Location = new System.Drawing.Point(104, 180);
			this.btnOk.Name = "btnOk";
			this.btnOk.Size = new System.Drawing.Size(80, 28);
			this.btnOk.TabIndex = 1;
			this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(200, 180);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(80, 28);
			this.btnCancel.TabIndex = 2;
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// frmChooseTemplate
			// 
			this.AcceptButton = this.btnOk;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(288, 216);
			this.ControlBox = false;
			this.Controls.Add(this.grpTemplates);
			this.Controls.Add(this.btnOk);
			this.Controls.Add(this.btnCancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "frmChooseTemplate";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Load += new System.EventHandler(this.frmChooseTemplate_Load);
			this.grpTemplates.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// Selects the active layout; a number outside 1 to 5 renders as the default layout, so
		/// the default is selected then.
		/// </summary>
		internal void formReset(ref AppData p_appData)
		{
			prAppData = p_appData;
			int template = prAppData.ActiveTemplate;
			// Example: ActiveTemplate 3 checks prTemplates[2], rb1Spalte, while 0 or 6 checks
			// rbDefault.
			if (template < 1 || template > prTemplates.Length)
			{
				template = 1;
			}
			// The buttons share one group box, so checking one unchecks the others.
			prTemplates[template - 1].Checked = true;
		}

		private void btnOk_Click(object sender, System.EventArgs e)
		{
			// The group lets at most one button be checked, so RenderLayout runs at most once; if
			// none is checked nothing is rendered, yet Yes is still returned.
			for (int i = 0; i < prTemplates.Length; i++)
			{
				if (prTemplates[i].Checked)
				{
					prFrm1000Kilder.RenderLayout(i + 1);
				}
			}
			this.DialogResult = DialogResult.Yes;
			this.Hide();
		}

		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			this.DialogResult = DialogResult.Cancel;
			this.Hide();
		}

		private void frmChooseTemplate_Load(object sender, System.EventArgs e)
		{
			SetXPDesign();
		}

		internal void UpdateUI()
		{
			grpTemplates.Text = frm1000Kilder.AppResources.getString("frmChooseTemplate_grpTemplates");
			rbDefault.Text = frm1000Kilder.AppResources.getString("frmChooseTemplate_rbDefault");
			rb5Spalter.Text = frm1000Kilder.AppResources.getString("frmChooseTemplate_rb5Spalter");
			rb1Spalte.Text = frm1000Kilder.AppResources.getString("frmChooseTemplate_rb1Spalte");
			rb3Spalter.Text = frm1000Kilder.AppResources.getString("frmChooseTemplate_rb3Spalter");
			rbOverskrifter.Text = frm1000Kilder.AppResources.getString("frmChooseTemplate_rbOverskrifter");
			btnOk.Text = frm1000Kilder.AppResources.getString("frmChooseTemplate_btnOk");
			btnCancel.Text = frm1000Kilder.AppResources.getString("frmChooseTemplate_btnCancel");
		}
	}
}
