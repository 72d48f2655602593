// Replacement for the outside library GARREREL_RibbonViewerTabs, which no registry serves: binds each viewer
// volume index to the list it was made from.
using System.Collections.Generic;
using System.Linq;
using GARREREL_DicomImport;

namespace GARREREL_RibbonViewerTabs
{
    public class RenderSourceDataManager
    {
        private readonly Dictionary<int, ByteDicomList> _dicoms = new Dictionary<int, ByteDicomList>();

        public void AddDicom(ByteDicomList dicomList, int index)
        {
            _dicoms[index] = dicomList;
        }

        public bool GetDicom(int index, out ByteDicomList dicomList)
        {
            return _dicoms.TryGetValue(index, out dicomList);
        }

        public int[] GetDicomIds()
        {
            return _dicoms.Keys.ToArray();
        }

        public void RemoveDicom(int[] indexes)
        {
            foreach (int index in indexes)
            {
                _dicoms.Remove(index);
            }
        }
    }
}
