using System;
using System.Timers;
using AppKit;
using Foundation;
using WebKit;

namespace LordeNex
{
    [Register("ViewController")]
    public class ViewController : NSViewController, IWKNavigationDelegate
    {        

        /// <summary>
        /// Ticks every 200 ms and checks, on the main thread, for an acknowledge
        /// fragment in the page address.
        /// </summary>
        Timer CloseTimer = new Timer();
        /// <summary>
        /// Set on mouse enter and popped on exit; null until the pointer first enters the view.
        /// </summary>
        private NSCursor cursor;

        /// <summary>
        /// Shared by all instances; stays empty until the first navigation finishes.
        /// </summary>
        public static string requestedurl = "";

        /// <summary>
        /// These static events are raised with null event args, so handlers get no data beyond the
        /// sender.
        /// </summary>
        public static event EventHandler QuitButtonClicked;
        public static event EventHandler AboutMenuItemClicked;
        public static event EventHandler RecentMenuItemClicked;
        public static event EventHandler SettingsMenuItemClicked;
        public static event EventHandler EditServerURLMenuItemClicked;
        public static event EventHandler AcknowledgeClicked;

        public ViewController(IntPtr handle) : base(handle)
        {
            StatusBarController.LoadURL += HandleLoadURL;
            StatusBarController.ChangeButtonText += AckButtonChangeText;
            
            // The timer starts in the constructor, so polling runs from creation: at 200 ms it
            // checks five times per second.
            CloseTimer.AutoReset = true;
            CloseTimer.Interval = 200;
            CloseTimer.Enabled = true;
            CloseTimer.Elapsed += OnCloseTimerEvent;
            CloseTimer.Start();
        }

        [Export("webView:didStartProvisionalNavigation:")]
        public void DidStartProvisionalNavigation(WKWebView webView, WKNavigation navigation)
        {
            if(webView.Url.ToString() != requestedurl && requestedurl != "" && webView.Url.ToString() == "app://acknowledge")
            {
                AcknowledgeClicked?.Invoke(this, null);
            }
        }

        [Export("webView:didFinishNavigation:")]
        public void DidFinishNavigation(WKWebView webView, WKNavigation navigation)
        {
            // Records the finished address so later callbacks can compare against it and know a
            // page has loaded.
            requestedurl = webView.Url.ToString();
        }

        [Export("webView:decidePolicyForNavigationAction:decisionHandler:")]        
        public void DecidePolicy(WKWebView webView, WKNavigationAction navigationAction, Action<WKNavigationActionPolicy> decisionHandler)
        {
            // Navigations are allowed unless one of the cases below claims them.
            var policy = WKNavigationActionPolicy.Allow;
            if (requestedurl != "")
            {
                if (navigationAction.Request.Url.ToString() == "app://acknowledge")
                {
                    AcknowledgeClicked?.Invoke(this, null);
                    policy = WKNavigationActionPolicy.Cancel;
                }
                else if (navigationAction.Request.Url.ToString().Contains("targetnewwindow"))
                {
                    // A link whose address contains "targetnewwindow" counts as an acknowledge and
                    // opens in the external browser instead of the popover.
                    AcknowledgeClicked?.Invoke(this, null);
                    StatusBarController.OpenURLInBrowser(navigationAction.Request.Url.ToString());
                    policy = WKNavigationActionPolicy.Cancel;
                }
            }
         

            // Handled navigations are cancelled, the rest allowed.
            if (decisionHandler != null)
            {
                // WebKit expects the decision handler to be called once per navigation action.
                decisionHandler(policy);
            }
        }

        private void OnCloseTimerEvent(Object source, ElapsedEventArgs e)
        {
            // System.Timers.Timer fires on a worker thread, so the web view is read on the main
            // thread.
            InvokeOnMainThread(() =>
            {
                // Null-safe so that ticks before the outlet or a page exist do nothing; while the
                // fragment remains, every tick raises the event again.
                if(TheWebView?.Url?.ToString().Contains("#acknowledge") == true)
                {
                    AcknowledgeClicked?.Invoke(this, null);
                }
            });
        }

        private void HandleLoadURL(object sender, EventArgs e)
        {
            // The direct cast throws if the event args are not LoadURLEventArgs.
            LoadURLEventArgs args = (LoadURLEventArgs)e;
            LoadURL(args.TheURL);
            TheWebView.WeakNavigationDelegate = this;
        }

        private void AckButtonChangeText(object sender, EventArgs e)
        {
            var args = (ChangeButtonTextEventArgs)e;
            LoadButtonTitle(args.TheTitle);
        }

        public void LoadURL(string URL)
        {
            var nsURLRequest = new NSUrlRequest(new NSUrl(URL));
            TheWebView.LoadRequest(nsURLRequest);
        }

        public void LoadButtonTitle(string Title)
        {
            // An empty title hides the button; any other title shows it with that text.
            if(Title == "")
            {
                AckButton.Hidden = true;
            }
            else
            {
                AckButton.Hidden = false;
                AckButton.Title = Title;
            }
            
        }

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();
            // The tracking area follows the visible rect and stays active even when the app is
            // inactive, sending enter and exit events to this controller.
            View.AddTrackingArea(new NSTrackingArea(View.Bounds, NSTrackingAreaOptions.MouseEnteredAndExited | NSTrackingAreaOptions.ActiveAlways | NSTrackingAreaOptions.InVisibleRect, this, null));
        }

        public override NSObject RepresentedObject
        {
            get
            {
                return base.RepresentedObject;
            }
            set
            {
                base.RepresentedObject = value;
            }
        }

        /// <summary>
        /// Menu actions only forward to the matching static event.
        /// </summary>
        [Export("about:")]
        private void About(NSObject sender)
        {
            AboutMenuItemClicked?.Invoke(this, null);
        }

        [Export("recent:")]
        private void Recent(NSObject sender)
        {
            RecentMenuItemClicked?.Invoke(this, null);
        }

        [Export("settings:")]
        private void Settings(NSObject sender)
        {
            SettingsMenuItemClicked?.Invoke(this, null);
        }

        [Export("quit:")]
        private void Quit(NSObject sender)
        {
            QuitButtonClicked?.Invoke(this, null);
        }

        [Export("editserverurl:")]
        private void EditServerURL(NSObject sender)
        {
            EditServerURLMenuItemClicked?.Invoke(this, null);
        }

        [Action("GoButton:")]
        void GoButton(NSObject sender)
        {
            // The button raises the same acknowledge event as the web page.
            AcknowledgeClicked?.Invoke(this, null);
        }

        public override void MouseEntered(NSEvent theEvent)
        {
            base.MouseEntered(theEvent);
            cursor = NSCursor.PointingHandCursor;
            // The pointing-hand cursor stays pushed until the matching exit pops it.
            cursor.Push();
        }

        public override void MouseExited(NSEvent theEvent)
        {
            base.MouseExited(theEvent);
            // Pops the cursor pushed on entry, restoring the previous one.
            cursor.Pop();
        }

        public void SetButtonText(string text)
        {
            // Unlike LoadButtonTitle, this leaves the button's visibility unchanged.
            AckButton.Title = text;
        }

        [Outlet]
        NSButton AckButton { get; set; }

        [Outlet]
        WKWebView TheWebView { get; set; }
         
        void ReleaseDesignerOutlets()
        {
            // Disposes each connected outlet and clears the reference.
            if (AckButton != null)
            {
                AckButton.Dispose();
                AckButton = null;
            }

            if (TheWebView != null)
            {
                TheWebView.Dispose();
                TheWebView = null;
            }
        }
    }
}
