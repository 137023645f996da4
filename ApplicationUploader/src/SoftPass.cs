/*
 * Modal prompt for a device password of up to 8 characters; Enter or OK closes it with
 * DialogResult.OK, and GetPassword returns the typed text.
 */
using System;
using System.Windows.Forms;

namespace ApplicationUploader
{
	/// <summary>
	/// Asks for the password of a protected device.
	/// </summary>
	public class SoftPass : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label labelPassword;
		private System.Windows.Forms.TextBox textBoxPassword;
		private System.Windows.Forms.Button buttonOK;

		private void InitializeComponent()
		{
			this.labelPassword = new System.Windows.Forms.Label();
			this.textBoxPassword = new System.Windows.Forms.TextBox();
			this.buttonOK = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// labelPassword
			// 
			this.labelPassword.Location = new System.Drawing.Point(12, 9);
			this.labelPassword.Name = "labelPassword";
			this.labelPassword.Size = new System.Drawing.Size(240, 20);
			this.labelPassword.Text = "Device password:";
			// 
			// textBoxPassword
			// 
			this.textBoxPassword.Location = new System.Drawing.Point(12, 32);
			this.textBoxPassword.MaxLength = 8;
			this.textBoxPassword.Name = "textBoxPassword";
			this.textBoxPassword.Size = new System.Drawing.Size(240, 20);
			this.textBoxPassword.TabIndex = 0;
			// 
			// buttonOK
			// 
			this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.buttonOK.Location = new System.Drawing.Point(177, 62);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.Size = new System.Drawing.Size(75, 25);
			this.buttonOK.TabIndex = 1;
			this.buttonOK.Text = "OK";
			this.buttonOK.UseVisualStyleBackColor = true;
			// 
			// SoftPass
			// 
			this.AcceptButton = this.buttonOK;
			this.ClientSize = new System.Drawing.Size(264, 97);
			this.Controls.Add(this.labelPassword);
			this.Controls.Add(this.textBoxPassword);
			this.Controls.Add(this.buttonOK);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Name = "SoftPass";
			this.ShowIcon = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Password";
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		public SoftPass()
		{
			InitializeComponent();
			// Characters are masked with '*' unless the configuration asks to show them.
			if( ! Communication.Configuration.Current.ShowPassSigns )
				textBoxPassword.PasswordChar = '*';
		}

		public string GetPassword()
		{
			return textBoxPassword.Text;
		}
	}
}
