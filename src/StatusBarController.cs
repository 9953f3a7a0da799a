/*
 * Puts an image button in the system status bar that toggles a popover, and maps the menu events
 * ViewController raises to page requests, the about panel, a server URL dialog, quitting or
 * closing the popover. ShowPage only raises the static LoadURL and ChangeButtonText events with
 * the server URL plus a path and a button title. That URL is read from the delegate's Preferences
 * on each request, so an edit applies to the next page.
 */
using System;
using AppKit;
using CoreGraphics;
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
        /// <summary>
        /// Handlers receive LoadURLEventArgs and ChangeButtonTextEventArgs but must cast e, since
        /// both events are plain EventHandler.
        /// </summary>
        public static event EventHandler LoadURL;
        public static event EventHandler ChangeButtonText;

        public static void OpenURLInBrowser(string URL)
        {
            NSWorkspace.SharedWorkspace.OpenUrl(new NSUrl(URL));
        }

        public void InitStatusBarItem(string imageName, NSPopover popOver)
        {
            var button = NSStatusBar.SystemStatusBar.CreateStatusItem(NSStatusItemLength.Variable).Button;
            button.Image = NSImage.ImageNamed(imageName);
            // Opening the popover also requests the server root, as the empty path adds nothing,
            // and sets the title Acknowledge.
            button.Activated += (sender, e) =>
            {
                if (popOver.Shown)
                {
                    popOver.Close();
                }
                else
                {
                    popOver.Show(button.Bounds, button, NSRectEdge.MinYEdge);
                    ShowPage("", "Acknowledge");
                }
            };
            ViewController.AboutMenuItemClicked += (sender, e) => NSApplication.SharedApplication.OrderFrontStandardAboutPanel(this);
            ViewController.RecentMenuItemClicked += (sender, e) => ShowPage("/recent", "");
            ViewController.SettingsMenuItemClicked += (sender, e) => ShowPage("/settings", "");
            ViewController.EditServerURLMenuItemClicked += (sender, e) => EditServerURL();
            ViewController.QuitButtonClicked += (sender, e) => NSApplication.SharedApplication.Terminate(this);
            ViewController.AcknowledgeClicked += (sender, e) => popOver.Close();
        }

        AppPreferences Preferences => ((AppDelegate)NSApplication.SharedApplication.Delegate).Preferences;

        void ShowPage(string path, string title)
        {
            LoadURL?.Invoke(this, new LoadURLEventArgs { TheURL = Preferences.ServerURL + path });
            ChangeButtonText?.Invoke(this, new ChangeButtonTextEventArgs { TheTitle = title });
        }

        void EditServerURL()
        {
            var field = new NSTextField(new CGRect(0, 0, 300, 24)) { StringValue = Preferences.ServerURL };
            var alert = new NSAlert { MessageText = "Server URL", AccessoryView = field };
            alert.AddButton("OK");
            alert.AddButton("Cancel");
            // 1000 is the return for the first added button, OK; the entered text is stored
            // without any check.
            if (alert.RunModal() == 1000)
            {
                Preferences.ServerURL = field.StringValue;
            }
        }
    }
}
