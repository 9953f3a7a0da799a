/*
 * Builds the menu-bar popover when the app launches. It loads the popup view controller from the
 * Main storyboard, makes it the popover's content, and hands the popover and an icon file name to
 * a new status bar controller.
 */
using AppKit;
using Foundation;

namespace LordeNex
{
    [Register("AppDelegate")]
    public class AppDelegate : NSApplicationDelegate
    {
        NSPopover popOver = new NSPopover();

        public AppPreferences Preferences { get; set; } = new AppPreferences();

        public AppDelegate()
        {
        }

        public override void DidFinishLaunching(NSNotification notification)
        {
            var storyboard = NSStoryboard.FromName("Main", null);
            var controller = storyboard.InstantiateControllerWithIdentifier("PopupController") as ViewController;

            // With ApplicationDefined behavior, AppKit does not close the popover on outside
            // clicks, so the app's own code decides when it closes.
            popOver.Behavior = NSPopoverBehavior.ApplicationDefined;
            popOver.ContentViewController = controller;

            var statusBarController = new StatusBarController();
            statusBarController.InitStatusBarItem("appicon_blue.png", popOver);
        }

        public override void WillTerminate(NSNotification notification)
        {
        }
    }
}
