/*
 * Shows a LoadDicomControl in a modal dialog. When the control reports a load, a successful result
 * is copied into Result and the control is cleared. The window then closes.
 */
using System.Windows;
using System.Windows.Controls;

using DicomImportGUI;
using GARREREL_DicomImport;

namespace TorroLor.WindowGuis
{
  /// <summary>
  /// Interaktionslogik für DicomLoadControlWindow.xaml
  /// </summary>
  public partial class DicomLoadControlWindow : Window
  {
    LoadDicomControl DicomControl;


    public DicomLoadControlWindow()
    {
      InitializeComponent();

      Init();
    }

    void Init()
    {
      DicomControl = new LoadDicomControl(true, true, true, false, DicomLoadType.OpenDicomList, ControlType.Image);
      RootGrid.Children.Add(DicomControl);

      DicomControl.OnDicomLoaded += new LoadDicomControl.OnDicomLoad(DicomControl_OnDicomLoaded);
    }

    void DicomControl_OnDicomLoaded(bool result)
    {
      if (result)
      {
        this.Result = DicomControl.Results();
        DicomControl.Clear();
      }

      // This is set even when loading failed, so ShowDialog returns true and Result stays null.
      // Callers must check Result rather than the dialog result.
      this.DialogResult = true;
    }

    public ByteDicomList Result
    { get; private set; }

  }
}
