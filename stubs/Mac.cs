// Stand-in for MonoMac and Eto's Mac platform, which need macOS; typed lines act for the user.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using Eto.Forms;
using MonoMac.Foundation;

namespace MonoMac.Foundation
{
	public record NSUrl (string AbsoluteString)
	{
		public string Path => new Uri(AbsoluteString).LocalPath;
	}

	public record NSUrlRequest (NSUrl Url);

	public record NSData (byte[] Bytes)
	{
		public static NSData FromArray (byte[] bytes) => new(bytes);
	}

	public class NSFileManager
	{
		public static NSFileManager DefaultManager { get; } = new();

		/// <summary>
		/// Ignores the attributes argument, which the real NSFileManager applies to the new file.
		/// </summary>
		public void CreateFile (string path, NSData data, object attributes) => File.WriteAllBytes(path, data.Bytes);
	}
}

namespace MonoMac.AppKit
{
	public class NSOpenPanel
	{
		public string Message, Prompt;
		public bool CanChooseFiles, CanChooseDirectories, CanCreateDirectories;
		public NSUrl Url;

		/// <summary>
		/// Ignores the Can* flags and Prompt, which the real panel uses to limit what can be picked
		/// and to label its button.
		/// </summary>
		public void Begin (Action<int> ended)
		{
			Console.WriteLine(Message);
			string folder = Console.ReadLine();
			if (!string.IsNullOrEmpty(folder))
				Url = new NSUrl(new Uri(Path.GetFullPath(folder)).AbsoluteUri);
			ended(Url == null ? 0 : 1);
		}
	}
}

namespace MonoMac.WebKit
{
	public record WebNavigationPolicyEventArgs (NSUrlRequest Request, Action DecisionToken);

	public class WebView
	{
		public event EventHandler<WebNavigationPolicyEventArgs> DecidePolicyForNavigation;
		public string CustomUserAgent;

		public string UserAgentForUrl (NSUrl url) => "Mozilla/5.0 (Macintosh) AppleWebKit/605.1.15";

		public void Navigate (string url)
		{
			DecidePolicyForNavigation?.Invoke(this, new(new NSUrlRequest(new NSUrl(url)), () => Console.WriteLine("Loaded " + url + " as " + CustomUserAgent)));
		}

		public static void DecideUse (Action token) => token();
	}
}

namespace Eto.Mac
{
	public class Platform : Eto.Platform
	{
		public override string ID => "mac";

		/// <summary>
		/// Registers only Application and Form handlers, while Eto's real Mac platform registers
		/// handlers for all its controls.
		/// </summary>
		public Platform ()
		{
			Add<Application.IHandler>(DispatchProxy.Create<Application.IHandler, Forms.ApplicationHandler>);
			Add<Form.IHandler>(DispatchProxy.Create<Form.IHandler, Forms.BaseHandler>);
		}

		public void UseWebView ()
		{
			Add<WebView.IHandler>(DispatchProxy.Create<WebView.IHandler, Forms.Controls.WebViewHandler>);
		}
	}
}

namespace Eto.Mac.Forms
{
	// Keeps what Eto sets, runs a subclass's members, else answers a default; the six below are for Style.Add.
	public class BaseHandler : DispatchProxy, Widget.IHandler
	{
		readonly Dictionary<string, object> values = new();

		public virtual string ID { get; set; }
		public virtual Widget Widget { get; set; }
		public virtual IntPtr NativeHandle { get; }
		public virtual void Initialize () { }
		public virtual void HandleEvent (string id, bool defaultEvent) { }
		public virtual void UnhandleEvent (string id) { }

		protected override object Invoke (MethodInfo method, object[] args)
		{
			if (method.Name == "Initialize")
				Style.Provider?.ApplyDefault(this);
			var own = GetType().BaseType.GetMethod(method.Name);
			if (own != null && own.DeclaringType != typeof(BaseHandler))
				return own.Invoke(this, args);
			if (method.Name.StartsWith("set_"))
				values[method.Name.Replace("set_", "get_")] = args[0];
			else if (values.TryGetValue(method.Name, out object value))
				return value;
			return method.ReturnType.IsValueType && method.ReturnType != typeof(void) ? Activator.CreateInstance(method.ReturnType) : null;
		}
	}

	public class ApplicationHandler : BaseHandler
	{
		public bool AllowClosingMainForm { get; set; }

		/// <summary>
		/// Returns when input ends or sleeps forever, unlike Eto's Run, which runs the Cocoa event
		/// loop until the application quits.
		/// </summary>
		public void Run ()
		{
			var app = (Application)Widget;
			((Application.ICallback)((ICallbackSource)app).Callback).OnInitialized(app, EventArgs.Empty);
			var view = (Controls.WebViewHandler)((WebView)app.MainForm.Content).Handler;
			string link;
			while ((link = Console.ReadLine()) != null)
				view.Control.Navigate(link);
			if (!AllowClosingMainForm)
				Thread.Sleep(Timeout.Infinite);
		}
	}
}

namespace Eto.Mac.Forms.Controls
{
	public class WebViewHandler : BaseHandler
	{
		public MonoMac.WebKit.WebView Control { get; } = new();
		public Uri Url { set => Control.Navigate(value.AbsoluteUri); }
	}
}
