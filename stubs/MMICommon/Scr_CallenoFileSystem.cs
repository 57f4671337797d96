// Stand-in for the host HMI's file list (Calleno.MMICommon.Scr_CallenoFileSystem): an ordinary
// ListView of the folders and files of the current folder. A double click enters a folder ("..":
// the parent); the selection is the names of the selected entries.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace Calleno.MMICommon
{
    public class Scr_CallenoFileSystem : UserControl
    {
        public delegate void RefreshEventHandler();

        public event RefreshEventHandler OnRefreshStart;
        public event RefreshEventHandler OnRefreshFinished;

        private const string PARENT = "..";
        private readonly ListView m_LstFile = new ListView();
        private string m_szCurrentPath = "";
        private string m_szFilter = "*.*";
        private bool m_bShowFolder = true;

        public Scr_CallenoFileSystem()
        {
            m_LstFile.Dock = DockStyle.Fill;
            m_LstFile.View = View.Details;
            m_LstFile.FullRowSelect = true;
            m_LstFile.HideSelection = false;
            m_LstFile.Columns.Add("Name", 400);
            m_LstFile.Columns.Add("Size", 120);
            m_LstFile.Columns.Add("Date", 200);
            m_LstFile.DoubleClick += m_LstFile_DoubleClick;
            Controls.Add(m_LstFile);
        }

        public void SetDefaultPath(string szPath)
        {
            m_szCurrentPath = Path.GetFullPath(szPath);
            RefreshList();
        }

        public void SetLayout(Point location, Size size, bool bReserved)
        {
            Location = location;
            Size = size;
        }

        public void SetFileListProperty(bool bMultiSelect, bool bShowFolder, bool bReserved)
        {
            m_LstFile.MultiSelect = bMultiSelect;
            m_bShowFolder = bShowFolder;
        }

        public void SetFilter(string szFilter)
        {
            m_szFilter = szFilter;
            RefreshList();
        }

        public string GetCurrentPath()
        {
            return m_szCurrentPath;
        }

        public void RefreshList()
        {
            if (OnRefreshStart != null) { OnRefreshStart(); }
            m_LstFile.BeginUpdate();
            m_LstFile.Items.Clear();
            if (Directory.Exists(m_szCurrentPath))
            {
                m_LstFile.Items.Add(PARENT);
                if (m_bShowFolder)
                {
                    foreach (DirectoryInfo dir in SortByName(new DirectoryInfo(m_szCurrentPath).GetDirectories()))
                    {
                        m_LstFile.Items.Add(new ListViewItem(new string[] { dir.Name, "<DIR>", dir.LastWriteTime.ToString() }));
                    }
                }
                foreach (FileInfo file in SortByName(new DirectoryInfo(m_szCurrentPath).GetFiles(m_szFilter)))
                {
                    m_LstFile.Items.Add(new ListViewItem(new string[] { file.Name, file.Length.ToString(), file.LastWriteTime.ToString() }));
                }
            }
            m_LstFile.EndUpdate();
            if (OnRefreshFinished != null) { OnRefreshFinished(); }
        }

        public void SelectAll()
        {
            foreach (ListViewItem item in m_LstFile.Items) { item.Selected = item.Text != PARENT; }
        }

        public void CancelSelectAll()
        {
            m_LstFile.SelectedItems.Clear();
        }

        /// <summary>the names of the selected folders and files, in the current folder</summary>
        public List<string> GetSelectFileName()
        {
            List<string> lstName = new List<string>();
            foreach (ListViewItem item in m_LstFile.SelectedItems)
            {
                if (item.Text != PARENT) { lstName.Add(item.Text); }
            }
            return lstName;
        }

        private static T[] SortByName<T>(T[] infos) where T : FileSystemInfo
        {
            Array.Sort(infos, (a, b) => string.CompareOrdinal(a.Name, b.Name));
            return infos;
        }

        private void m_LstFile_DoubleClick(object sender, EventArgs e)
        {
            if (m_LstFile.SelectedItems.Count != 1) { return; }
            string szPath = Path.Combine(m_szCurrentPath, m_LstFile.SelectedItems[0].Text);
            if (!Directory.Exists(szPath)) { return; }
            SetDefaultPath(szPath);
        }
    }
}
