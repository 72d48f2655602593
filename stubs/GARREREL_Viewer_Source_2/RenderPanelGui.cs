// Plain stand-in for the host program's render panel (GARREREL_Viewer_Source_2, not served by any registry):
// instead of a 3-D view it shows the middle slice of the focused (else the newest) volume through the colour
// table, with a coordinate-system mark. It never raises Picked.
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using GARREREL_DicomImport;

namespace GARREREL_Viewer_Source_2.Gui
{
    public class PickedArgs : EventArgs
    {
    }

    public class RenderPanelGui : Grid
    {
        private readonly ViewerManager _viewerManager;
        private readonly Image _image = new Image { Stretch = Stretch.Uniform };
        private readonly TextBlock _coordinateSystem = new TextBlock
        {
            Text = "y\n|\n+-- x", Foreground = Brushes.White, Margin = new Thickness(10), VerticalAlignment = VerticalAlignment.Bottom
        };

        public RenderPanelGui(ViewerManager viewerManager)
        {
            _viewerManager = viewerManager;
            Background = Brushes.Black;
            Children.Add(_image);
            Children.Add(_coordinateSystem);
            viewerManager.Changed += (sender, args) => ShowVolume();
        }

#pragma warning disable CS0067 // The stand-in has no 3-D scene to pick in.
        public event EventHandler<PickedArgs> Picked;
#pragma warning restore CS0067

        public void HideCS()
        {
            _coordinateSystem.Visibility = Visibility.Collapsed;
        }

        /// <summary>What the panel shows now.</summary>
        public System.Drawing.Bitmap GetScreenshot()
        {
            RenderTargetBitmap target = new RenderTargetBitmap((int)Math.Max(1, ActualWidth), (int)Math.Max(1, ActualHeight), 96, 96, PixelFormats.Pbgra32);
            target.Render(this);
            PngBitmapEncoder encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(target));
            MemoryStream stream = new MemoryStream();
            encoder.Save(stream);
            return new System.Drawing.Bitmap(stream);
        }

        private void ShowVolume()
        {
            VolumeDataRenderingSetting volumes = _viewerManager.VolumeDataRenderingSetting;
            ByteDicom[] slices;
            if (!volumes.Volumes.TryGetValue(_viewerManager.RenderDataVisualisationSettings.FocusedIndex, out slices))
            {
                slices = volumes.Volumes.OrderBy(volume => volume.Key).Select(volume => volume.Value).LastOrDefault();
            }
            if (slices == null || slices.Length == 0 || volumes.ColorTranslationTable == null)
            {
                _image.Source = null;
                return;
            }
            ByteDicom slice = slices[slices.Length / 2];
            // Bgra32 in memory is ARGB as a little-endian number.
            uint[] pixels = slice.Pixels.Select(grey => volumes.ColorTranslationTable[grey]).ToArray();
            WriteableBitmap bitmap = new WriteableBitmap(slice.Width, slice.Height, 96, 96, PixelFormats.Bgra32, null);
            bitmap.WritePixels(new Int32Rect(0, 0, slice.Width, slice.Height), pixels, slice.Width * 4, 0);
            _image.Source = bitmap;
        }
    }
}
