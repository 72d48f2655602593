// Replacement for the outside library DicomImportGUI, which no registry serves: a control that reads the DICOM
// files chosen in an OpenFileDialog as one series. The constructor's options are taken but not used.
using System.Windows;
using System.Windows.Controls;
using GARREREL_DicomImport;
using Microsoft.Win32;

namespace DicomImportGUI
{
    public enum DicomLoadType
    {
        OpenDicomList
    }

    public enum ControlType
    {
        Image
    }

    public class LoadDicomControl : UserControl
    {
        private ByteDicomList _dicomList;

        public LoadDicomControl(bool option1, bool option2, bool option3, bool option4, DicomLoadType dicomLoadType, ControlType controlType)
        {
            Button open = new Button { Content = "Open DICOM files...", Margin = new Thickness(20), Padding = new Thickness(20, 6, 20, 6) };
            open.Click += (sender, args) => Open();
            Content = open;
        }

        public delegate void OnDicomLoad(bool result);

        public event OnDicomLoad OnDicomLoaded;

        public ByteDicomList Results()
        {
            return _dicomList;
        }

        public void Clear()
        {
            _dicomList = null;
        }

        private void Open()
        {
            OpenFileDialog dialog = new OpenFileDialog { Multiselect = true, Filter = "DICOM files|*.dcm|All files|*.*" };
            if (dialog.ShowDialog() != true)
            {
                return;
            }
            string info;
            bool result = DicomReader.ReadDicomFiles(dialog.FileNames, out _dicomList, out info);
            if (!result)
            {
                MessageBox.Show(info, "DICOM", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            OnDicomLoaded?.Invoke(result);
        }
    }
}
