/*
 * Builds the ribbon tab of a WPF volume viewer: it loads a 3D image stack, swaps its colour lookup
 * table and exports it as XML plus PNG slices, a .garrerel file, a screenshot or an iso-surface
 * mesh. Volumes come from the load dialog, a dropped .garrerel file or a dropped .ktcax scene.
 * Lists from the dialog or a .garrerel file then run CheckDicomList, AddDicom and AddDicomDirect.
 * CheckDicomList rounds width and height up to multiples of 16, AddDicom builds a missing gradient
 * map, and AddDicomDirect registers the volume with the viewer and the source data manager. Heavy
 * steps run on background workers whose completion delegates continue the chain. The field
 * _volumeBindingIndex links the displayed volume to the stored list, and every save button reads
 * it back; iso_value_for_color is shared by the slider, the iso-threshold button and the mesh
 * export.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using GARREREL_Geometrie_Source;
using GARREREL_Geometrie_Source.SourceTriangle;
using GARREREL_RibbonViewerTabs;
using GARREREL_RibbonViewerTabs.Base;
using GARREREL_RibbonViewerTabs.SceneSave;
using GARREREL_RibbonViewerTabs.WindowGuis;
using GARREREL_Viewer_Source_2;
using GARREREL_Viewer_Source_2.Gui;
using Microsoft.Win32;
using GARREREL_DicomImport;
using System.ComponentModel;
using GARREREL_DicomImport.GARREREL_MarchingCubes;
using System.Diagnostics;
using System.IO;
using System.Windows.Controls.Ribbon;
using GARREREL_ByteBitmap.GreyValueLookUpTables;
using GARREREL_BackgroundWorkerGui;
using GARREREL_Geometrie_IOFunctions;
using GARREREL_Geometrie_IOFunctions.Triangles;
using System.Xml;
using System.Globalization;
using TorroLor.WindowGuis;
namespace TorroLor.Tabs
{
    /// <summary>
    /// Ribbon add-on that keeps one displayed volume at a time: each new load removes every stored
    /// list and the rendered volume before the new one is added.
    /// </summary>
    public class ViewerDemoTab : AbstractTabAddOn
    {
        /// <summary>
        /// Pack URIs to images in the resources of the assembly that runs these field initializers;
        /// they supply the logo and the button icons built in CreateTabs.
        /// </summary>
        private readonly Uri _logoUri = new Uri("pack://application:,,,/" + Assembly.GetCallingAssembly().GetName() + ";component/Resources/BinaraImageIcon_garrerel.gif",
            UriKind.RelativeOrAbsolute);

        private readonly Uri _loadImageUri = new Uri("pack://application:,,,/" + Assembly.GetCallingAssembly().GetName() + ";component/Resources/loadImage.png",
            UriKind.RelativeOrAbsolute);

        private readonly Uri _savePolygonMeshUri = new Uri("pack://application:,,,/" + Assembly.GetCallingAssembly().GetName() + ";component/Resources/savePolygonMesh.png",
            UriKind.RelativeOrAbsolute);

        private readonly Uri _saveImageUri = new Uri("pack://application:,,,/" + Assembly.GetCallingAssembly().GetName() + ";component/Resources/saveImage.png",
            UriKind.RelativeOrAbsolute);

        private readonly Uri _saveToDiskUri = new Uri("pack://application:,,,/" + Assembly.GetCallingAssembly().GetName() + ";component/Resources/save_to_disk.png",
            UriKind.RelativeOrAbsolute);

        private readonly Uri _viewerScreenshotUri = new Uri("pack://application:,,,/" + Assembly.GetCallingAssembly().GetName() + ";component/Resources/Viewer_screenshot.png",
            UriKind.RelativeOrAbsolute);
        private readonly Uri _colorSchemaUri = new Uri("pack://application:,,,/" + Assembly.GetCallingAssembly().GetName() + ";component/Resources/Color-Schema-Bones-Enhenced.png",
          UriKind.RelativeOrAbsolute);

        private readonly Uri _reloadDataUri = new Uri("pack://application:,,,/" + Assembly.GetCallingAssembly().GetName() + ";component/Resources/GUI-set_image_prozessing-icon.png",
         UriKind.RelativeOrAbsolute);
        public bool UseMaxDicomSize = true;


        /// <summary>
        /// When true, LoadDicomData moves the origin to zero without asking; when false it shows a
        /// Yes/No prompt first.
        /// </summary>
        private bool _setOriginToZero = true;
        /// <summary>
        /// Index returned by AddVolumeData for the bound volume, or -1 when none is bound;
        /// DeleteLastDicomData resets it, and the save handlers pass it to GetDicom.
        /// </summary>
        private int _volumeBindingIndex = -1;
        /// <summary>
        /// Iso level 0 to 255, starting at 100; the slider writes it, and both the iso-threshold
        /// colour table and the marching-cubes threshold for mesh export read it.
        /// </summary>
        private byte iso_value_for_color = 100;
        /// <summary>
        /// Size limits are checked only in LoadDicomData: 512 x 512 x 200 passes, but a width of
        /// 513 or 201 slices rejects the load; dropped .garrerel files skip this check.
        /// </summary>
        private bool _checkMaxDicomSize = true;
        private int maxSizeOfSides = 512;
        private int MaxDimZ = 200;
        /// <summary>
        /// Single worker for mesh export, created once in the constructor, so each export reuses
        /// the same DoWork handler.
        /// </summary>
        private GarrerelBackgroundWorker _backgroundWorker;
        /// <summary>
        /// While false, LoadDicomData never offers the orientation dialog.
        /// </summary>
        private bool _offerOrientationDialog = false;
        /// <summary>
        /// Creates the export worker, starts with the bones colour table and hides the panel's CS
        /// through HideCS.
        /// </summary>
        public ViewerDemoTab(ViewerManager viewerManager, RenderPanelGui panel, RenderSourceDataManager renderSourceDataManager)
            : base(viewerManager, panel, renderSourceDataManager)
        {
            // The DoWork handler unpacks the object array built in SaveIsoSurfaceMesh; the two
            // completion handlers passed here are empty.
            _backgroundWorker = GarrerelBackgroundWorker.GenerateWorker(_backgroundWorker_DoWork, _backgroundWorker_RunWorkerCompleted_1, _backgroundWorker_RunWorkerCompleted, "Editing...");

            // The initial table is the bones scheme even though the slider starts at 100; the iso
            // table only takes effect once the slider moves or its button is pressed.
            SetVolumeColorLookupTable(ColorTranslationTable.MedicalBones());

            panel.HideCS();
        }

        protected override void OnPanelPicked(object sender, PickedArgs args)
        {
        }

        /// <summary>
        /// Builds one "Medical" tab with a single group; every handler wired here closes over this
        /// instance's fields.
        /// </summary>
        protected override RibbonTab CreateTabs()
        {
            RibbonTab tab = new RibbonTab();
            tab.Header = "Medical";
            tab.IsSelected = true;
            RibbonGroup groupViewer = new RibbonGroup();
            groupViewer.Header = "GARREREL_DR_Sample_Viewer " + Assembly.GetEntryAssembly().GetName().Version;
            groupViewer.ClipToBounds = false;
            // Shared width for all ribbon buttons so they line up in the group.
            int width = 75;
            RibbonButton btnLoadDicom = new RibbonButton();
            btnLoadDicom.Width = width;
            btnLoadDicom.ToolTip = "Load Dicom Data";
            btnLoadDicom.Name = "Button1";
            btnLoadDicom.Label = "Load3D Data";
            btnLoadDicom.LargeImageSource = new BitmapImage(_loadImageUri);
            btnLoadDicom.Click += LoadDicomDataClicked;

            Border dropBorder = new Border();
            dropBorder.Width = 185;
            dropBorder.Height = 60;
            dropBorder.ToolTip = "Drag Garrerel Dicom File In";
            dropBorder.BorderBrush = new SolidColorBrush(Colors.DarkGray);
            dropBorder.Background = new SolidColorBrush(Colors.Transparent);
            dropBorder.BorderThickness = new Thickness(1);
            Label lblDrop = new Label();
            lblDrop.Content = "Drag in Garrerel dicom procesed data";
            lblDrop.FontStyle = FontStyles.Italic;
            lblDrop.VerticalAlignment = VerticalAlignment.Center;
            lblDrop.HorizontalAlignment = HorizontalAlignment.Center;
            dropBorder.Child = lblDrop;
            dropBorder.AllowDrop = true;
            // Only a file drop of more than one file is marked as not accepted; a single file or
            // non-file data keeps the default effect.
            dropBorder.DragEnter += new DragEventHandler(delegate(object sender, DragEventArgs e)
            {
                if (e.Data.GetDataPresent(DataFormats.FileDrop) == true)
                {
                    String[] files = (String[])e.Data.GetData(DataFormats.FileDrop);

                    if (files.Length != 1)
                    {
                        e.Effects = DragDropEffects.None;
                    }
                }
            });
            dropBorder.Drop += delegate(object sender, DragEventArgs e)
            {
                String[] allfiles = (String[])e.Data.GetData(DataFormats.FileDrop);


                // The drop also checks for a single file, since Drop can fire without DragEnter
                // having rejected anything. Data that is not a file list, such as text, gives null.
                if (allfiles != null && allfiles.Length == 1)
                {
                    // The extension comparison is case-sensitive, so ".GARREREL" or ".Ktcax" files
                    // are ignored without any message.
                    if (Path.GetExtension(allfiles[0]) == ".garrerel")
                    {
                        // Captured local: the worker thread fills it and the completion delegate
                        // reads it; it stays null when reading fails, so nothing is added.
                        ByteDicomList byteDicomList = null;
                        var worker = GarrerelBackgroundWorker.GenerateWorker(delegate(object sender2, DoWorkEventArgs args)
                        {
                            string info;
                            // ReadGarrerelDicomListFile reports failure through its return value
                            // and the info text, which is shown to the user.
                            if (!DicomReader.ReadGarrerelDicomListFile(allfiles[0], out byteDicomList, out info))
                            {
                                MessageBox.Show("Reading garrerel dicom data failed: " + info);
                            }
                        }, delegate(object sender2, RunWorkerCompletedEventArgs args)
                        {
                            // A dropped file goes straight to CheckDicomList and skips the size
                            // limit and origin steps of LoadDicomData.
                            if (byteDicomList != null)
                            {
                                CheckDicomList(byteDicomList);
                            }
                        }, delegate(object sender2, RunWorkerCompletedEventArgs e2)
                        {
                        }, "Loading: ", isProgressModel: false);
                        worker.RunWorkerAsync();
                    }
                    // This is a separate if rather than else-if, but the two extensions exclude
                    // each other, so at most one branch runs per drop.
                    if (Path.GetExtension(allfiles[0]) == ".ktcax")
                    {
                        LoadSceneObject(allfiles[0]);
                    }
                }
            };

            Slider isoSlider = new Slider();
            isoSlider.Orientation = Orientation.Vertical;
            isoSlider.AutoToolTipPlacement = System.Windows.Controls.Primitives.AutoToolTipPlacement.TopLeft;
            isoSlider.AutoToolTipPrecision = 0;
            isoSlider.Minimum = 0;
            isoSlider.Maximum = 255;
            isoSlider.Value = iso_value_for_color;
            isoSlider.IsSnapToTickEnabled = true;
            isoSlider.TickFrequency = 10;
            isoSlider.TickPlacement = System.Windows.Controls.Primitives.TickPlacement.None;
            // Snapping to ticks 10 apart keeps the value in steps of 10, and the 0 to 255 range
            // keeps the byte cast in range; each move switches the view to the iso table at once.
            isoSlider.ValueChanged += delegate(object sender, RoutedPropertyChangedEventArgs<double> args)
            {
                iso_value_for_color = (byte)args.NewValue;
                SetVolumeColorLookupTable(ColorTranslationTable.IsoThreshold(iso_value_for_color));
            };

            isoSlider.Height = 65;
            isoSlider.ToolTip = "Visulaisation of ISO surface, value between 0 and 255";

            // Button labelled as a colour scheme that sets the DefaultDark table.
            RibbonButton btnBlackAndWhite = new RibbonButton();
            btnBlackAndWhite.Width = width;
            btnBlackAndWhite.Name = "Buttonbla";
            btnBlackAndWhite.Label = "Dr.Sample-Farbscheme";
            btnBlackAndWhite.ToolTip = "Shades of grey";
            btnBlackAndWhite.SmallImageSource = new BitmapImage(_colorSchemaUri);

            btnBlackAndWhite.Click += BlackAndWhiteButton_Click;

            RibbonButton btnIsoThreshold = new RibbonButton();
            btnIsoThreshold.Width = width;
            btnIsoThreshold.Name = "Buttonbla1";
            btnIsoThreshold.Label = "Iso-Schema";
            btnIsoThreshold.ToolTip = "Visulaisation of ISO surface";
            btnIsoThreshold.SmallImageSource = new BitmapImage(_colorSchemaUri);

            btnIsoThreshold.Click += ColoredIsoThresholdButton_Click;

            RibbonButton btnBones = new RibbonButton();
            btnBones.Width = width;
            btnBones.Name = "Buttonbla3";
            btnBones.Label = "Knochen-Schema";
            btnBones.ToolTip = "Incredible knochen";
            btnBones.SmallImageSource = new BitmapImage(_colorSchemaUri);

            btnBones.Click += BonesButton_Click;


            RibbonButton btnExit = new RibbonButton();
            btnExit.Width = width;
            btnExit.Name = "Button1234";
            btnExit.Label = "Exit Dicom viewer";
            btnExit.LargeImageSource = new BitmapImage(_savePolygonMeshUri);
            btnExit.Click += BtnExit_OnClick;

            RibbonButton btnSaveIsoSurface = new RibbonButton();
            btnSaveIsoSurface.Width = width;
            btnSaveIsoSurface.Name = "Button123";
            btnSaveIsoSurface.Label = "Save as garrerel-Dicom volume";
            btnSaveIsoSurface.ToolTip = "Save model as garrerel-Dicom data";
            btnSaveIsoSurface.LargeImageSource = new BitmapImage(_saveImageUri);
            // Exports a mesh of the bound volume at the current slider iso level.
            btnSaveIsoSurface.Click += (sender, args) => { SaveIsoSurfaceMesh(); };

            RibbonButton btnSaveDisplayData = new RibbonButton();
            btnSaveDisplayData.Width = width;
            btnSaveDisplayData.Name = "But1";
            btnSaveDisplayData.Label = "Reload from dicom cash";
            btnSaveDisplayData.ToolTip = "Can be edidet later";
            btnSaveDisplayData.LargeImageSource = new BitmapImage(_reloadDataUri);

            // Runs only when GetDicom succeeds for the bound index and returns a non-empty list;
            // otherwise the click does nothing.
            btnSaveDisplayData.Click += (sender, args) =>
            {
                ByteDicomList dicomlist;
                if (RenderSourceDataManager.GetDicom(_volumeBindingIndex, out dicomlist) && dicomlist != null)
                    if (dicomlist.Count != 0)

                        SaveDisplayData(dicomlist);
            };

            RibbonButton btnSaveGarrerel = new RibbonButton();
            btnSaveGarrerel.Width = width;
            btnSaveGarrerel.Name = "But1x";
            btnSaveGarrerel.Label = "Save as garrerel-Dicom";
            btnSaveGarrerel.ToolTip = "Can be edidet later";
            btnSaveGarrerel.LargeImageSource = new BitmapImage(_saveToDiskUri);

            // This button writes the bound list as a .garrerel file.
            btnSaveGarrerel.Click += (sender, args) =>
            {
                ByteDicomList dicomlist;
                // The same three checks as the reload button: lookup succeeds, list not null, at
                // least one slice.
                if (RenderSourceDataManager.GetDicom(_volumeBindingIndex, out dicomlist))
                    if (dicomlist != null)
                        if (dicomlist.Count != 0)

                            SaveGarrerelFile(dicomlist);
            };

            RibbonButton btnSaveScreenshot = new RibbonButton();
            btnSaveScreenshot.Width = width;
            btnSaveScreenshot.Name = "But1Save";
            btnSaveScreenshot.Label = "Save as Bitmap";
            btnSaveScreenshot.ToolTip = "One Bitmap for Slicer";
            btnSaveScreenshot.LargeImageSource = new BitmapImage(_viewerScreenshotUri);
            btnSaveScreenshot.Click += (sender, args) => SaveScreenshot();
            // The order of the Add calls sets the order of the controls in the ribbon group.
            groupViewer.Items.Add(new Image { Source = new BitmapImage(_logoUri), Margin = new Thickness(0, 10, 10, 7), Width = 150 });
            groupViewer.Items.Add(btnLoadDicom);

            groupViewer.Items.Add(dropBorder);

            groupViewer.Items.Add(btnSaveDisplayData);
            groupViewer.Items.Add(btnSaveGarrerel);
            groupViewer.Items.Add(btnSaveIsoSurface);
            groupViewer.Items.Add(isoSlider);
            groupViewer.Items.Add(btnBones);
            groupViewer.Items.Add(btnBlackAndWhite);
            groupViewer.Items.Add(btnIsoThreshold);

            groupViewer.Items.Add(btnSaveScreenshot);

            // Dark blue brush used only for the footer text.
            var brush = new SolidColorBrush();
            brush.Color = Color.FromArgb(255, 11, 42, 81);
            groupViewer.Items.Add(new RibbonTwoLineText { TextAlignment = TextAlignment.Center, Foreground = brush, Text = "© Sample Medical Imaging, 2016", Margin = new Thickness(70, 0, 40, 0) });
            tab.Items.Add(groupViewer);

            return tab;
        }

        /// <summary>
        /// Reads a scene file on a worker; the second delegate applies the scene to the viewer and
        /// data manager only if loading gave an object, and the third clears the captured
        /// reference.
        /// </summary>
        private void LoadSceneObject(string sceneObjectFileName)
        {
            SaveSceneObject sceneSave = null;
            var worker = GarrerelBackgroundWorker.GenerateWorker(delegate(object sender2, DoWorkEventArgs args)
            {
                sceneSave = SaveSceneObject.Load(sceneObjectFileName);
            }, delegate(object sender2, RunWorkerCompletedEventArgs args)
            {
                if (sceneSave != null)
                {
                    SaveSceneObject.InitSaveSceneObject(sceneSave, _viewerManager, RenderSourceDataManager);
                }
            }, delegate(object sender2, RunWorkerCompletedEventArgs e2)
            {
                sceneSave = null;
            }, "Loadscene: ", isProgressModel: false);
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// Single path for every colour change; the viewer applies the table to the bound volume
        /// rendering.
        /// </summary>
        private void SetVolumeColorLookupTable(ColorTranslationTable colorTranslationTable)
        {
            _viewerManager.VolumeDataRenderingSetting.SetDicomColorTranslationTable(colorTranslationTable);
        }

        /// <summary>
        /// Shows a message only; it closes nothing and saves nothing.
        /// </summary>
        private void BtnExit_OnClick(object sender, RoutedEventArgs routedEventArgs)
        {
            MessageBox.Show("Bitte _Sie den 3D-Viewer ersttmal schnell, die Daten werden fr Sie 8Bit-.garrerel referenziert und im Tmp-Ordner gespeichert, so dass Sie spter geladen werden knnen");
        }

        private void BlackAndWhiteButton_Click(object sender, RoutedEventArgs e)
        {
            SetVolumeColorLookupTable(ColorTranslationTable.DefaultDark());
        }

        private void ColoredIsoThresholdButton_Click(object sender, RoutedEventArgs e)
        {
            SetVolumeColorLookupTable(ColorTranslationTable.IsoThreshold(iso_value_for_color));
        }

        private void BonesButton_Click(object sender, RoutedEventArgs e)
        {
            SetVolumeColorLookupTable(ColorTranslationTable.MedicalBones());
        }

        private void LoadDicomDataClicked(object sender, RoutedEventArgs routedEventArgs)
        {
            LoadDicomData();

        }

        /// <summary>
        /// The steps run in this order: load dialog, size limit, origin, optional orientation, then
        /// CheckDicomList. An early return leaves the previous volume displayed.
        /// </summary>
        private void LoadDicomData()
        {
            DicomLoadControlWindow dicomLoadControlWindow = new DicomLoadControlWindow();
            dicomLoadControlWindow.Width = 1024;
            dicomLoadControlWindow.Height = 720;
            ByteDicomList byteDicomList = null;
            // ShowDialog returns a nullable bool, so only an explicit true takes the result;
            // cancelling leaves the list null and the method returns.
            if (dicomLoadControlWindow.ShowDialog() == true)
            {
                byteDicomList = dicomLoadControlWindow.Result;
            }
            if (byteDicomList == null)
            {
                return;
            }


            if (_checkMaxDicomSize)
            {
                // Any one dimension over its limit rejects the whole load; the data is not
                // downscaled.
                if (byteDicomList.Pixels1 > maxSizeOfSides || byteDicomList.Pixels2 > maxSizeOfSides || byteDicomList.Pixels3 > MaxDimZ)
                {
                    MessageBox.Show("Anzahl der Pixel > " + maxSizeOfSides + " x "+ maxSizeOfSides +" x " + MaxDimZ + " ", "Information", MessageBoxButton.OK);
                    return;
                }
            }

            if (_setOriginToZero)
            {
                byteDicomList.SetOriginToZero();
            }
            else
            {
                // When _setOriginToZero is false, answering No keeps the list's own origin.
                var result = MessageBox.Show("Originpoint wird nach 0,0,0 gesetzt, wenn Lastenheft nicht eingehalten wird, knnen die Bilder bei der zentralen Positionsvermitteln durch Gamma-Verlust ungenau zu sehen sein!", "Origin", MessageBoxButton.YesNo);
                if (result == MessageBoxResult.Yes)
                {
                    byteDicomList.SetOriginToZero();
                }
            }

            if (_offerOrientationDialog)
            {
                var result = MessageBox.Show("Would you like to transform your medical data to match them to the resolution parameters?", "Auto correction Windows", MessageBoxButton.YesNo);
                if (result == MessageBoxResult.Yes)
                {

                    DicomOrientationControlWindow dicomOrientationControlWindow =
                        new DicomOrientationControlWindow(byteDicomList);



                    // If the orientation dialog is cancelled, the unchanged list is kept and
                    // loading goes on.
                    if (dicomOrientationControlWindow.ShowDialog() == true)
                    {
                        byteDicomList = dicomOrientationControlWindow.Result;
                    }
                }
            }
            CheckDicomList(byteDicomList);
        }

        /// <summary>
        /// Rejects null or empty lists. Width and height that are not multiples of 16 are rounded
        /// up on a worker: for 500 x 300 the loops stop at 512 and 304, and a 512 x 512 list goes
        /// through directly.
        /// </summary>
        private void CheckDicomList(ByteDicomList dicomList)
        {
            if (dicomList == null || dicomList.Count <= 0)
            {
                return;
            }

            // Only the first two dimensions are checked; the slice count is passed unchanged as
            // the third size.
            if (dicomList.Pixels1 % 16 != 0 || dicomList.Pixels2 % 16 != 0)
            {
                var worker = GarrerelBackgroundWorker.GenerateWorker(delegate(object sender, DoWorkEventArgs args)
                {
                    var dicomList1 = args.Argument as ByteDicomList;
                    int i = dicomList1.Pixels1;
                    while (i % 16 != 0)
                    {
                        i++;
                    }
                    int j = dicomList1.Pixels2;
                    while (j % 16 != 0)
                    {
                        j++;
                    }
                    // The new list is stored in args.Result and picked up by the completion
                    // delegate below.
                    args.Result = dicomList1.CreateSubSamplingDicomList(i, j, dicomList1.Count);

                }, delegate(object sender, RunWorkerCompletedEventArgs args)
                {
                    var paddedList = args.Result as ByteDicomList;
                    Trace.WriteLine("new dimensions" + paddedList.Pixels1 + "x" + paddedList.Pixels2);

                    // The old volume is removed only once the new list is ready, so it stays on
                    // screen while the new list is resampled; both branches delete before adding.
                    DeleteLastDicomData();
                    AddDicom(paddedList);
                }, delegate(object sender, RunWorkerCompletedEventArgs e2)
                {
                }, "Edditing.....", isProgressModel: false);
                worker.RunWorkerAsync(dicomList);

            }
            else
            {
                DeleteLastDicomData();
                AddDicom(dicomList);
            }
        }

        /// <summary>
        /// Builds the gradient map on a worker when it is missing; a list that already has one is
        /// bound at once on the calling thread.
        /// </summary>
        private void AddDicom(ByteDicomList dicomList)
        {
            if (dicomList.GradiantMap == null)
            {
                var worker = GarrerelBackgroundWorker.GenerateWorker(delegate(object sender, DoWorkEventArgs args)
                {
                    var dicomList1 = args.Argument as ByteDicomList;
                    if (dicomList1 == null)
                    {
                        return;
                    }
                    // Checked again inside the worker so the map is never built twice for one
                    // list.
                    if (dicomList1.GradiantMap == null)
                    {
                        dicomList1.CreateGradientMapParallel();
                    }
                    args.Result = dicomList1;
                }, delegate(object sender, RunWorkerCompletedEventArgs args)
                {
                    var dicomList1 = args.Result as ByteDicomList;
                    if (dicomList1 == null)
                    {
                        return;
                    }
                    AddDicomDirect(dicomList1);
                }, delegate(object sender, RunWorkerCompletedEventArgs e2)
                {
                }, "Loading: ", isProgressModel: false);
                worker.RunWorkerAsync(dicomList);
            }
            else
            {
                AddDicomDirect(dicomList);
            }
        }


        /// <summary>
        /// The index from AddVolumeData keys both the source data manager entry and the camera fit,
        /// so these calls must stay in this order. Any exception is shown as a message, and by then
        /// _volumeBindingIndex may already be set.
        /// </summary>
        private void AddDicomDirect(ByteDicomList dicomList)
        {
            try
            {
                _volumeBindingIndex = _viewerManager.VolumeDataRenderingSetting.AddVolumeData(dicomList.GetDicomImages8Bit(), dicomList.GradiantMap, dicomList.TransMatrixPicToSpace);
                RenderSourceDataManager.AddDicom(dicomList, _volumeBindingIndex);


                _viewerManager.RenderDataVisualisationSettings.TargetTurningToFocusFitToZoom(_volumeBindingIndex);
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.Message);
            }
        }

        /// <summary>
        /// Removes every stored list id, not just the last, and clears the volume rendering, so
        /// after this call no volume is bound.
        /// </summary>
        private void DeleteLastDicomData()
        {
            int[] ids = RenderSourceDataManager.GetDicomIds();
            RenderSourceDataManager.RemoveDicom(ids);
            _viewerManager.VolumeDataRenderingSetting.Remove();
            _volumeBindingIndex = -1;
        }

        private void SaveScreenshot()
        {
            var dialog = new SaveFileDialog();
            dialog.Filter = "*.png Format-Files|*.png";
            if (dialog.ShowDialog() == true)
            {
                // The panel's bitmap is disposed by the using block after it is saved as PNG.
                using (System.Drawing.Bitmap lastImage = _panel.GetScreenshot())
                    lastImage.Save(dialog.FileName, System.Drawing.Imaging.ImageFormat.Png);
            }
        }

        /// <summary>
        /// Writes an XML file with the voxel counts and spacings, then one PNG per slice beside it.
        /// For the path out/scan.xml the slices become out/scan0000.png, out/scan0001.png and so
        /// on.
        /// </summary>
        private void SaveDisplayData(ByteDicomList dicomlist)
        {
            SaveFileDialog dialog = new SaveFileDialog();
            dialog.Filter = "*.xml Format-Files|*.xml";
            if (dialog.ShowDialog() == true)
            {
                // The 8-bit slice images are fetched before the XML is written and saved after it
                // is closed.
                var images = dicomlist.GetDicomImages8Bit();
                String projectFile = dialog.FileName;

                XmlTextWriter writer = new XmlTextWriter(projectFile, System.Text.Encoding.UTF8);
                writer.Formatting = Formatting.Indented;
                writer.WriteStartDocument(false);

                writer.WriteComment("Physical dimension of the voxel, that is used for volume rendering, " +
                                    "because the original dicom data was relinked and edited, " +
                                    "so that text-file especially edited for best performance, if you edit this text-file, " +
                                    "than you have to be sure that the voxels size matches the image count and image ection-size");

                writer.WriteComment("X is the number of voxels on x-axes");
                writer.WriteComment("Y is the number of voxels on y-axes is usally the layer that is left out at the garrerel-dicom,");
                writer.WriteComment("Z is the number of voxels on z-axes. Z is normaly the dicom-Dimension.");

                writer.WriteStartElement("Garrerel_DicomDisplayData");

                writer.WriteComment("Number of voxels on x-axes voxels");

                writer.WriteStartElement("Pixels_X");
                writer.WriteString(dicomlist.Pixels1.ToString());
                writer.WriteEndElement();

                writer.WriteStartElement("Pixels_Y");
                writer.WriteString(dicomlist.Pixels2.ToString());
                writer.WriteEndElement();

                writer.WriteStartElement("Pixels_Z");
                writer.WriteString(dicomlist.Pixels3.ToString());
                writer.WriteEndElement();
                writer.WriteStartElement("Distance_X");
                // The "r" format with the invariant culture writes a dot decimal separator in
                // every locale and keeps enough digits to read the double back unchanged.
                writer.WriteString(dicomlist.PixelDistance1.ToString("r", CultureInfo.InvariantCulture));
                writer.WriteEndElement();
                writer.WriteStartElement("Distance_Y");
                writer.WriteString(dicomlist.PixelDistance2.ToString("r", CultureInfo.InvariantCulture));
                writer.WriteEndElement();
                writer.WriteStartElement("Distance_Z");
                writer.WriteString(dicomlist.PixelDistance3.ToString("r", CultureInfo.InvariantCulture));
                writer.WriteEndElement();

                // Closes the root element; the axis element names match the X, Y and Z comments
                // written above them.
                writer.WriteEndElement();

                writer.Flush();
                writer.Close();

                for (int i = 0; i < images.Length; i++)
                {
                    // Drops the extension and adds a four-digit zero-padded index; index 10000 and
                    // above get five digits.
                    String filename = Path.ChangeExtension(dialog.FileName, null) + i.ToString("0000") + ".png";

                    images[i].Bitmap.Save(filename, System.Drawing.Imaging.ImageFormat.Png);
                }
            }
        }

        /// <summary>
        /// Writes the list through DicomWriter and reports only success or failure; the info text
        /// it returns is not shown.
        /// </summary>
        private void SaveGarrerelFile(ByteDicomList dicomlist)
        {
            SaveFileDialog dialog = new SaveFileDialog();
            dialog.Filter = "*.garrerel Format-Files|*.garrerel";
            if (dialog.ShowDialog() == true)
            {
                string info;
                if (DicomWriter.SaveDicom(dialog.FileName, dicomlist, out info))


                    MessageBox.Show("Save successful",
                        "Information", MessageBoxButton.OK, MessageBoxImage.Information);

                else
                {
                    MessageBox.Show("Save dicom failed", "Exclamation", MessageBoxButton.OK, MessageBoxImage.Exclamation);

                }
            }

        }

        /// <summary>
        /// Uses the bound list only if GetDicom succeeds; unlike the other save buttons it does not
        /// check for null or an empty list.
        /// </summary>
        private void SaveIsoSurfaceMesh()
        {
            ByteDicomList dicomlist;
            if (RenderSourceDataManager.GetDicom(_volumeBindingIndex, out dicomlist))
                SaveIsoSurfaceMesh(iso_value_for_color, dicomlist);
        }

        private void SaveIsoSurfaceMesh(byte threshold, ByteDicomList dicomList)
        {
            var dialog = new SaveFileDialog();
            dialog.Filter = "*.off Format-Files|*.off";
            if (dialog.ShowDialog() == true)
            {
                // The title shows the threshold out of 255, for example "100/255" at the default
                // iso level.
                _backgroundWorker.Title = "Creation of editet dicom: " + threshold + "/" + 255;
                // The element order here is the one _backgroundWorker_DoWork unpacks: list, byte
                // threshold, file path.
                _backgroundWorker.RunWorkerAsync(new object[] { dicomList, threshold, dialog.FileName });
            }
        }

        /// <summary>
        /// Empty completion handler passed to GenerateWorker in the constructor.
        /// </summary>
        private void _backgroundWorker_RunWorkerCompleted_1(object sender, RunWorkerCompletedEventArgs e)
        {

        }

        /// <summary>
        /// Empty completion handler passed to GenerateWorker in the constructor.
        /// </summary>
        private void _backgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {

        }

        /// <summary>
        /// Runs the marching-cubes mesh on the export worker's thread and writes the result to the
        /// chosen file.
        /// </summary>
        private void _backgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // The argument layout must match what SaveIsoSurfaceMesh passes: the list
            // first, then the threshold boxed as a byte, then the path. Unboxing with (byte) fails
            // if element 1 is any other numeric type.
            object[] arguments = e.Argument as object[];
            ByteDicomList dicomList = arguments[0] as ByteDicomList;
            byte threshold = (byte)arguments[1];
            string path = arguments[2] as string;
            MarchingCubes<GarrerelTriangle> marchingCubes = new MarchingCubes<GarrerelTriangle>();
            // The byte threshold is multiplied by ByteDicom._cc8to12 and cast to ushort, the iso
            // level type GenerateMesh takes; the list is passed by ref.
            var list = marchingCubes.GenerateMesh(ref dicomList, (ushort)(ByteDicom._cc8to12 * threshold));
            // The mesh is written in OFF format to the chosen path; the save dialog offers .off.
            GarrerelIoTrianglesFunctionsX<GarrerelTriangle>.Create().SaveTriangles(list, TriangleFileExtensions.off, new FileInfo(path));
        }
    }
}
