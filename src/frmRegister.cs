/*
 * Keeps the trial and registration state under the current user's registry key. A stored code
 * counts only while RegistrationCheck accepts it, and a first-start date, written the first time
 * it is needed, begins a 30-day trial. HandleRegistration lets the program continue while it is
 * registered or days are left; otherwise it shows this form modally and reads the registry again
 * afterwards. The status label is filled on Load from GetRegStatus.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using Microsoft.Win32;


namespace PocketWOL
{
	/// <summary>
	/// Registration, and the 30-day trial.
	/// </summary>
	public class frmRegister : System.Windows.Forms.Form
	{
		private const string RegKey = "Software\\PocketWOL";
		private const string DateFormat = "yyyy-MM-dd";
		private const int TrialDays = 30;

		private System.Windows.Forms.Label lblStatus;
		private System.Windows.Forms.Label lblCode;
		private System.Windows.Forms.TextBox txtCode;
		private System.Windows.Forms.Button cmdRegister;

		public frmRegister()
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
			this.lblStatus = new System.Windows.Forms.Label();
			this.lblCode = new System.Windows.Forms.Label();
			this.txtCode = new System.Windows.Forms.TextBox();
			this.cmdRegister = new System.Windows.Forms.Button();
			// 
			// lblStatus
			// 
			this.lblStatus.Location = new System.Drawing.Point(8, 8);
			this.lblStatus.Size = new System.Drawing.Size(224, 32);
			this.lblStatus.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// lblCode
			// 
			this.lblCode.Location = new System.Drawing.Point(8, 48);
			this.lblCode.Size = new System.Drawing.Size(224, 16);
			this.lblCode.Text = "Registration code:";
			// 
			// txtCode
			// 
			this.txtCode.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular);
			this.txtCode.Location = new System.Drawing.Point(8, 68);
			this.txtCode.Size = new System.Drawing.Size(224, 21);
			this.txtCode.Text = "";
			// 
			// cmdRegister
			// 
			this.cmdRegister.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular);
			this.cmdRegister.Location = new System.Drawing.Point(80, 96);
			this.cmdRegister.Size = new System.Drawing.Size(80, 20);
			this.cmdRegister.Text = "Register";
			this.cmdRegister.Click += new System.EventHandler(this.cmdRegister_Click);
			// 
			// frmRegister
			// 
			this.ClientSize = new System.Drawing.Size(240, 124);
			this.Controls.Add(this.cmdRegister);
			this.Controls.Add(this.txtCode);
			this.Controls.Add(this.lblCode);
			this.Controls.Add(this.lblStatus);
			this.Text = "Register";
			this.Load += new System.EventHandler(this.frmRegister_Load);

		}
		#endregion

		private void frmRegister_Load(object sender, System.EventArgs e)
		{
			this.lblStatus.Text = GetRegStatus();
		}

		private void cmdRegister_Click(object sender, System.EventArgs e)
		{
			if (RegistrationCheck.IsValid(this.txtCode.Text))
			{
				// Only a code that passes the check is stored. Setting DialogResult closes the
				// modal form, so ShowDialog returns and the caller re-reads the key.
				RegistryKey key = Registry.CurrentUser.CreateSubKey(RegKey);
				key.SetValue("Code", this.txtCode.Text);
				key.Close();
				this.DialogResult = DialogResult.OK;
			}
			else
			{
				MessageBox.Show("The registration code is not valid.", "Register");
			}
		}

		private bool isRegistered()
		{
			// only a kept code that the check accepts registers the copy
			RegistryKey key = Registry.CurrentUser.CreateSubKey(RegKey);
			// GetValue gives null when no code was ever stored, which counts as unregistered.
			string code = (string)key.GetValue("Code");
			key.Close();
			return code != null && RegistrationCheck.IsValid(code);
		}

		private int DaysLeft()
		{
			// the first start is written when it is missing
			RegistryKey key = Registry.CurrentUser.CreateSubKey(RegKey);
			string first = (string)key.GetValue("FirstStart");
			if (first == null)
			{
				// A fixed format with the invariant culture keeps the stored date readable under
				// any locale. ParseExact below throws FormatException if the value holds other
				// text.
				first = DateTime.Today.ToString(DateFormat, CultureInfo.InvariantCulture);
				key.SetValue("FirstStart", first);
			}
			key.Close();
			DateTime start = DateTime.ParseExact(first, DateFormat, CultureInfo.InvariantCulture);
			// Example: a start 29 days ago gives 30 - 29 = 1 day left. A start 30 days ago gives
			// 0, which callers treat as expired, and older starts go negative.
			return TrialDays - (DateTime.Today - start).Days;
		}

		public bool isTrial()
		{
			return !isRegistered();
		}

		public bool HandleRegistration()
		{
			// Because of short-circuiting, a registered copy never reaches DaysLeft, so no first
			// start is written for it.
			if (isRegistered() || DaysLeft() > 0)
			{
				return true;
			}
			this.ShowDialog();
			return isRegistered();
		}

		public bool HandleMenuRegistration()
		{
			this.ShowDialog();
			return isRegistered();
		}

		public string GetRegStatus()
		{
			if (isRegistered())
			{
				return "This version is registered.";
			}
			int days = DaysLeft();
			if (days > 0)
			{
				return "This version is not registered an will expire in " + days + " days.";
			}
			return "This version is not registered and the trial has expired.";
		}
	}
}
