// Stand-in for Microsoft.WindowsCE.Forms.InputPanel, the Pocket PC's on-screen keyboard,
// a device that this host does not have. It keeps the keyboard's on/off state and the
// visible desktop that it leaves, and nothing more.
using System;
using System.Drawing;

namespace Microsoft.WindowsCE.Forms
{
	/// <summary>
	/// The input panel. A device has one keyboard, so every InputPanel shares one state.
	/// </summary>
	public class InputPanel
	{
		// the Pocket PC's visible desktop, and the height the keyboard takes from it
		private const int DesktopWidth = 240;
		private const int DesktopHeight = 268;
		private const int PanelHeight = 80;

		private static bool enabled;
		private static EventHandler enabledChanged;

		public InputPanel()
		{
		}

		public event EventHandler EnabledChanged
		{
			add { enabledChanged += value; }
			remove { enabledChanged -= value; }
		}

		public bool Enabled
		{
			get { return enabled; }
			set
			{
				if (enabled == value)
				{
					return;
				}
				enabled = value;
				if (enabledChanged != null)
				{
					enabledChanged(this, EventArgs.Empty);
				}
			}
		}

		public Rectangle VisibleDesktop
		{
			get { return new Rectangle(0, 0, DesktopWidth, DesktopHeight - (enabled ? PanelHeight : 0)); }
		}
	}
}
