/*
 * Holds the cross-backup settings, lists of named batches for the PC-to-CNC and CNC-to-PC
 * directions, and reads and writes them as an XML file. CreateConfig builds a new document into
 * m_xdoc from both lists and saves it indented. LoadConfig parses a file into m_xdoc and
 * readXmlIntoConfig rebuilds both lists from it. The element builders and readers share m_xdoc and
 * the element-name constants, so the layout written (CrossBackup, then Pc2Cnc or Cnc2Pc, Batches,
 * Batch, then Name, FileBackup and FolderBackup with PcLoc and CncLoc) is the layout read back.
 */
namespace CustomBackup
{
    using System;
    using System.Collections.Generic;
    using System.Xml;

    using static Calleno.MMICommon.Tools.Disk;

    /// <summary>
    /// A struct, so copies share the same two list objects; changing a list through one copy shows
    /// in every copy.
    /// </summary>
    public struct Batch
    {
        public string Name;
        public List<BackupLocation> FileBackup;
        public List<BackupLocation> FolderBackup;

        public Batch(string szName, List<BackupLocation> fileBackup, List<BackupLocation> folderBackup)
        {
            this.Name = szName;
            this.FileBackup = fileBackup;
            this.FolderBackup = folderBackup;
        }
    }

    public struct BackupLocation
    {
        public string PcLoc;
        public string CncLoc;

        public BackupLocation(string pcLoc, string cncLoc)
        {
            this.PcLoc = pcLoc;
            this.CncLoc = cncLoc;
        }
    }

    public class CrossBackupConfig
    {
        //XML element name
        private const string XMLRoot = "CrossBackup",
            XMLPc2Cnc = "Pc2Cnc",
            XMLCnc2Pc = "Cnc2Pc",
            XMLBatches = "Batches",
            XMLBatch = "Batch",
            XMLBatchName = "Name",
            XMLFileBackup = "FileBackup",
            XMLFolderBackup = "FolderBackup",
            XMLPcLoc = "PcLoc",
            XMLCncLoc = "CncLoc";

        private List<Batch> m_Pc2CncBatch,m_Cnc2PcBatch;
        private XmlDocument m_xdoc;

        /// <summary>
        /// Return Pc2Cnc BackInfo
        /// </summary>
        public List<Batch> Pc2Cnc
        {
            get { return m_Pc2CncBatch; }
            set { m_Pc2CncBatch = value; }
        }

        /// <summary>
        /// Return Cnc2Pc BackInfo
        /// </summary>
        public List<Batch> Cnc2Pc
        {
            get { return m_Cnc2PcBatch; }
            set { m_Cnc2PcBatch = value; }
        }

        /// <summary>
        /// Default constructor
        /// </summary>
        public CrossBackupConfig()
        {
            // Both lists start empty, never null, so CreateConfig can run before any load.
            initialize(new List<Batch>(),new List<Batch>());
        }

        /// <summary>
        /// Constructor with assign config path
        /// </summary>
        /// <param name="szConfigPath"></param>
        public CrossBackupConfig(string szConfigPath)
        {
            initialize(new List<Batch>(), new List<Batch>());
            // If the file is missing or can't be parsed, the lists stay empty.
            this.LoadConfig(szConfigPath);
        }

        /// <summary>
        /// Create a config file in full path
        /// </summary>
        /// <param name="szFullPath"></param>
        public void CreateConfig(string szFullPath)
        {
            m_xdoc = new XmlDocument();

            //Setting
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;                         // 縮排
            settings.IndentChars = "  ";                    // Tab間隔格式
            settings.NewLineChars = "\r\n";                 // 換行字元
            settings.NewLineHandling = NewLineHandling.Replace;// 處理字串中換行標記的方式
            
            //Create Document and Root Node
            m_xdoc.AppendChild(m_xdoc.CreateXmlDeclaration("1.0", "utf-8", String.Empty));
            XmlElement root = m_xdoc.CreateElement(XMLRoot);
            m_xdoc.AppendChild(root);

            //Create Pc to Cnc Node
            XmlElement PcToCncNode = m_xdoc.CreateElement(XMLPc2Cnc);
            root.AppendChild(PcToCncNode);

            //Create Batches Node
            XmlElement PcToCncBatches = m_xdoc.CreateElement(XMLBatches);
            PcToCncNode.AppendChild(PcToCncBatches);

            //Create Each Batch Node
            foreach (var batch in m_Pc2CncBatch)
            {
                // createBatchElement builds nodes from m_xdoc, so m_xdoc must already be the new
                // document made at the start of this method.
                XmlElement node = createBatchElement(batch);
                PcToCncBatches.AppendChild(node);
            }

            //Create Cnc to Pc Node
            XmlElement CncToPcNode = m_xdoc.CreateElement(XMLCnc2Pc);
            root.AppendChild(CncToPcNode);

            //Create Batches Node
            XmlElement CncToPcBatches = m_xdoc.CreateElement(XMLBatches);
            CncToPcNode.AppendChild(CncToPcBatches);

            //Create Each Batch Node
            foreach (var batch in m_Cnc2PcBatch)
            {
                XmlElement node = createBatchElement(batch);
                CncToPcBatches.AppendChild(node);
            }

            try
            {
                using (XmlWriter writer = XmlWriter.Create(szFullPath, settings))
                {
                    m_xdoc.PreserveWhitespace = false;
                    m_xdoc.Save(writer);
                }
            }
            catch (Exception ex)
            {
                // Write errors only go to the console; the caller gets no exception or result.
                Console.WriteLine(ex.GetType().Name + ex.Message + ex.InnerException);
            }
        }

        /// <summary>
        /// Open a config file at assign path
        /// </summary>
        /// <param name="szFullPath"></param>
        public void LoadConfig(string szFullPath)
        {
            // A missing or unparsable file leaves both lists as they were. Errors while reading a
            // parsed document are not caught here.
            if (!File.Exist(szFullPath)) { return; }

            m_xdoc = new XmlDocument();
            try
            {
                using (XmlReader reader = XmlReader.Create(szFullPath))
                {
                    m_xdoc.PreserveWhitespace = false;
                    m_xdoc.Load(reader);
                }
            }
            catch (Exception)
            {
                return;
            }

            readXmlIntoConfig();   
        }

        #region Internal Method
        private void initialize(List<Batch> pc2Cnc, List<Batch> cnc2Pc) 
        {
            // The lists are copied into new List objects, so later changes to the lists passed in
            // don't reach this config. The Batch values share their inner lists.
            this.Pc2Cnc = new List<Batch>(pc2Cnc);
            this.Cnc2Pc = new List<Batch>(cnc2Pc);
        }

        private XmlElement createBatchElement(Batch batch) 
        {
            XmlElement batchNode = m_xdoc.CreateElement(XMLBatch);

            //Batch Name Info
            XmlElement batchName = m_xdoc.CreateElement(XMLBatchName);
            batchName.InnerText = batch.Name;
            batchNode.AppendChild(batchName);

            //All File Backup List
            foreach (BackupLocation backup in batch.FileBackup)
            {
                XmlElement node = createBackupElement(backup, XMLFileBackup);
                batchNode.AppendChild(node);
            }

            //All Folder Backup List
            foreach (BackupLocation backup in batch.FolderBackup)
            {
                XmlElement node = createBackupElement(backup, XMLFolderBackup);
                batchNode.AppendChild(node);
            }
            return batchNode;
        }
       
        private XmlElement createBackupElement( BackupLocation backup,string ElementName)            
        {
            XmlElement nodeType = m_xdoc.CreateElement(ElementName);

            XmlElement nodePcLoc = m_xdoc.CreateElement(XMLPcLoc);
            nodePcLoc.InnerText = backup.PcLoc;
            nodeType.AppendChild(nodePcLoc);

            XmlElement nodeCncLoc = m_xdoc.CreateElement(XMLCncLoc);
            nodeCncLoc.InnerText = backup.CncLoc;
            nodeType.AppendChild(nodeCncLoc);
            return nodeType;
        }

        private void readXmlIntoConfig() 
        {
            XmlElement root = m_xdoc.DocumentElement;

            //Pc2Cnc Node
            XmlElement nodePc2Cnc = (XmlElement)root.SelectSingleNode(XMLPc2Cnc);
            // The Pc2Cnc section and its Batches child are expected; without them this line
            // throws. A missing Cnc2Pc section gives an empty list instead.
            XmlElement pc2cncNode = (XmlElement)nodePc2Cnc.SelectSingleNode(XMLBatches);
            List<Batch> pc2cncBatch = getBatches(pc2cncNode);
            Pc2Cnc = pc2cncBatch;

            //Cnc2Pc Node
            XmlElement nodeCnc2Pc = (XmlElement)root.SelectSingleNode(XMLCnc2Pc);
            XmlElement cnc2pcNode = nodeCnc2Pc == null ? null : (XmlElement)nodeCnc2Pc.SelectSingleNode(XMLBatches);
            List<Batch> cnc2pcBatch = getBatches(cnc2pcNode);
            Cnc2Pc = cnc2pcBatch;
        }

        private List<Batch> getBatches(XmlElement backupElement)
        {
            List<Batch> batches = new List<Batch>();
            if (backupElement == null) { return batches; }

            XmlNodeList nodeBatches = backupElement.SelectNodes(XMLBatch);
            foreach (XmlNode nodeBatch in nodeBatches)
            {
                XmlElement eleBatch = (XmlElement)nodeBatch;
                Batch singleBatch = getSingleBatch(eleBatch);
                batches.Add(singleBatch);
            }
            return batches;
        }

        private Batch getSingleBatch(XmlElement eleBatch)
        {
            string name = string.Empty;
            XmlElement batchName = (XmlElement)eleBatch.SelectSingleNode(XMLBatchName);
            // A batch with no Name element keeps an empty name.
            if (batchName != null) 
            { 
                name = batchName.InnerText; 
            }

            XmlNodeList nodeFileBackups = eleBatch.SelectNodes(XMLFileBackup);
            List<BackupLocation> fileBackups = new List<BackupLocation>();
            foreach (XmlNode nodeFileBackup in nodeFileBackups)
            {
                XmlElement FileBackup = (XmlElement)nodeFileBackup;
                BackupLocation item = getBackupInfo(FileBackup);
                fileBackups.Add(item);
            }

            XmlNodeList nodeFolderBackups = eleBatch.SelectNodes(XMLFolderBackup);
            List<BackupLocation> folderbackups = new List<BackupLocation>();
            foreach (XmlNode nodeFolderBackup in nodeFolderBackups)
            {
                XmlElement FolderBackup = (XmlElement)nodeFolderBackup;
                BackupLocation item = getBackupInfo(FolderBackup);
                folderbackups.Add(item);
            }

            Batch newBatch = new Batch(name, fileBackups, folderbackups);
            return newBatch;
        }

        private BackupLocation getBackupInfo(XmlElement ele) 
        {
            // Both PcLoc and CncLoc children are expected; a missing one throws while reading.
            BackupLocation backupLoc = new BackupLocation(string.Empty, string.Empty);
            XmlElement nodePcLoc = (XmlElement)ele.SelectSingleNode(XMLPcLoc);
            backupLoc.PcLoc = nodePcLoc.InnerText;

            XmlElement nodeCncLoc = (XmlElement)ele.SelectSingleNode(XMLCncLoc);
            backupLoc.CncLoc = nodeCncLoc.InnerText;

            return backupLoc;
        }
        #endregion
    }
}
