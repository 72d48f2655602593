// Plain stand-in for the host program's volume renderer (GARREREL_Viewer_Source_2, not served by any registry):
// it keeps the volumes, the colour table and the focused volume for RenderPanelGui, and renders nothing in 3-D.
using System;
using System.Collections.Generic;
using System.Numerics;
using GARREREL_ByteBitmap.GreyValueLookUpTables;
using GARREREL_DicomImport;

namespace GARREREL_Viewer_Source_2
{
    public class ViewerManager
    {
        public ViewerManager()
        {
            VolumeDataRenderingSetting = new VolumeDataRenderingSetting(this);
            RenderDataVisualisationSettings = new RenderDataVisualisationSettings(this);
        }

        public VolumeDataRenderingSetting VolumeDataRenderingSetting { get; }

        public RenderDataVisualisationSettings RenderDataVisualisationSettings { get; }

        /// <summary>Raised when what the panel shows changes.</summary>
        public event EventHandler Changed;

        internal void OnChanged()
        {
            Changed?.Invoke(this, EventArgs.Empty);
        }
    }

    public class VolumeDataRenderingSetting
    {
        private readonly ViewerManager _viewerManager;
        private int _nextIndex;

        internal VolumeDataRenderingSetting(ViewerManager viewerManager)
        {
            _viewerManager = viewerManager;
        }

        /// <summary>The slices of each volume, by index.</summary>
        public Dictionary<int, ByteDicom[]> Volumes { get; } = new Dictionary<int, ByteDicom[]>();

        public ColorTranslationTable ColorTranslationTable { get; private set; }

        public int AddVolumeData(ByteDicom[] images, byte[][] gradiantMap, Matrix4x4 transMatrixPicToSpace)
        {
            Volumes[_nextIndex] = images;
            _viewerManager.OnChanged();
            return _nextIndex++;
        }

        public void Remove()
        {
            Volumes.Clear();
            _viewerManager.OnChanged();
        }

        public void SetDicomColorTranslationTable(ColorTranslationTable colorTranslationTable)
        {
            ColorTranslationTable = colorTranslationTable;
            _viewerManager.OnChanged();
        }
    }

    public class RenderDataVisualisationSettings
    {
        private readonly ViewerManager _viewerManager;

        internal RenderDataVisualisationSettings(ViewerManager viewerManager)
        {
            _viewerManager = viewerManager;
        }

        public int FocusedIndex { get; private set; } = -1;

        public void TargetTurningToFocusFitToZoom(int index)
        {
            FocusedIndex = index;
            _viewerManager.OnChanged();
        }
    }
}
