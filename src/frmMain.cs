/*
 * Fills the main window with a web view opening the first argument, else localhost.
 */
using System;
using Eto.Forms;

namespace Launcher.Mac
{
	class frmMain : Form
	{
		public frmMain (string[] args)
		{
			Content = new WebView
			{
				Style = "EnableShortcuts",
				Url = new Uri(args.Length > 0 ? args[0] : "http://localhost")
			};
		}
	}
}
