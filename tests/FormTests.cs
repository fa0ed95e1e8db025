/*
 * Drives frmMain through its private controls, which are read by reflection, and clicks them as a
 * user would. A WinForms timer answers dialogs and message boxes while a modal call or Main blocks
 * the test thread. Each test clears the stored first start so the trial begins today, and Dispose
 * restores the earlier value and hides the keyboard. Wake, Save and Load are checked against a
 * loopback UDP listener and a temporary file, and the trial rules are checked with first-start
 * dates set in the past.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using Microsoft.Win32;
using Microsoft.WindowsCE.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PocketWOL.Tests
{
	/// <summary>
	/// The jobs of frmMain, driven as a user would through its boxes, buttons and menus.
	/// Each test starts behind the trial check, at a first start; the key is put back after.
	/// </summary>
	public class FormTests : IDisposable
	{
		/// <summary>
		/// Holds the value found before the test, or null if there was none, for Dispose to write
		/// back.
		/// </summary>
		private object firstStart;
		private frmMain form;

		public FormTests()
		{
			this.firstStart = Key().GetValue("FirstStart");
			// With no first start stored, DaysLeft writes today's date, so a fresh trial shows 30
			// days, as the About test expects.
			SetFirstStart(null);
		}

		public void Dispose()
		{
			if (this.form != null)
			{
				this.form.Dispose();
			}
			new InputPanel().Enabled = false;
			SetFirstStart(this.firstStart);
		}

		private static RegistryKey Key()
		{
			return Registry.CurrentUser.CreateSubKey("Software\\PocketWOL");
		}

		// Writes the first start the program keeps, or takes it away (null).
		private static void SetFirstStart(object date)
		{
			using (RegistryKey key = Key())
			{
				if (date == null)
				{
					// Passing false lets the delete pass silently when the value is already
					// missing.
					key.DeleteValue("FirstStart", false);
				}
				else
				{
					key.SetValue("FirstStart", date);
				}
			}
		}

		private static string DaysAgo(int days)
		{
			// Uses the same invariant yyyy-MM-dd form that DaysLeft parses. DaysAgo(29) therefore
			// leaves 30 - 29 = 1 day of trial.
			return DateTime.Today.AddDays(-days).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
		}

		private void Start()
		{
			this.form = new frmMain();
			// Show is used without Application.Run, so the form lives on the test thread and its
			// controls can be set and clicked directly.
			this.form.Show();
		}

		private static void RunMain()
		{
			// Main is private, static and takes no arguments. The call blocks until the program
			// ends, so an Answer timer must already be running.
			typeof(frmMain).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
		}

		private static T Get<T>(object owner, string name)
		{
			// GetField returns null for an unknown name, which then fails with
			// NullReferenceException rather than a clear message.
			return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
		}

		private T Get<T>(string name)
		{
			return Get<T>(this.form, name);
		}

		private void Click(string name)
		{
			object control = Get<object>(name);
			// Menu items and buttons both have PerformClick but share no interface, so anything
			// that is not a MenuItem is cast to Button.
			if (control is MenuItem)
			{
				((MenuItem)control).PerformClick();
			}
			else
			{
				((Button)control).PerformClick();
			}
		}

		private void Add(string name, string mac)
		{
			Get<TextBox>("txtName").Text = name;
			Get<TextBox>("txtMAC").Text = mac;
			Click("cmdAdd");
		}

		// Hands each visible form to answer from a timer, while a modal dialog or Main blocks the test.
		private static Timer Answer(Action<Form> answer)
		{
			// This timer ticks through the message loop that ShowDialog or Application.Run pumps,
			// so the answer runs on the UI thread while the call is blocked. ToArray takes a
			// snapshot because answering may close forms.
			Timer timer = new Timer();
			timer.Interval = 100;
			timer.Tick += delegate
			{
				foreach (Form f in Application.OpenForms.Cast<Form>().Where(x => x.Visible).ToArray())
				{
					answer(f);
				}
			};
			timer.Start();
			// Callers wrap the timer in using, which stops it once the blocking call returns.
			return timer;
		}

		// Clicks the menu item and types path into the file dialog that it opens.
		private void Choose(string menu, string button, string path)
		{
			// The file dialog is found by its controls: an editable combo box takes the path, then
			// the button with the given caption is pressed, in that order and within the same
			// tick.
			using (Answer(delegate(Form f)
			{
				foreach (Control c in f.Controls)
				{
					if (c is ComboBox && ((ComboBox)c).DropDownStyle == ComboBoxStyle.DropDown)
					{
						c.Text = path;
					}
				}
				foreach (Control c in f.Controls)
				{
					if (c is Button && c.Text == button)
					{
						((Button)c).PerformClick();
					}
				}
			}))
			{
				Click(menu);
			}
		}

		[Fact]
		public void StartOpensTheWholeWindowAndExitEndsIt()
		{
			// shown stays null until the main form has been read once, so later ticks return
			// early. Appending to null gives the text alone.
			string menu = "", shown = null;
			using (Answer(delegate(Form f)
			{
				if (!(f is frmMain) || shown != null)
				{
					return;
				}
				foreach (MenuItem m in f.Menu.MenuItems)
				{
					menu += m.Text + " ";
				}
				foreach (ColumnHeader c in Get<ListView>(f, "lstPCs").Columns)
				{
					shown += c.Text + ",";
				}
				Button wake = Get<Button>(f, "cmdWake");
				shown += Get<TextBox>(f, "txtBroadcast").Text + ":" + Get<TextBox>(f, "txtPort").Text + " "
					+ Get<Button>(f, "cmdAdd").Text + " " + wake.Text + " " + (wake.Bottom <= f.ClientSize.Height);
				// Exit ends Main, which lets RunMain return.
				Get<MenuItem>(f, "mnuExit").PerformClick();
			}))
			{
				RunMain();
			}
			// A first start of today shows that Main ran the trial check.
			Assert.Equal(DaysAgo(0), Key().GetValue("FirstStart"));
			Assert.Equal("New Load Save Register About Exit ", menu);
			Assert.Equal("Name,MAC Address,Status,255.255.255.255:9 Add Wake True", shown);
		}

		[Fact]
		public void NewResetsTheBoxesAndEmptiesTheList()
		{
			Start();
			Add("Study", "00:11:22:aa:bb:cc");
			Get<TextBox>("txtBroadcast").Text = "127.0.0.1";
			Get<TextBox>("txtPort").Text = "7";
			Click("mnuNew");
			Assert.Equal("255.255.255.255", Get<TextBox>("txtBroadcast").Text);
			Assert.Equal("9", Get<TextBox>("txtPort").Text);
			Assert.Empty(Get<ListView>("lstPCs").Items);
		}

		[Fact]
		public void DeleteRemovesTheFirstSelectedRowOnly()
		{
			Start();
			ListView list = Get<ListView>("lstPCs");
			MenuItem delete = Get<MenuItem>("mnuDelete");
			Add("A", "000000000001");
			Add("B", "000000000002");
			Add("C", "000000000003");
			// With nothing selected, Delete leaves all three rows.
			Click("mnuDelete");
			Assert.Equal(3, list.Items.Count);
			// B and C are selected, but one Delete removes only B. C stays selected, so Delete
			// remains enabled until C is deselected.
			list.Items[1].Selected = true;
			list.Items[2].Selected = true;
			Assert.True(delete.Enabled);
			Click("mnuDelete");
			Assert.Equal("A C", list.Items[0].Text + " " + list.Items[1].Text);
			list.Items[1].Selected = false;
			Assert.False(delete.Enabled);
		}

		[Fact]
		public void KeyboardMovesWakeAndListAboveIt()
		{
			Start();
			Button wake = Get<Button>("cmdWake");
			ListView list = Get<ListView>("lstPCs");
			new InputPanel().Enabled = true;
			// With the keyboard up, the Wake button's bottom must be 183 and the list must end 5
			// pixels above it. With the keyboard down, Wake sits 5 pixels above the client bottom.
			Assert.Equal(268 - 80 - 5, wake.Bottom);
			Assert.Equal(wake.Top - 5, list.Bottom);
			new InputPanel().Enabled = false;
			Assert.Equal(this.form.ClientSize.Height - 5, wake.Bottom);
			Assert.Equal(wake.Top - 5, list.Bottom);
		}

		[Fact]
		public void AboutShowsVersionAndTrialAndPutsTheKeyboardBack()
		{
			Start();
			// The keyboard is up before About opens. Inside About it must read as off, and
			// afterwards it must be up again with the same layout as in the keyboard test.
			new InputPanel().Enabled = true;
			string shown = null;
			using (Answer(delegate(Form f)
			{
				if (f is frmAbout)
				{
					shown = Get<Label>(f, "lblVersion").Text + "|" + Get<Label>(f, "lblCopyright").Text + "|"
						+ Get<Label>(f, "lblRegistered").Text + "|" + Get<PictureBox>(f, "picIcon").Image.Size
						+ Get<PictureBox>(f, "picBanner").Image.Size + new InputPanel().Enabled;
					f.Close();
				}
			}))
			{
				Click("mnuAbout");
			}
			// The 30 days follow from the constructor's cleared first start: 30 - 0 = 30.
			Assert.Equal("Version 1.0|Copyright © 2006 by Daltania Peldaro.|This version is not registered an will expire in 30 days."
				+ "|{Width=48, Height=48}{Width=176, Height=48}False", shown);
			Assert.True(new InputPanel().Enabled);
			Assert.Equal(268 - 80 - 5, Get<Button>("cmdWake").Bottom);
			Assert.Equal(Get<Button>("cmdWake").Top - 5, Get<ListView>("lstPCs").Bottom);
		}

		[Fact]
		public void AddStripsTheSeparatorsAndClearsTheBoxes()
		{
			Start();
			Add("Study", "00:11:22:aa:bb:cc");
			Add("Den", "00-11-22-AA-BB-CC");
			ListView list = Get<ListView>("lstPCs");
			// Both ':' and '-' separators are removed and the letter case is kept. A new row has
			// an empty status and is checked.
			Assert.Equal("Study 001122aabbcc  True", list.Items[0].Text + " " + list.Items[0].SubItems[1].Text + " " + list.Items[0].SubItems[2].Text + " " + list.Items[0].Checked);
			Assert.Equal("001122AABBCC", list.Items[1].SubItems[1].Text);
			Assert.Equal("", Get<TextBox>("txtName").Text + Get<TextBox>("txtMAC").Text);
		}

		[Fact]
		public void WakeSendsOneMagicPacketPerCheckedRow()
		{
			// Binding to port 0 lets the system pick a free port, which is then typed into
			// txtPort. The 2000 ms timeout turns a missing packet into a failure instead of a
			// hang.
			using (UdpClient listener = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
			{
				listener.Client.ReceiveTimeout = 2000;
				Start();
				Add("A", "00:11:22:33:44:55");
				Add("B", "66:77:88:99:aa:bb");
				Add("C", "cc:dd:ee:ff:00:11");
				ListView list = Get<ListView>("lstPCs");
				// Row B is unchecked and pre-marked Sent. The expected "Sent||Sent" shows that
				// Wake blanks B's status and marks A and C.
				list.Items[1].Checked = false;
				list.Items[1].SubItems[2].Text = "Sent";
				Get<TextBox>("txtBroadcast").Text = "127.0.0.1";
				Get<TextBox>("txtPort").Text = ((IPEndPoint)listener.Client.LocalEndPoint).Port.ToString();
				Click("cmdWake");
				IPEndPoint from = null;
				Assert.Equal(Magic(0x00, 0x11, 0x22, 0x33, 0x44, 0x55), listener.Receive(ref from));
				Assert.Equal(Magic(0xcc, 0xdd, 0xee, 0xff, 0x00, 0x11), listener.Receive(ref from));
				// A third receive must time out, which proves no packet was sent for B.
				listener.Client.ReceiveTimeout = 300;
				Assert.Throws<SocketException>(delegate { listener.Receive(ref from); });
				Assert.Equal("Sent||Sent", list.Items[0].SubItems[2].Text + "|" + list.Items[1].SubItems[2].Text + "|" + list.Items[2].SubItems[2].Text);
			}
		}

		/// <summary>
		/// Builds six 0xff bytes followed by the MAC 16 times, 6 + 96 = 102 bytes, which is the
		/// layout compared against each received packet.
		/// </summary>
		private static byte[] Magic(params byte[] mac)
		{
			List<byte> packet = new List<byte>(new byte[] { 0xff, 0xff, 0xff, 0xff, 0xff, 0xff });
			for (int i = 0; i < 16; i++)
			{
				packet.AddRange(mac);
			}
			return packet.ToArray();
		}

		[Fact]
		public void SaveNewLoadGivesBackTheList()
		{
			// A fresh GUID name keeps runs from clashing, and the file is deleted after loading.
			string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".pwol");
			Start();
			Add("Study", "00:11:22:aa:bb:cc");
			Add("Den", "00-11-22-33-44-55");
			ListView list = Get<ListView>("lstPCs");
			list.Items[1].Checked = false;
			Get<TextBox>("txtBroadcast").Text = "127.0.0.1";
			Get<TextBox>("txtPort").Text = "7";
			Choose("mnuSave", "Save", path);
			XmlDocument saved = new XmlDocument();
			saved.Load(path);
			// One settings element carries the broadcast, the port and version 1.0, then one item
			// per row holds the stripped MAC and the checked state as True or False.
			Assert.Equal("<root><settings broadcast=\"127.0.0.1\" port=\"7\" version=\"1.0\" />"
				+ "<item Name=\"Study\" MAC=\"001122aabbcc\" checked=\"True\" /><item Name=\"Den\" MAC=\"001122334455\" checked=\"False\" /></root>",
				saved.DocumentElement.OuterXml);
			// New empties the list first, so any rows after loading can only come from the file.
			Click("mnuNew");
			Choose("mnuLoad", "Open", path);
			File.Delete(path);
			Assert.Equal("127.0.0.1:7", Get<TextBox>("txtBroadcast").Text + ":" + Get<TextBox>("txtPort").Text);
			Assert.Equal(2, list.Items.Count);
			Assert.Equal("Study 001122aabbcc True", list.Items[0].Text + " " + list.Items[0].SubItems[1].Text + " " + list.Items[0].Checked);
			Assert.Equal("Den 001122334455 False", list.Items[1].Text + " " + list.Items[1].SubItems[1].Text + " " + list.Items[1].Checked);
		}

		[Fact]
		public void LoadOfAnotherVersionFillsOnlyTheBoxes()
		{
			string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".pwol");
			// A file with version 2.0 still sets broadcast and port. No item is added, and even
			// the Den row already in the list is gone.
			File.WriteAllText(path, "<?xml version=\"1.0\"?><root><settings broadcast=\"127.0.0.1\" port=\"7\" version=\"2.0\" />"
				+ "<item Name=\"Study\" MAC=\"001122aabbcc\" checked=\"True\" /></root>");
			Start();
			Add("Den", "00-11-22-33-44-55");
			Choose("mnuLoad", "Open", path);
			File.Delete(path);
			Assert.Equal("127.0.0.1:7", Get<TextBox>("txtBroadcast").Text + ":" + Get<TextBox>("txtPort").Text);
			Assert.Empty(Get<ListView>("lstPCs").Items);
		}

		[Fact]
		public void RegisterRefusesCodesAndKeepsTheEntry()
		{
			Start();
			List<string> said = new List<string>();
			int tries = 0;
			// tries counts submitted codes and said counts messages. The register form is answered
			// again only after each submission has had its message. The first try is empty, the
			// second uses a code the check refuses, and the third pass closes the form.
			using (Answer(delegate(Form f)
			{
				if (f.GetType().Name == "MessageBoxForm")
				{
					// msgbox_text is a private field of the message box form, read here by
					// reflection.
					said.Add(Get<string>(f, "msgbox_text"));
					f.Close();
				}
				else if (f is frmRegister && said.Count == tries)
				{
					if (tries == 2)
					{
						f.Close();
						return;
					}
					Get<TextBox>(f, "txtCode").Text = tries == 0 ? "" : "QX7-31-PWOL";
					tries++;
					// BeginInvoke posts the click to run after this tick returns. The message box
					// it opens is then met by a later tick rather than nested inside this one.
					f.BeginInvoke(new MethodInvoker(Get<Button>(f, "cmdRegister").PerformClick));
				}
			}))
			{
				Click("mnuRegister");
			}
			Assert.Equal(new string[] { "The registration code is not valid.", "The registration code is not valid." }, said);
			// After two refusals, the Register item is still in the main menu.
			Assert.Contains(Get<MenuItem>("mnuRegister"), this.form.Menu.MenuItems.Cast<MenuItem>());
		}

		[Fact]
		public void TrialLastsThirtyDaysFromTheFirstStart()
		{
			// 29 days ago leaves 1 day, so HandleRegistration returns true without showing the
			// form. 30 days ago leaves 0, which reads as expired.
			SetFirstStart(DaysAgo(29));
			Assert.True(new frmRegister().HandleRegistration());
			Assert.Equal("This version is not registered an will expire in 1 days.", new frmRegister().GetRegStatus());
			SetFirstStart(DaysAgo(30));
			Assert.Equal("This version is not registered and the trial has expired.", new frmRegister().GetRegStatus());
		}

		[Fact]
		public void ExpiredTrialOpensRegisterThenEndsTheProgram()
		{
			// 31 days ago leaves -1, so Main must show the register form. After that form is
			// closed, any other visible form counts as the main window having been shown.
			SetFirstStart(DaysAgo(31));
			string status = null;
			bool mainShown = false;
			using (Answer(delegate(Form f)
			{
				if (f is frmRegister)
				{
					status = Get<Label>(f, "lblStatus").Text;
					f.Close();
				}
				else if (status != null)
				{
					mainShown = true;
					f.Close();
				}
			}))
			{
				// Under Mono, Application.Exit inside the main form's Load ends Application.Run
				// with a NullReferenceException from its menu code.
				Record.Exception(RunMain);
			}
			Application.DoEvents();
			Assert.Equal("This version is not registered and the trial has expired.", status);
			Assert.False(mainShown);
		}
	}
}
