/*
 * Starts the Eto macOS app with a web view whose navigations are intercepted: ordinary URLs are
 * allowed, while data: URLs are treated as downloads. For those, the user picks a folder, the file
 * name is recovered from a Base64 marker appended to the payload, and the decoded bytes are
 * written there.
 */
using System;
using MonoMac.AppKit;
using Eto.Mac.Forms;
using Eto.Forms;
using Eto.Mac.Forms.Controls;
using MonoMac.WebKit;
using MonoMac.Foundation;
using System.Text;
using System.IO;

namespace Launcher.Mac
{
	class MainClass
	{
		[STAThread]
		public static void Main (string[] args)
		{
			var platform = new Eto.Mac.Platform();
			platform.UseWebView();

			Eto.Style.Add<WebViewHandler>("EnableShortcuts", handler =>
            {
                var control = handler.Control;
                control.DecidePolicyForNavigation += WebView_DecidePolicyForNavigation;

            	control.CustomUserAgent = control.UserAgentForUrl(new NSUrl("http://localhost")) + " TalvoLia/MAC";
            });

            Eto.Style.Add<ApplicationHandler>(null, handler =>
            {
                handler.AllowClosingMainForm = true;
            });

			new Application(platform).Run(new frmMain(args));
		}

		static void WebView_DecidePolicyForNavigation (object sender, WebNavigationPolicyEventArgs e)
        {
            string url = e.Request.Url.AbsoluteString;

            // data: navigations are never passed to DecideUse below; only the folder panel handles
            // them.
            if (url.StartsWith("data:"))
            {
            	var openPanel = new NSOpenPanel();
	            openPanel.Message = "Select folder";
	            openPanel.Prompt  = "Select";
	            openPanel.CanChooseFiles = false;
	            openPanel.CanChooseDirectories = true;
            	openPanel.CanCreateDirectories = true;

	            openPanel.Begin(result =>
	            {
	                if(result == 1)
	                {
						const string MARKER = "TalvoLiaDownloadFileName";

						string key = Convert.ToBase64String(Encoding.ASCII.GetBytes(MARKER));
						key = key.Substring(0, key.Length - 3);

						// Everything from the encoded marker onward decodes to the marker followed
						// by the file name, so the marker text is cut off next.
						string paramValue = url.Substring(url.IndexOf(key));
						string fullName = Encoding.ASCII.GetString(Convert.FromBase64String(paramValue));
						fullName = fullName.Substring(MARKER.Length);

						string urlBody = url.Substring(0, url.IndexOf(key));
						// Drops the data: header up to the comma, leaving the Base64 file body.
						urlBody = urlBody.Substring(urlBody.IndexOf(',') + 1);

						string baseDir = Path.GetFullPath(openPanel.Url.Path);
						string targetPath = Path.GetFullPath(baseDir + "/" + fullName);
						// A name containing ../ could resolve outside the chosen folder; such
						// paths are skipped without writing anything.
						if (!targetPath.StartsWith(baseDir.TrimEnd('/') + "/", StringComparison.Ordinal))
							return;

						var content = NSData.FromArray(Convert.FromBase64String(urlBody));
						NSFileManager.DefaultManager.CreateFile(
							targetPath, 
							content, 
							null);
		            }
	            });

            	return;
            }

            MonoMac.WebKit.WebView.DecideUse(e.DecisionToken);
        }
	}
}
