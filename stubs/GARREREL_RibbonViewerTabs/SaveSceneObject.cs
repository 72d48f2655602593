// Plain stand-in for the host program's .ktcax scene (GARREREL_RibbonViewerTabs, not served by any registry):
// an XML file, root <Scene>, with a <Volume file="..."/> for each .garrerel volume, relative to the scene file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using GARREREL_DicomImport;
using GARREREL_Viewer_Source_2;

namespace GARREREL_RibbonViewerTabs.SceneSave
{
    public class SaveSceneObject
    {
        public List<ByteDicomList> Volumes { get; } = new List<ByteDicomList>();

        /// <summary>Reads the scene and its volumes with their gradient maps; null when any can't be read.</summary>
        public static SaveSceneObject Load(string path)
        {
            SaveSceneObject scene = new SaveSceneObject();
            XmlDocument document = new XmlDocument();
            try
            {
                document.Load(path);
            }
            catch (Exception exception) when (exception is XmlException || exception is IOException)
            {
                return null;
            }
            foreach (XmlElement volume in document.SelectNodes("/Scene/Volume"))
            {
                ByteDicomList dicomList;
                string info;
                if (!DicomReader.ReadGarrerelDicomListFile(Path.Combine(Path.GetDirectoryName(Path.GetFullPath(path)), volume.GetAttribute("file")), out dicomList, out info))
                {
                    return null;
                }
                dicomList.CreateGradientMapParallel();
                scene.Volumes.Add(dicomList);
            }
            return scene;
        }

        /// <summary>Adds the scene's volumes to the viewer and registers each under its viewer index.</summary>
        public static void InitSaveSceneObject(SaveSceneObject scene, ViewerManager viewerManager, RenderSourceDataManager renderSourceDataManager)
        {
            foreach (ByteDicomList dicomList in scene.Volumes)
            {
                int index = viewerManager.VolumeDataRenderingSetting.AddVolumeData(dicomList.GetDicomImages8Bit(), dicomList.GradiantMap, dicomList.TransMatrixPicToSpace);
                renderSourceDataManager.AddDicom(dicomList, index);
            }
        }
    }
}
