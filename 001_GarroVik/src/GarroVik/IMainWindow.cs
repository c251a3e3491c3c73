/*
 * Contract for the main window: it shows the dock tip count, keeps notify controllers keyed by a
 * string identifier, and displays an NSPanel.
 */
using AppKit;
using CoreGraphics;
using Foundation;

namespace GarroVik
{
    public interface IMainWindow
    {
        void ShowDockTipcount(bool loadTipCount);

        void AddNotifyController(string identifier, NSWindowController controller);
        void RemoveNotifyController(string identifier);

        void DisplayNotifyWindow(NSPanel panel);

        NSWindow MainWindow { get; }
    }
}
