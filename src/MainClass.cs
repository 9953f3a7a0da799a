/*
 * Entry point: initializes AppKit, then runs the application's main event loop.
 */
using AppKit;
using Foundation;
using WebKit;

namespace LordeNex
{
    static class MainClass
    {
        static void Main(string[] args)
        {
            NSApplication.Init();
            NSApplication.Main(args);
        }
    }
}
