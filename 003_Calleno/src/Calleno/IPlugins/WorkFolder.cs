/*
 * Value type that describes one working folder: its relative path, the files chosen in it, a
 * selection flag and a work index.
 */
using System.Collections.Generic;

namespace Calleno.IPlugins
{
    public struct WorkFolder
    {
        public string RelativePath;
        public List<SelectFileInfo> FileList;
        public bool bSelected;
        public string WorkIndex;
        /// <summary>
        /// Use this constructor, because default(WorkFolder) leaves FileList null.
        /// </summary>
        public WorkFolder(string szRelativePath)
        {
            RelativePath = szRelativePath;
            FileList = new List<SelectFileInfo>();
            bSelected = false;
            WorkIndex = string.Empty;
        }
        public override string ToString()
        {
            return "Files: " + FileList.Count + " Path:" + RelativePath;
        }
    }
}
