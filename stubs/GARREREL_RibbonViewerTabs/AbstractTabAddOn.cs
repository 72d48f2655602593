// Plain stand-in for the host program's tab base (GARREREL_RibbonViewerTabs, not served by any registry):
// it hands the viewer, the panel and the source data to a tab and makes the tab's RibbonTab once.
using System.Windows.Controls.Ribbon;
using GARREREL_Viewer_Source_2;
using GARREREL_Viewer_Source_2.Gui;

namespace GARREREL_RibbonViewerTabs.Base
{
    public abstract class AbstractTabAddOn
    {
        protected ViewerManager _viewerManager;
        protected RenderPanelGui _panel;
        protected RenderSourceDataManager RenderSourceDataManager;
        private RibbonTab _tab;

        protected AbstractTabAddOn(ViewerManager viewerManager, RenderPanelGui panel, RenderSourceDataManager renderSourceDataManager)
        {
            _viewerManager = viewerManager;
            _panel = panel;
            RenderSourceDataManager = renderSourceDataManager;
            panel.Picked += OnPanelPicked;
        }

        /// <summary>The tab for the host's ribbon.</summary>
        public RibbonTab Tab => _tab ?? (_tab = CreateTabs());

        protected abstract RibbonTab CreateTabs();

        protected abstract void OnPanelPicked(object sender, PickedArgs args);
    }
}
