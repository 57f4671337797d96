/*
 * Holds one selected file or folder for later processing: the constructor records its name and
 * full source path and classifies its type once, while the destination path, workstation number
 * and external-server flag stay settable afterwards. A path that exists as a directory, or one
 * passed with the folder flag, is classed as a folder; otherwise the extension picks the type.
 */
using Calleno.MMICommon.Tools;
using static Calleno.MMICommon.Tools.Disk;
using System.IO;

namespace Calleno.IPlugins
{
    public class SelectFileInfo
    {
        #region Private

        private bool m_bFolder          = false;
        private string m_FileName;
        private string m_FileSourcePath; // FileInfo.FullName
        private string m_FileDstPath;
        private EFileType m_FileType;

        private int  m_nWorkStationNum; // 預設由第一站開始部分加工
        private bool m_bToExternalServer  = false; // 預設不放到外部Server上

        #endregion

        #region Property

        public string FileName
        {
            get { return m_FileName; }
        }
        public string FileSourcePath
        {
            get { return m_FileSourcePath; }
        }
        public string FileDstPath
        {
            get { return m_FileDstPath; }
            // The constructor never assigns this, so it stays null until a caller sets it.
            set { m_FileDstPath = value; }
        }
        public EFileType FileType
        {
            get { return m_FileType; }
        }
        public int WorkStationNum
        {
            get { return m_nWorkStationNum; }
            set { m_nWorkStationNum = value; }
        }
        public bool bToExternalServer
        {
            get { return m_bToExternalServer; }
            set { m_bToExternalServer = value; }
        }

        #endregion

        public SelectFileInfo(string szSelectItemFullPath)
            :
            this(szSelectItemFullPath, false)
        {

        }
        /// <summary>
        /// The folder flag must be stored before GetFileType runs, because GetFileType reads it.
        /// </summary>
        public SelectFileInfo(string szSelectItemFullPath, bool bFolder)
        {

            m_bFolder = bFolder;

            m_FileName = Path.GetFileName(szSelectItemFullPath);

            m_FileSourcePath = szSelectItemFullPath;

            m_nWorkStationNum = 1;
            m_bToExternalServer = false;

            m_FileType = GetFileType(szSelectItemFullPath);

        }

        /// <summary>
        /// Checks run in a fixed order and the first match wins: an existing directory, then the
        /// folder flag, then the fixed extensions, then the configured default extension. For
        /// example, "a.cyc" gives Cycle, and an unmatched extension gives Undefined.
        /// </summary>
        private EFileType GetFileType(string szFileFullPath)
        {
            if (Dir.Exist(szFileFullPath))
            {
                return EFileType.Folder;
            }


            string szFileName = Path.GetFileName(szFileFullPath);
            // Path.GetExtension keeps the leading dot, which is why the comparisons below include
            // it.
            string szExtName = Path.GetExtension(szFileName);

            if (this.m_bFolder)
                return EFileType.Folder;

            if (Str.Equ(szExtName, ".jpg", true) || Str.Equ(szExtName, ".bmp", true))
                return EFileType.Label;

            if (Str.Equ(szExtName, ".cyc", true))
                return EFileType.Cycle;

            if (Str.Equ(szExtName, ".xml", true))
                return EFileType.Xml;

            if(Str.Equ( szExtName, GlobalVariable.DefaultExtensionName, true))
                return EFileType.NC;

            return EFileType.Undefined;
        }
    }
}
