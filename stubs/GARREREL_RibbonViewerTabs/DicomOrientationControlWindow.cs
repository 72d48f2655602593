// Plain stand-in for the host program's orientation dialog (GARREREL_RibbonViewerTabs, not served by any
// registry): it leaves the list as given. The tab opens it only when its debug flag is set.
using System.Windows;
using System.Windows.Controls;
using GARREREL_DicomImport;

namespace GARREREL_RibbonViewerTabs.WindowGuis
{
    public class DicomOrientationControlWindow : Window
    {
        public DicomOrientationControlWindow(ByteDicomList dicomList)
        {
            Result = dicomList;
            Title = "Orientation";
            SizeToContent = SizeToContent.WidthAndHeight;
            Button ok = new Button { Content = "OK", Margin = new Thickness(20), Padding = new Thickness(20, 4, 20, 4) };
            ok.Click += (sender, args) => DialogResult = true;
            Content = ok;
        }

        public ByteDicomList Result { get; private set; }
    }
}
