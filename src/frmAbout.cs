/*
 * Displays an about screen: the designer code places two resource images and three centred labels,
 * and the Load handler sets the version text, asks a new frmRegister for the registration status
 * text and turns the input panel off.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Microsoft.WindowsCE.Forms;


namespace PocketWOL
{
	/// <summary>
	/// Summary description for frmAbout.
	/// </summary>
	public class frmAbout : System.Windows.Forms.Form
	{
		private System.Windows.Forms.PictureBox picIcon;
		private System.Windows.Forms.PictureBox picBanner;
		private System.Windows.Forms.Label lblVersion;
		private System.Windows.Forms.Label lblCopyright;
		private System.Windows.Forms.MainMenu mnuMain;
		private Microsoft.WindowsCE.Forms.InputPanel SIP;
		private System.Windows.Forms.Label lblRegistered;

		public frmAbout()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(frmAbout));
			this.picIcon = new System.Windows.Forms.PictureBox();
			this.picBanner = new System.Windows.Forms.PictureBox();
			this.lblVersion = new System.Windows.Forms.Label();
			this.lblCopyright = new System.Windows.Forms.Label();
			this.lblRegistered = new System.Windows.Forms.Label();
			this.mnuMain = new System.Windows.Forms.MainMenu();
			this.SIP = new Microsoft.WindowsCE.Forms.InputPanel();
			// 
			// picIcon
			// 
			this.picIcon.Image = ((System.Drawing.Image)(resources.GetObject("picIcon.Image")));
			this.picIcon.Location = new System.Drawing.Point(8, 8);
			this.picIcon.Size = new System.Drawing.Size(48, 48);
			// 
			// picBanner
			// 
			this.picBanner.Image = ((System.Drawing.Image)(resources.GetObject("picBanner.Image")));
			this.picBanner.Location = new System.Drawing.Point(56, 8);
			this.picBanner.Size = new System.Drawing.Size(176, 48);
			// 
			// lblVersion
			// 
			this.lblVersion.Location = new System.Drawing.Point(8, 64);
			this.lblVersion.Size = new System.Drawing.Size(224, 16);
			this.lblVersion.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// lblCopyright
			// 
			this.lblCopyright.Location = new System.Drawing.Point(8, 88);
			this.lblCopyright.Size = new System.Drawing.Size(224, 20);
			this.lblCopyright.Text = "Copyright © 2006 by Daltania Peldaro.";
			this.lblCopyright.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// lblRegistered
			// 
			this.lblRegistered.Location = new System.Drawing.Point(8, 120);
			this.lblRegistered.Size = new System.Drawing.Size(224, 32);
			this.lblRegistered.Text = "This version is not registered an will expire in 30 days.";
			this.lblRegistered.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// frmAbout
			// 
			this.Controls.Add(this.lblRegistered);
			this.Controls.Add(this.lblCopyright);
			this.Controls.Add(this.lblVersion);
			this.Controls.Add(this.picBanner);
			this.Controls.Add(this.picIcon);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Menu = this.mnuMain;
			this.Text = "PocketWOL";
			this.Load += new System.EventHandler(this.frmAbout_Load);

		}
		#endregion

		private void frmAbout_Load(object sender, System.EventArgs e)
		{
			this.lblVersion.Text = "Version 1.0";
			frmRegister rgRegister = new frmRegister();
			// GetRegStatus replaces the designer's default registration text, which shows only
			// until Load runs.
			this.lblRegistered.Text = rgRegister.GetRegStatus();

			// frmMain saves its SIP state before showing this dialog and restores it after the
			// dialog closes.
			this.SIP.Enabled=false;
		}
	}
}
