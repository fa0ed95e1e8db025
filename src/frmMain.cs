/*
 * Keeps a checkable list of PCs, each row holding a name, a MAC passed through ParseMAC and a
 * status. Wake walks the checked rows and hands each MAC, with the broadcast and port text, to
 * WOLClass.Wake, updating the status column as it goes. Load and Save keep the list and both
 * settings in an XML file. The form's Load handler runs the frmRegister check first, and input
 * panel changes move the Wake button and resize the list.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.WindowsCE.Forms;
using System.Xml;
using System.Text;
using System.Threading;
using System.Globalization;
using WOL;


namespace PocketWOL
{
	/// <summary>
	/// Summary description for frmMain.
	/// </summary>
	public class frmMain : System.Windows.Forms.Form
	{
		private System.Windows.Forms.ListView lstPCs;
		private System.Windows.Forms.ColumnHeader clhName;
		private System.Windows.Forms.ColumnHeader clhStatus;
		private System.Windows.Forms.MainMenu mnuMain;
		private Microsoft.WindowsCE.Forms.InputPanel SIP;
		private System.Windows.Forms.Label lblMAC;
		private System.Windows.Forms.TextBox txtMAC;
		private System.Windows.Forms.Label lblName;
		private System.Windows.Forms.TextBox txtName;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.Button cmdAdd;
		private System.Windows.Forms.Label lblBroadcast;
		private System.Windows.Forms.Label lblPort;
		private System.Windows.Forms.TextBox txtBroadcast;
		private System.Windows.Forms.TextBox txtPort;
		private System.Windows.Forms.Button cmdWake;
		private System.Windows.Forms.MenuItem mnuNew;
		private System.Windows.Forms.MenuItem mnuLoad;
		private System.Windows.Forms.MenuItem mnuSave;
		private System.Windows.Forms.MenuItem mnuExit;
		private System.Windows.Forms.ContextMenu mnuContext;
		private System.Windows.Forms.MenuItem mnuDelete;
		private System.Windows.Forms.OpenFileDialog ofdOpen;
		private System.Windows.Forms.SaveFileDialog sfdSave;
		private System.Windows.Forms.MenuItem mnuAbout;
		private System.Windows.Forms.MenuItem mnuRegister;
		private System.Windows.Forms.ColumnHeader clhMAC;

		public frmMain()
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
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(frmMain));
			this.lstPCs = new System.Windows.Forms.ListView();
			this.clhName = new System.Windows.Forms.ColumnHeader();
			this.clhMAC = new System.Windows.Forms.ColumnHeader();
			this.clhStatus = new System.Windows.Forms.ColumnHeader();
			this.mnuContext = new System.Windows.Forms.ContextMenu();
			this.mnuDelete = new System.Windows.Forms.MenuItem();
			this.mnuMain = new System.Windows.Forms.MainMenu();
			this.mnuNew = new System.Windows.Forms.MenuItem();
			this.mnuLoad = new System.Windows.Forms.MenuItem();
			this.mnuSave = new System.Windows.Forms.MenuItem();
			this.mnuAbout = new System.Windows.Forms.MenuItem();
			this.mnuExit = new System.Windows.Forms.MenuItem();
			this.SIP = new Microsoft.WindowsCE.Forms.InputPanel();
			this.lblMAC = new System.Windows.Forms.Label();
			this.txtMAC = new System.Windows.Forms.TextBox();
			this.lblName = new System.Windows.Forms.Label();
			this.txtName = new System.Windows.Forms.TextBox();
			this.panel1 = new System.Windows.Forms.Panel();
			this.cmdAdd = new System.Windows.Forms.Button();
			this.lblBroadcast = new System.Windows.Forms.Label();
			this.lblPort = new System.Windows.Forms.Label();
			this.txtBroadcast = new System.Windows.Forms.TextBox();
			this.txtPort = new System.Windows.Forms.TextBox();
			this.cmdWake = new System.Windows.Forms.Button();
			this.ofdOpen = new System.Windows.Forms.OpenFileDialog();
			this.sfdSave = new System.Windows.Forms.SaveFileDialog();
			this.mnuRegister = new System.Windows.Forms.MenuItem();
			// 
			// mnuRegister
			// 
			this.mnuRegister.Text = "Register";
			this.mnuRegister.Click += new System.EventHandler(this.mnuRegister_Click);
			// 
			// lstPCs
			// 
			this.lstPCs.CheckBoxes = true;
			this.lstPCs.Columns.Add(this.clhName);
			this.lstPCs.Columns.Add(this.clhMAC);
			this.lstPCs.Columns.Add(this.clhStatus);
			this.lstPCs.ContextMenu = this.mnuContext;
			this.lstPCs.FullRowSelect = true;
			this.lstPCs.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this.lstPCs.Location = new System.Drawing.Point(5, 90);
			this.lstPCs.Size = new System.Drawing.Size(230, 150);
			this.lstPCs.View = System.Windows.Forms.View.Details;
			this.lstPCs.SelectedIndexChanged += new System.EventHandler(this.lstPCs_SelectedIndexChanged);
			// 
			// clhName
			// 
			this.clhName.Text = "Name";
			this.clhName.Width = 84;
			// 
			// clhMAC
			// 
			this.clhMAC.Text = "MAC Address";
			this.clhMAC.Width = 84;
			// 
			// clhStatus
			// 
			this.clhStatus.Text = "Status";
			this.clhStatus.Width = 60;
			// 
			// mnuContext
			// 
			this.mnuContext.MenuItems.Add(this.mnuDelete);
			// 
			// mnuDelete
			// 
			this.mnuDelete.Text = "Delete";
			this.mnuDelete.Click += new System.EventHandler(this.mnuDelete_Click);
			// 
			// mnuMain
			// 
			this.mnuMain.MenuItems.Add(this.mnuNew);
			this.mnuMain.MenuItems.Add(this.mnuLoad);
			this.mnuMain.MenuItems.Add(this.mnuSave);
			this.mnuMain.MenuItems.Add(this.mnuRegister);
			this.mnuMain.MenuItems.Add(this.mnuAbout);
			this.mnuMain.MenuItems.Add(this.mnuExit);
			// 
			// mnuNew
			// 
			this.mnuNew.Text = "New";
			this.mnuNew.Click += new System.EventHandler(this.mnuNew_Click);
			// 
			// mnuLoad
			// 
			this.mnuLoad.Text = "Load";
			this.mnuLoad.Click += new System.EventHandler(this.mnuLoad_Click);
			// 
			// mnuSave
			// 
			this.mnuSave.Text = "Save";
			this.mnuSave.Click += new System.EventHandler(this.mnuSave_Click);
			// 
			// mnuAbout
			// 
			this.mnuAbout.Text = "About";
			this.mnuAbout.Click += new System.EventHandler(this.mnuAbout_Click);
			// 
			// mnuExit
			// 
			this.mnuExit.Text = "Exit";
			this.mnuExit.Click += new System.EventHandler(this.mnuExit_Click);
			// 
			// SIP
			// 
			this.SIP.EnabledChanged += new System.EventHandler(this.SIP_EnabledChanged);
			// 
			// lblMAC
			// 
			this.lblMAC.Location = new System.Drawing.Point(5, 30);
			this.lblMAC.Size = new System.Drawing.Size(80, 16);
			this.lblMAC.Text = "MAC address:";
			// 
			// txtMAC
			// 
			this.txtMAC.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular);
			this.txtMAC.Location = new System.Drawing.Point(85, 30);
			this.txtMAC.Size = new System.Drawing.Size(110, 21);
			this.txtMAC.Text = "";
			// 
			// lblName
			// 
			this.lblName.Location = new System.Drawing.Point(45, 5);
			this.lblName.Size = new System.Drawing.Size(40, 16);
			this.lblName.Text = "Name:";
			// 
			// txtName
			// 
			this.txtName.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular);
			this.txtName.Location = new System.Drawing.Point(85, 5);
			this.txtName.Size = new System.Drawing.Size(110, 21);
			this.txtName.Text = "";
			// 
			// panel1
			// 
			this.panel1.BackColor = System.Drawing.Color.Navy;
			this.panel1.Location = new System.Drawing.Point(5, 56);
			this.panel1.Size = new System.Drawing.Size(230, 2);
			// 
			// cmdAdd
			// 
			this.cmdAdd.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular);
			this.cmdAdd.Location = new System.Drawing.Point(200, 30);
			this.cmdAdd.Size = new System.Drawing.Size(35, 20);
			this.cmdAdd.Text = "Add";
			this.cmdAdd.Click += new System.EventHandler(this.cmdAdd_Click);
			// 
			// lblBroadcast
			// 
			this.lblBroadcast.Location = new System.Drawing.Point(5, 64);
			this.lblBroadcast.Size = new System.Drawing.Size(64, 16);
			this.lblBroadcast.Text = "Broadcast:";
			// 
			// lblPort
			// 
			this.lblPort.Location = new System.Drawing.Point(160, 64);
			this.lblPort.Size = new System.Drawing.Size(30, 16);
			this.lblPort.Text = "Port:";
			// 
			// txtBroadcast
			// 
			this.txtBroadcast.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular);
			this.txtBroadcast.Location = new System.Drawing.Point(64, 64);
			this.txtBroadcast.Size = new System.Drawing.Size(88, 21);
			this.txtBroadcast.Text = "255.255.255.255";
			// 
			// txtPort
			// 
			this.txtPort.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular);
			this.txtPort.Location = new System.Drawing.Point(195, 64);
			this.txtPort.Size = new System.Drawing.Size(40, 21);
			this.txtPort.Text = "9";
			// 
			// cmdWake
			// 
			this.cmdWake.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular);
			this.cmdWake.Location = new System.Drawing.Point(80, 245);
			this.cmdWake.Text = "Wake";
			this.cmdWake.Click += new System.EventHandler(this.cmdWake_Click);
			// 
			// ofdOpen
			// 
			this.ofdOpen.Filter = "Pocket WOL Files|*.pwol";
			// 
			// sfdSave
			// 
			this.sfdSave.FileName = "macs1";
			this.sfdSave.Filter = "Pocket WOL Files|*.pwol";
			// 
			// frmMain
			// 
			this.ClientSize = new System.Drawing.Size(240, 268);
			this.Controls.Add(this.cmdWake);
			this.Controls.Add(this.txtPort);
			this.Controls.Add(this.txtBroadcast);
			this.Controls.Add(this.lblPort);
			this.Controls.Add(this.lblBroadcast);
			this.Controls.Add(this.cmdAdd);
			this.Controls.Add(this.panel1);
			this.Controls.Add(this.txtName);
			this.Controls.Add(this.lblName);
			this.Controls.Add(this.txtMAC);
			this.Controls.Add(this.lblMAC);
			this.Controls.Add(this.lstPCs);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Menu = this.mnuMain;
			this.Text = "PocketWOL";
			this.Load += new System.EventHandler(this.frmMain_Load);

		}
		#endregion

		/// <summary>
		/// The main entry point for the application.
		/// </summary>

		static void Main() 
		{
			Application.Run(new frmMain());
		}

		/// <summary>
		/// With the panel up, VisibleDesktop.Height is the space left above it; the button goes 5
		/// px above that edge and the list is stretched to stop 5 px above the button. For example,
		/// a visible height of 188 and button height 20 give Top 163 and list height 163 - 5 - 90 =
		/// 68.
		/// </summary>
		private void SIP_EnabledChanged(object sender, System.EventArgs e)
		{
			// position the buttons above the sip panel
			if (this.SIP.Enabled)
			{
				this.cmdWake.Top = this.SIP.VisibleDesktop.Height -(5 + this.cmdWake.Height);
			}
			else
			{
				this.cmdWake.Top = this.ClientRectangle.Bottom- (5 + this.cmdWake.Height);
			}
			this.lstPCs.Height = this.cmdWake.Top-5 - this.lstPCs.Top;
		}
		/// <summary>
		/// Tokens is given ':' and '-' as separators and the pieces are joined with nothing between
		/// them; no length or hex check is done here.
		/// </summary>
		private string ParseMAC(string MAC)
		{
			// look through the passed in string and strip out the separator chars
			// of a MAC address
			string sRet = "";
			Tokens MACtok = new Tokens( MAC, ":-".ToCharArray()); 
			foreach(string s in MACtok)
			{
				sRet += s;
			}
			
			return sRet;
		}

		/// <summary>
		/// Sub-item 1 holds the MAC and sub-item 2 the status; cmdWake_Click and mnuSave_Click
		/// index on this layout, so changing the order breaks both. The MAC is stored after
		/// ParseMAC, so saved files hold that form.
		/// </summary>
		private ListViewItem CreateItem(string Name, string MAC, string Status,  bool Checked)
		{
			ListViewItem objItem = new ListViewItem(Name);
			objItem.Checked=Checked;
			objItem.SubItems.Add(ParseMAC(MAC));
			objItem.SubItems.Add(Status);
			return objItem;
		}

		/// <summary>
		/// New rows start checked with an empty status; the name and MAC are not checked for being
		/// empty.
		/// </summary>
		private void cmdAdd_Click(object sender, System.EventArgs e)
		{
			this.lstPCs.Items.Add(CreateItem(this.txtName.Text,this.txtMAC.Text,"", true) );
			this.txtName.Text = "";
			this.txtMAC.Text = "";
		
		}

		/// <summary>
		/// Three passes: every status is cleared, checked rows are marked Pending, then each
		/// checked row is sent in list order.
		/// </summary>
		private void cmdWake_Click(object sender, System.EventArgs e)
		{
			WOLClass Wolly = new WOLClass();
			// clear existing satus
			for (int i =0; i <this.lstPCs.Items.Count ; i++)
			{
				this.lstPCs.Items[i].SubItems[2].Text="";
			}
			// mark all to be processed
			for (int i =0; i < this.lstPCs.Items.Count; i++)
			{
				if (this.lstPCs.Items[i].Checked == true)
				{
					this.lstPCs.Items[i].SubItems[2].Text="Pending";
				}
			}
			Thread.Sleep(50); // show pending

			// send the packets
			for (int i =0; i < this.lstPCs.Items.Count; i++)
			{
				if (this.lstPCs.Items[i].Checked == true)
				{
					this.lstPCs.Items[i].SubItems[2].Text="Sending";
					Thread.Sleep(50);
					// Broadcast and port are the raw text box values, read again for each row. If
					// Wake throws, this row stays at Sending and later rows are not sent.
					Wolly.Wake(this.lstPCs.Items[i].SubItems[1].Text,this.txtBroadcast.Text,this.txtPort.Text);
					this.lstPCs.Items[i].SubItems[2].Text="Sent";
				}
			}
		
		}

		/// <summary>
		/// Resets both settings to the designer defaults and empties the list; the name and MAC
		/// boxes keep their text.
		/// </summary>
		private void mnuNew_Click(object sender, System.EventArgs e)
		{
			// Start a new file
			this.txtBroadcast.Text = "255.255.255.255";
			this.txtPort.Text = "9";
			this.lstPCs.Items.Clear();

		}

		private void mnuExit_Click(object sender, System.EventArgs e)
		{
			Application.Exit();
		}

		private void mnuLoad_Click(object sender, System.EventArgs e)
		{	
			string fileVer=null;
			if (this.ofdOpen.ShowDialog()== DialogResult.OK)
			{
				// The list is cleared before parsing, so a file that fails part way leaves only
				// the rows read so far; the exception still propagates after finally closes the
				// reader.
				this.lstPCs.Items.Clear();
				// Expects the layout mnuSave_Click writes: the declaration, root, a settings
				// element whose attributes are read before ReadStartElement consumes it, then item
				// elements until the end tag of root stops the loop.
				XmlTextReader reader = new XmlTextReader(this.ofdOpen.FileName);
				try
				{
					reader.Read();
					reader.ReadStartElement("root");
					this.txtBroadcast.Text = reader.GetAttribute("broadcast");
					this.txtPort.Text = reader.GetAttribute("port");
					fileVer = reader.GetAttribute("version");
					reader.ReadStartElement("settings");
					// A missing version attribute makes Double.Parse throw; any version other than
					// 1 loads the settings but no items.
					if (Double.Parse(fileVer, CultureInfo.InvariantCulture) == 1)
					{
						while (!reader.EOF && reader.NodeType  != System.Xml.XmlNodeType.EndElement ) 
						{
							// bool.Parse accepts the True/False text that Checked.ToString()
							// writes; the MAC goes through ParseMAC again.
							this.lstPCs.Items.Add(CreateItem(reader.GetAttribute("Name"),reader.GetAttribute("MAC"),"",bool.Parse(reader.GetAttribute("checked"))));
							reader.ReadStartElement("item");
						}
					}
				}
				finally
				{
					if (reader!=null)reader.Close();
				}
			}

		}

		private void mnuSave_Click(object sender, System.EventArgs e)
		{
			if(this.sfdSave.ShowDialog() == DialogResult.OK)
			{
				// WriteStartDocument(true) adds a standalone declaration; the version written
				// below is the value mnuLoad_Click requires before it reads items back.
				XmlTextWriter writer= new XmlTextWriter(this.sfdSave.FileName, Encoding.UTF8);
				writer.WriteStartDocument(true);
				writer.WriteStartElement("root");
				writer.WriteStartElement("settings");
				writer.WriteAttributeString("broadcast",this.txtBroadcast.Text);
				writer.WriteAttributeString("port", this.txtPort.Text);
				writer.WriteAttributeString("version","1.0");
				writer.WriteEndElement(); // settings
				for (int i=0;i< this.lstPCs.Items.Count;i++)
				{
					writer.WriteStartElement("item");
					writer.WriteAttributeString("Name",this.lstPCs.Items[i].Text);
					writer.WriteAttributeString("MAC",this.lstPCs.Items[i].SubItems[1].Text);
					writer.WriteAttributeString("checked",this.lstPCs.Items[i].Checked.ToString());
					writer.WriteEndElement(); // item
				}
				writer.WriteEndElement(); // root
				writer.Close();
			}

		}

		private void mnuDelete_Click(object sender, System.EventArgs e)
		{
			if (this.lstPCs.SelectedIndices.Count > 0)
			{
				// Only the first selected row is removed.
				this.lstPCs.Items.Remove(this.lstPCs.Items[this.lstPCs.SelectedIndices[0]]);
			}
		}

		private void lstPCs_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if (this.lstPCs.SelectedIndices.Count==0)
			{
				this.mnuDelete.Enabled = false;
			}
			else
			{
				this.mnuDelete.Enabled = true;
			}
		}

		private void mnuAbout_Click(object sender, System.EventArgs e)
		{
			frmAbout aboutFrm = new frmAbout();
			// save the SIP state
			bool sip = this.SIP.Enabled;
			aboutFrm.ShowDialog();
			this.SIP.Enabled = sip;
			}

		private void frmMain_Load(object sender, System.EventArgs e)
		{
			frmRegister rgRegister = new frmRegister();
			// If HandleRegistration returns false the application exits; the isTrial check below
			// still runs in this call.
			if (!rgRegister.HandleRegistration())
			{
				Application.Exit();
			}
			if (!rgRegister.isTrial())
			{
				this.mnuMain.MenuItems.Remove(this.mnuRegister);
			}
		}

		private void mnuRegister_Click(object sender, System.EventArgs e)
		{
			frmRegister rgRegister = new frmRegister();
			// The Register menu is removed only once HandleMenuRegistration reports success.
			if (rgRegister.HandleMenuRegistration())
			{
				this.mnuMain.MenuItems.Remove(this.mnuRegister);
			}
	
		}


	}


}
