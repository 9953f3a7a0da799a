using System;
using AppKit;
using Foundation;

namespace LordeNex
{
    public class LoadURLEventArgs : EventArgs
    {
        public string TheURL { get; set; }
    }

    public class ChangeButtonTextEventArgs : EventArgs
    {
        public string TheTitle { get; set; }
    }

    public class StatusBarController : NSObject
    {
        public static event EventHandler LoadURL;
        public static event EventHandler ChangeButtonText;

        public static void OpenURLInBrowser(string URL)
        {
            NSWorkspace.SharedWorkspace.OpenUrl(new NSUrl(URL));
        }

        public void InitStatusBarItem(string imageName, NSPopover popOver)
        {
            var statusItem = NSStatusBar.SystemStatusBar.CreateStatusItem(NSStatusItemLength.Variable);
            statusItem.Button.Image = NSImage.ImageNamed(imageName);
            statusItem.Button.Activated += (sender, e) =>
            {
                if (popOver.Shown)
                {
                    popOver.Close();
                }
                else
                {
                    popOver.Show(statusItem.Button.Bounds, statusItem.Button, NSRectEdge.MinYEdge);
                    var preferences = ((AppDelegate)NSApplication.SharedApplication.Delegate).Preferences;
                    LoadURL?.Invoke(this, new LoadURLEventArgs { TheURL = preferences.ServerURL });
                    ChangeButtonText?.Invoke(this, new ChangeButtonTextEventArgs { TheTitle = "Acknowledge" });
                }
            };

            // The timer raises AcknowledgeClicked on a thread-pool thread.
            ViewController.AcknowledgeClicked += (sender, e) => InvokeOnMainThread(() => popOver.Close());
        }
    }
}
