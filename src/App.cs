using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Ribbon;
using GARREREL_RibbonViewerTabs;
using GARREREL_Viewer_Source_2;
using GARREREL_Viewer_Source_2.Gui;
using TorroLor.Tabs;

namespace TorroLor
{
    public static class App
    {
        /// <summary>
        /// WPF needs a single-threaded apartment; without it, creating the Application or any
        /// control throws.
        /// </summary>
        [STAThread]
        public static void Main()
        {
            // The Application comes first: it registers the pack:// scheme that the tab's icon URIs use.
            Application application = new Application();
            ViewerManager viewerManager = new ViewerManager();
            RenderPanelGui panel = new RenderPanelGui(viewerManager);
            ViewerDemoTab viewerDemoTab = new ViewerDemoTab(viewerManager, panel, new RenderSourceDataManager());

            Ribbon ribbon = new Ribbon();
            ribbon.Items.Add(viewerDemoTab.Tab);
            DockPanel dockPanel = new DockPanel();
            DockPanel.SetDock(ribbon, Dock.Top);
            dockPanel.Children.Add(ribbon);
            // Added last, so with DockPanel's default LastChildFill the panel takes all the space
            // under the ribbon.
            dockPanel.Children.Add(panel);
            application.Run(new Window { Title = "TorroLor", Width = 1280, Height = 800, Content = dockPanel });
        }
    }
}
