// Stand-in for Xamarin.Mac's Foundation, CoreGraphics, AppKit and WebKit, which need macOS.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using AppKit;
using CoreGraphics;
using Foundation;
using WebKit;

namespace Foundation
{
    /// <summary>
    /// Runs the app's AppKit and WebKit calls against the console. NSApplication.Main reads lines
    /// from standard input as a status bar click, a hover, a URL to open or a button selector. It
    /// sends selectors to the open popover's controller through Export attributes, then runs queued
    /// web view loads. UI changes are printed rather than drawn.
    /// </summary>
    public class RegisterAttribute(string name) : Attribute { public string Name { get; } = name; }

    public class ExportAttribute(string selector) : Attribute { public string Selector { get; } = selector; }

    public class ActionAttribute(string selector) : ExportAttribute(selector) { }

    public class OutletAttribute : Attribute { }

    public class NSObject
    {
        /// <summary>
        /// Runs the action at once on the calling thread under the queue lock, not on the main
        /// thread as Xamarin.Mac does.
        /// </summary>
        public void InvokeOnMainThread(Action action) { lock (NSApplication.Posted) action(); }

        public void Dispose() { }

        internal static void Send(object target, string selector, params object[] args) =>
            target?.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .FirstOrDefault(m => m.GetCustomAttribute<ExportAttribute>()?.Selector == selector)?.Invoke(target, args);
    }

    public class NSNotification : NSObject { }

    public class NSUrl(string url) : NSObject { public override string ToString() => url; }

    public class NSUrlRequest(NSUrl url) : NSObject { public NSUrl Url { get; } = url; }
}

namespace CoreGraphics
{
    public struct CGRect { public CGRect(double x, double y, double width, double height) { } }
}

namespace WebKit
{
    public interface IWKNavigationDelegate { }

    public class WKNavigation : NSObject { }

    public enum WKNavigationActionPolicy { Cancel, Allow }

    public class WKNavigationAction : NSObject { public NSUrlRequest Request { get; init; } }

    public class WKWebView : NSView
    {
        public NSUrl Url { get; private set; }
        public NSObject WeakNavigationDelegate { get; set; }

        /// <summary>
        /// Queues the load instead of fetching it. Once the current input line is handled, only the
        /// delegate's policy and navigation callbacks run, with no network access, unlike WebKit.
        /// </summary>
        public void LoadRequest(NSUrlRequest request) => NSApplication.Posted.Enqueue(() =>
        {
            var allow = true;
            Send(WeakNavigationDelegate, "webView:decidePolicyForNavigationAction:decisionHandler:", this,
                new WKNavigationAction { Request = request }, (Action<WKNavigationActionPolicy>)(policy => allow = policy == WKNavigationActionPolicy.Allow));
            if (!allow) return;
            Url = request.Url;
            Console.WriteLine("web view: " + Url);
            Send(WeakNavigationDelegate, "webView:didStartProvisionalNavigation:", this, new WKNavigation());
            Send(WeakNavigationDelegate, "webView:didFinishNavigation:", this, new WKNavigation());
        });
    }
}

namespace AppKit
{
    public class NSApplication : NSObject
    {
        internal static readonly Queue<Action> Posted = new();
        static bool running = true;

        public static NSApplication SharedApplication { get; } = new();
        public NSApplicationDelegate Delegate { get; set; }

        public static void Init() { }

        public static void Main(string[] args)
        {
            var type = Assembly.GetEntryAssembly().GetTypes().Single(t => t.IsSubclassOf(typeof(NSApplicationDelegate)));
            SharedApplication.Delegate = (NSApplicationDelegate)Activator.CreateInstance(type);
            lock (Posted) SharedApplication.Delegate.DidFinishLaunching(new NSNotification());
            for (string line; running && (line = Console.ReadLine()) != null;)
                lock (Posted) Handle(line);
        }

        public void OrderFrontStandardAboutPanel(NSObject sender) => Console.WriteLine("about panel");

        /// <summary>
        /// Returns to the caller after stopping the input loop, whereas AppKit's Terminate ends the
        /// process.
        /// </summary>
        public void Terminate(NSObject sender)
        {
            Delegate.WillTerminate(new NSNotification());
            running = false;
        }

        static void Handle(string line)
        {
            var controller = NSPopover.Open?.ContentViewController;
            var views = controller?.View.Subviews ?? new List<NSView>();
            var control = views.OfType<NSButton>().FirstOrDefault(button => !button.Hidden && button.Actions.Contains(line));
            if (line == "click") NSStatusBar.Item.Button.PerformClick(null);
            else if (controller != null && line.StartsWith("open ")) views.OfType<WKWebView>().First().LoadRequest(new NSUrlRequest(new NSUrl(line[5..])));
            else if (controller != null && line is "hover" or "leave")
                foreach (var area in controller.View.TrackingAreas)
                    if (line == "hover") area.Owner.MouseEntered(new NSEvent()); else area.Owner.MouseExited(new NSEvent());
            else if (control != null) Send(controller, line, control);
            else Console.WriteLine("nothing to click for " + line);
            while (Posted.Count > 0) Posted.Dequeue()();
        }
    }

    public class NSApplicationDelegate : NSObject
    {
        public virtual void DidFinishLaunching(NSNotification notification) { }
        public virtual void WillTerminate(NSNotification notification) { }
    }

    public class NSStoryboard : NSObject
    {
        XElement document;

        public static NSStoryboard FromName(string name, NSObject bundle) =>
            new() { document = XDocument.Load(Path.Combine(AppContext.BaseDirectory, name + ".storyboard")).Root };

        public NSObject InstantiateControllerWithIdentifier(string identifier)
        {
            var scene = document.Descendants("viewController").First(e => (string)e.Attribute("storyboardIdentifier") == identifier);
            var type = Assembly.GetEntryAssembly().GetTypes().First(t => t.GetCustomAttribute<RegisterAttribute>()?.Name == (string)scene.Attribute("customClass"));
            var controller = (NSViewController)Activator.CreateInstance(type, IntPtr.Zero);
            var views = new Dictionary<string, NSView>();
            foreach (var element in scene.Element("view").Element("subviews").Elements())
            {
                NSView view = element.Name == "wkWebView" ? new WKWebView()
                    : new NSButton { Actions = element.Descendants("action").Select(a => (string)a.Attribute("selector")).ToArray() };
                controller.View.Subviews.Add(views[(string)element.Attribute("id")] = view);
            }
            foreach (var outlet in scene.Element("connections").Elements("outlet"))
                type.GetProperty((string)outlet.Attribute("property"), BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .SetValue(controller, views[(string)outlet.Attribute("destination")]);
            controller.ViewDidLoad();
            return controller;
        }
    }

    public class NSResponder : NSObject
    {
        public virtual void MouseEntered(NSEvent theEvent) { }
        public virtual void MouseExited(NSEvent theEvent) { }
    }

    public class NSEvent : NSObject { }

    public class NSView : NSResponder
    {
        internal readonly List<NSView> Subviews = new();
        public virtual bool Hidden { get; set; }
        public CGRect Bounds { get; }
        internal readonly List<NSTrackingArea> TrackingAreas = new();
        public void AddTrackingArea(NSTrackingArea trackingArea) => TrackingAreas.Add(trackingArea);
    }

    public enum NSTrackingAreaOptions { MouseEnteredAndExited, ActiveAlways, InVisibleRect }

    public class NSTrackingArea : NSObject
    {
        internal readonly NSResponder Owner;
        public NSTrackingArea(CGRect rect, NSTrackingAreaOptions options, NSObject owner, NSObject userInfo) => Owner = (NSResponder)owner;
    }

    public class NSViewController : NSResponder
    {
        public NSViewController(IntPtr handle) { }
        public NSView View { get; } = new();
        public virtual void ViewDidLoad() { }
        public virtual NSObject RepresentedObject { get; set; }
    }

    public class NSButton : NSView
    {
        internal string[] Actions = { };

        public NSImage Image { get; set { field = value; Console.WriteLine("image: " + (value?.Name ?? "none")); } }
        public string Title { get; set { field = value; Console.WriteLine("button: " + value); } }
        public override bool Hidden { get => base.Hidden; set { base.Hidden = value; if (value) Console.WriteLine("button hidden"); } }

        public event EventHandler Activated;

        public void PerformClick(NSObject sender) => Activated?.Invoke(this, EventArgs.Empty);
    }

    public class NSImage : NSObject
    {
        internal string Name;

        public static NSImage ImageNamed(string name) =>
            File.Exists(Path.Combine(AppContext.BaseDirectory, "Resources", name)) ? new NSImage { Name = name } : null;
    }

    public class NSTextField : NSView
    {
        public NSTextField(CGRect frameRect) { }
        public string StringValue { get; set; }
    }

    public class NSAlert : NSObject
    {
        public string MessageText { get; set; }
        public NSView AccessoryView { get; set; }
        public void AddButton(string title) { }

        /// <summary>
        /// Shows nothing and waits for a console line. Any line, even an empty one, becomes the
        /// field text and returns 1000 as if OK were clicked; end of input returns 1001. AppKit
        /// instead shows a modal dialog.
        /// </summary>
        public nint RunModal()
        {
            Console.WriteLine("alert: " + MessageText);
            if (Console.ReadLine() is not string line) return 1001;
            ((NSTextField)AccessoryView).StringValue = line;
            return 1000;
        }
    }

    public enum NSStatusItemLength { Variable }

    public class NSStatusBar : NSObject
    {
        internal static NSStatusItem Item;
        public static NSStatusBar SystemStatusBar { get; } = new();
        public NSStatusItem CreateStatusItem(NSStatusItemLength length) => Item = new();
    }

    public class NSStatusItem : NSObject { public NSButton Button { get; } = new(); }

    public enum NSPopoverBehavior { ApplicationDefined }

    public enum NSRectEdge { MinYEdge }

    public class NSPopover : NSObject
    {
        internal static NSPopover Open;
        public NSPopoverBehavior Behavior { get; set; }
        public NSViewController ContentViewController { get; set; }
        public bool Shown => Open == this;

        public void Show(CGRect relativePositioningRect, NSView positioningView, NSRectEdge preferredEdge)
        {
            Open = this;
            Console.WriteLine("popover shown");
        }

        public void Close()
        {
            if (!Shown) return;
            Open = null;
            Console.WriteLine("popover closed");
        }
    }

    public class NSCursor : NSObject
    {
        public static NSCursor PointingHandCursor => new();
        public void Push() => Console.WriteLine("cursor: pointing hand");
        public void Pop() => Console.WriteLine("cursor: arrow");
    }

    public class NSWorkspace : NSObject
    {
        public static NSWorkspace SharedWorkspace { get; } = new();
        /// <summary>
        /// Prints the URL instead of opening it in the default browser as AppKit does.
        /// </summary>
        public void OpenUrl(NSUrl url) => Console.WriteLine("browser: " + url);
    }
}
