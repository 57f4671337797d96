/*
 * Keeps the shared panel work list in GlobalVariable.PanelInfoList and moves it to and from XML
 * documents whose root is CycleFile. Loading reads a file through CheckXmlEncoding, turns each
 * Cycle element into a SheetInfo in SetXmlInfoToList, and merges that batch into the shared list
 * through AddSheetInfo. SavePanelXml writes the whole list back to the working-list file path.
 * Label cycle files sit in the work index's Xml folder, resolved by the CncFileSyncer field, and
 * hold Cycle_Label entries with LabelName, X and Y fields. The page-count helpers split a list
 * into pages of a given row count.
 */
namespace Calleno.IPlugins
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Xml;

    using Calleno.OpenCNC;
    using static Calleno.OpenCNC.Cnc;
    using System.Xml.XPath;
    using static Calleno.MMICommon.Tools.Disk;
    using Calleno.MMICommon;
    using File = System.IO.File;
    /// <summary>
    /// Processing
    /// </summary>
    public class WorkinglistManager
    {
        /// <summary>
        /// Used only for its folder and path rules, so label files resolve to the same
        /// DataFolder\WorkIndex\Xml\ folder that the syncer later copies from.
        /// </summary>
        private CncFileSyncer m_FileSyncer = new CncFileSyncer();
        /// <summary>
        /// WorkinglistManager constructor
        /// </summary>
        public WorkinglistManager()
        {
        }
        /// <summary>
        /// Adding PanelInfo to Global variable accoung to type
        /// </summary>
        /// <param name="PanelInfoList"></param>
        /// <param name="ListAddType"></param>
        public void AddSheetInfo(List<SheetInfo> PanelInfoList, EAddWorkinglistItemType ListAddType)
        {
            // None of these cases clears the shared list, RefreshAllList included, so a caller
            // that wants a fresh list must empty it before calling.
            switch (ListAddType)
            {
                case EAddWorkinglistItemType.RefreshAllList:
                case EAddWorkinglistItemType.AddNewItemAfterList:
                    GlobalVariable.PanelInfoList.AddRange(PanelInfoList);
                    break;

                case EAddWorkinglistItemType.AddItemFromSpecifyIndex:
                    // The register value is used unchanged as a zero-based insertion index; a
                    // value below zero or above the list count makes InsertRange throw.
                    int nRowID = PLC.RRegister[GlobalVariable.R_CurrentProcessPanel];
                    GlobalVariable.PanelInfoList.InsertRange(nRowID, PanelInfoList);
                    break;

                default:
                    GlobalVariable.PanelInfoList.AddRange(PanelInfoList);
                    break;
            }
        }
        /// <summary>
        /// Change the order of the Panel and save to xml
        /// </summary>
        /// <param name="nChosenRowID"></param>
        /// <param name="nDstRowID"></param>
        public void ChangePanelDataSequence(ref int nChosenRowID, int nDstRowID)
        {
            // nChosenRowID is one-based, so the row must lie in 1..Count. nDstRowID is taken as a
            // one-based row as well.
            if (nChosenRowID > GlobalVariable.PanelInfoList.Count)
                return;
            if (nChosenRowID < 1)
                return;
            int nFirstIdx = nChosenRowID - 1;
            int nSecondIdx = nDstRowID - 1;
            // The Station values are read before the swap and written back by position afterwards,
            // so stations stay with the rows and only the panel data moves. For example, swapping
            // row 1 (station 1) with row 3 (station 2) leaves row 1 at station 1 with the old row
            // 3 panel.
            int StationOfFisrt = GlobalVariable.PanelInfoList[nFirstIdx].Station;
            int StationOfSecond = GlobalVariable.PanelInfoList[nSecondIdx].Station;
            SheetInfo tempInfo = GlobalVariable.PanelInfoList[nFirstIdx];
            GlobalVariable.PanelInfoList[nFirstIdx] = GlobalVariable.PanelInfoList[nSecondIdx];
            GlobalVariable.PanelInfoList[nSecondIdx] = tempInfo;
            GlobalVariable.PanelInfoList[nFirstIdx].Station = StationOfFisrt;
            GlobalVariable.PanelInfoList[nSecondIdx].Station = StationOfSecond;
            // The new order is saved at once, and the ref parameter then follows the moved panel
            // so the caller's selection stays on it.
            SavePanelXml(GlobalVariable.PanelInfoList);
            nChosenRowID = nDstRowID;
        }
        /// <summary>
        /// Save the Panel to xml format
        /// </summary>
        /// <param name="sheetList">Panel List</param>
        public void SavePanelXml(List<SheetInfo> sheetList)
        {
            XmlDocument xdoc = new XmlDocument();
            XmlElement rootElement = xdoc.CreateElement("CycleFile");
            xdoc.AppendChild(rootElement);

            // Each panel becomes one Cycle element holding named Field children. These are the
            // names SetXmlInfoToList looks up, so a field renamed here must also be renamed there.
            for (int idx = 0; idx < sheetList.Count; idx++)
            {
                XmlElement NodeCycle = xdoc.CreateElement("Cycle");
                NodeCycle.SetAttribute("Name", "Cycle_List");
                rootElement.AppendChild(NodeCycle);

                XmlElement idField = xdoc.CreateElement("Field");
                idField.SetAttribute("Name", "PlateID");
                idField.SetAttribute("Value", sheetList[idx].PlateID);
                NodeCycle.AppendChild(idField);

                XmlElement labelField = xdoc.CreateElement("Field");
                labelField.SetAttribute("Name", "LabelName");
                labelField.SetAttribute("Value", sheetList[idx].LabelName);
                NodeCycle.AppendChild(labelField);

                XmlElement imageFiled = xdoc.CreateElement("Field");
                imageFiled.SetAttribute("Name", "LargeImage");
                imageFiled.SetAttribute("Value", sheetList[idx].LargeImage);
                NodeCycle.AppendChild(imageFiled);

                XmlElement colorField = xdoc.CreateElement("Field");
                colorField.SetAttribute("Name", "Color");
                colorField.SetAttribute("Value", sheetList[idx].Color);
                NodeCycle.AppendChild(colorField);

                XmlElement thicknessField = xdoc.CreateElement("Field");
                thicknessField.SetAttribute("Name", "Thickness");
                thicknessField.SetAttribute("Value", sheetList[idx].Thickness);
                NodeCycle.AppendChild(thicknessField);

                XmlElement repeatTimesField = xdoc.CreateElement("Field");
                repeatTimesField.SetAttribute("Name", "RepeatTimes");
                // Numbers are written with ToString so that int.Parse can read them back on load.
                repeatTimesField.SetAttribute("Value", sheetList[idx].nPanelRepeatTimes.ToString());
                NodeCycle.AppendChild(repeatTimesField);

                XmlElement stationField = xdoc.CreateElement("Field");
                stationField.SetAttribute("Name", "Station");
                stationField.SetAttribute("Value", sheetList[idx].Station.ToString());
                NodeCycle.AppendChild(stationField);

                XmlElement PanelState = xdoc.CreateElement("Field");
                PanelState.SetAttribute("Name", "PanelState");
                PanelState.SetAttribute("Value", sheetList[idx].PanelState.ToString());
                NodeCycle.AppendChild(PanelState);

                XmlElement WorkIndex = xdoc.CreateElement("Field");
                WorkIndex.SetAttribute("Name", "WorkIndex");
                WorkIndex.SetAttribute("Value", sheetList[idx].WorkIndex);
                NodeCycle.AppendChild(WorkIndex);
            }

            string szDir = Path.GetDirectoryName(GlobalVariable.Params.szWorkinglistFilePath);
            // If the folder can't be created, the method returns without saving and without
            // reporting it.
            if (!Dir.Exist(szDir, true))
            {
                try
                {
                    Dir.CheckAndCreate(szDir);
                }
                catch (System.Exception)
                {
                    return;
                }
            }
            xdoc.Save(GlobalVariable.Params.szWorkinglistFilePath);
        }
        /// <summary>
        /// Save the Label to workIndex(label) xml file
        /// </summary>
        /// <param name="sheetLabelList"></param>
        /// <param name="cycName"></param>
        /// <param name="szWorkIndex"></param>
        public void SaveLabelXml(List<string> sheetLabelList, string cycName, string szWorkIndex)
        {
            // An empty label list writes no file at all, so an older cycle file of the same name
            // is left as it is.
            if (sheetLabelList.Count <= 0)
                return;

            XmlDocument xdoc = new XmlDocument();
            XmlElement rootElement = xdoc.CreateElement("CycleFile");
            xdoc.AppendChild(rootElement);

            for (int idx = 0; idx < sheetLabelList.Count; idx++)
            {
                XmlElement NodeCycle = xdoc.CreateElement("Cycle");
                NodeCycle.SetAttribute("Name", "Cycle_Label");
                rootElement.AppendChild(NodeCycle);

                XmlElement labelNameField = xdoc.CreateElement("Field");
                labelNameField.SetAttribute("Name", "LabelName");
                labelNameField.SetAttribute("Value", sheetLabelList[idx]);
                NodeCycle.AppendChild(labelNameField);

                // Every label is written at X = 0 and Y = 0. Real positions come only from files
                // edited elsewhere and read by GetLabelLocationFromCycle.
                XmlElement xField = xdoc.CreateElement("Field");
                xField.SetAttribute("Name", "X");
                xField.SetAttribute("Value", "0");
                NodeCycle.AppendChild(xField);

                XmlElement yField = xdoc.CreateElement("Field");
                yField.SetAttribute("Name", "Y");
                yField.SetAttribute("Value", "0");
                NodeCycle.AppendChild(yField);
            }
            string szDir = m_FileSyncer.GetFolderPath(
                                        szWorkIndex,
                                        EFileType.Cycle);
            if (!Directory.Exists(szDir)) 
            {
                try
                {
                    Directory.CreateDirectory(szDir);
                }
                catch (System.Exception)
                {
                    return;
                }
            }

            // Plain concatenation works because GetFolderPath ends the folder with a backslash,
            // e.g. "...\\W01\\Xml\\" + "A.cyc".
            string szFullPath = szDir + cycName;
            xdoc.Save(szFullPath);
        }

        /// <summary>
        /// Load Panel information from xml file
        /// </summary>
        /// <param name="szfilePath"></param>
        /// <returns></returns>
        public bool LoadPanelInfo(string szfilePath)
        {
            // False covers both a missing file and any parse or number error. Panels read before
            // an error are not added, since the merge happens only after all Cycle nodes are read.
            if (!File.Exists(szfilePath))
                return false;

            try
            {
                SetXmlInfoToList(szfilePath, string.Empty);
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// return the pages that labelNumber labels fill at labelRow a page
        /// </summary>
        /// <param name="LabelList"></param>
        /// <returns></returns>
        public int CalculcateTotalLabelNumber(List<string> LabelList, int nLabelRow) 
        {
            // This is a ceiling division with a floor of one page. For example, 5 labels at 2 rows
            // a page give (5 - 1) / 2 + 1 = 3 pages; no labels, or a row count of zero or less,
            // still give 1.
            if (nLabelRow <= 0)
                return 1;
            int nLabelPageCount;
            int LabelNumber = LabelList.Count;
            if (LabelNumber <= 0)
                return 1;
            else
            {
                nLabelPageCount = (LabelNumber - 1) / nLabelRow + 1;
                return nLabelPageCount;
            }
        }
        public int CalculateTotalPageNumber(int nPanelRow)
        {
            if (nPanelRow <= 0)
                return 1;
            int nPanelPageCount;
            int PanelCount = GlobalVariable.PanelInfoList.Count;
            if (PanelCount <= 0)
                return 1;
            else
            {
                // Same rule as the label count, e.g. 7 panels at 3 rows give 3 pages, 6 give 2.
                nPanelPageCount = (PanelCount - 1) / nPanelRow + 1;
                return nPanelPageCount;
            }
        }
        /// <summary>
        /// Update panelList with xml file factors
        /// </summary>
        /// <param name="szXmlFilePath"></param>
        /// <param name="szWorkIndex"></param>
        public void LoadPanelInfoFromXmlFile(string szXmlFilePath, string szWorkIndex)
        {
            try
            {
                // Panels with no WorkIndex field take szWorkIndex. Errors are shown to the user as
                // a message box instead of being returned.
                SetXmlInfoToList(szXmlFilePath, szWorkIndex);
            }
            catch (System.Exception)
            {
                ShowMessageBox.Show("Xml Format Error");
                return;
            }
        }
        /// <summary>
        /// Load label information from xml file
        /// </summary>
        /// <param name="szWorkIndex"></param>
        /// <param name="szCycFileName"></param>
        /// <returns></returns>
        public List<string> LaodLabelInfoFromCycFile(string szWorkIndex, string szCycFileName)
        {
            List<string> labelList = new List<string>();

            string szCyclePath = m_FileSyncer.GetDataPath(
                                                szWorkIndex,
                                                EFileType.Cycle,
                                                szCycFileName);

            XmlDocument xdoc = new XmlDocument();
            xdoc.XmlResolver = null;
            // The empty-name check must come before the existence test, because GetDataPath would
            // otherwise give the folder path itself.
            if (szCycFileName == "")
                return labelList;
            if (!File.Exists(szCyclePath))
            {
               return labelList;
            }
            string szContext = CheckXmlEncoding(szCyclePath);
            try
            {
                xdoc.LoadXml(szContext);

                // Only LabelName fields are read, in document order. After an exception the labels
                // gathered so far are still returned.
                XmlNodeList LabelNameList = xdoc.SelectNodes("CycleFile/Cycle/Field[@Name=\"LabelName\"]");
                foreach (XmlNode node in LabelNameList)
                {
                    labelList.Add(node.Attributes["Value"].Value);
                }
            }
            catch (Exception)
            {
                return labelList;
            }
            return labelList;
        }

        /// <summary>
        /// Get the label location from label cyc file
        /// </summary>
        /// <param name="XYLocation"></param>
        /// <param name="szWorkIndex"></param>
        /// <param name="szCycName"></param>
        /// <param name="nChosenLabelNum"></param>
        public void GetLabelLocationFromCycle(ref double[] XYLocation, string szWorkIndex, string szCycName, int nChosenLabelNum)
        {
            // X and Y values are paired by their order in the file, so the n-th X goes with the
            // n-th Y.
            List<double> XList = new List<double>();
            List<double> YList = new List<double>();
            string szCycFile = m_FileSyncer.GetDataPath(
                                                szWorkIndex,
                                                EFileType.Cycle,
                                                szCycName);
            XmlDocument xdoc = new XmlDocument();
            xdoc.XmlResolver = null;
            if (!File.Exists(szCycFile))
            {
                return;
            }
            else
            {
                try
                {
                    string szContext = CheckXmlEncoding(szCycFile);
                    xdoc.LoadXml(szContext);

                    XmlNodeList XNodes = xdoc.SelectNodes("CycleFile/Cycle/Field[@Name=\"X\"]");
                    XmlNodeList YNodes = xdoc.SelectNodes("CycleFile/Cycle/Field[@Name=\"Y\"]");
                    foreach (XmlNode node in XNodes)
                    {
                        XList.Add(double.Parse(node.Attributes["Value"].Value));
                    }
                    foreach (XmlNode node in YNodes)
                    {
                        YList.Add(double.Parse(node.Attributes["Value"].Value));
                    }
                    // nChosenLabelNum is one-based. A number above the label count leaves
                    // XYLocation unchanged; zero or below indexes -1, which throws and ends in the
                    // error message. XYLocation needs at least two slots.
                    if (nChosenLabelNum > XNodes.Count)
                    {
                        return;
                    }
                    else
                    {
                        XYLocation[0] = XList[nChosenLabelNum - 1];
                        XYLocation[1] = YList[nChosenLabelNum - 1];
                    }
                }
                catch (Exception)
                {
                    ShowMessageBox.Show("Xml Format Error");
                    return;
                }
            }
        }
        public List<string> GetCycleFileNameFromXml(string szXmlFilePath)
        {
            List<string> labelList = new List<string>();
            XmlDocument xdoc = new XmlDocument();
            xdoc.XmlResolver = null;
            // This reads the file directly, without CheckXmlEncoding or exception handling, so a
            // missing or malformed file throws to the caller.
            xdoc.Load(szXmlFilePath);

            XmlNodeList LabelNameList = xdoc.SelectNodes("CycleFile/Cycle/Field[@Name=\"LabelName\"]");
            foreach (XmlNode node in LabelNameList)
            {
                labelList.Add(node.Attributes["Value"].Value);
            }
            return labelList;
        }
        public string GetAttributeValue(XmlNode Node, string szNodePath, string szAttributeName)
        {
            return GetAttributeValue(Node, szNodePath, szAttributeName, "");
        }
        public string GetAttributeValue(XmlNode Node, string szNodePath, string szAttributeName, string szDefaultVal)
        {
            XmlElement node;
            // An empty path reads the attribute from Node itself; any other path is an XPath
            // relative to Node.
            if (szNodePath == "")
            {
                node = (XmlElement)Node;
            }
            else
            {
                node = (XmlElement)Node.SelectSingleNode(szNodePath);
            }
            if (node == null)
            {
                return szDefaultVal;
            }
            else
            {
                string szAttributeValue = node.GetAttribute(szAttributeName);
                // XmlElement.GetAttribute returns an empty string for a missing attribute, so the
                // default applies only when the element found by the path is missing.
                if (szAttributeValue == null)
                {
                    return szDefaultVal;
                }
                else
                {
                    return szAttributeValue;
                }
            }
        }
        /// <summary>
        /// Adds a child named szElementName whose text sits in a Value attribute. Neither ref
        /// argument is reassigned.
        /// </summary>
        public void CreateXmlElement(ref XmlDocument Xmldoc, ref XmlElement RootElement, string szElementName, string szValue)
        {
            XmlElement xmlelement = Xmldoc.CreateElement(szElementName);
            xmlelement.SetAttribute("Value", szValue);
            RootElement.AppendChild(xmlelement);
        }

        // --- Internal Method ---
        private string CheckXmlEncoding(string szFilePath)
        {
            // The whole file is read into a string, and anything before the first "<CycleFile>"
            // (matched without regard to case), such as an XML declaration, is cut off so LoadXml
            // sees the root element first. If the tag carries attributes there is no match and the
            // text is kept whole.
            StreamReader sr = new StreamReader(szFilePath);
            string szContext = sr.ReadToEnd();
            sr.Close();
            int index = szContext.IndexOf("<CycleFile>", StringComparison.OrdinalIgnoreCase);
            if (index >= 0)
            {
                szContext = szContext.Substring(index);
            }
            return szContext;
        }
        private void SetXmlInfoToList(string szFilePath,string szDefaultWorkIndex)
        {
            XmlDocument xdoc = new XmlDocument();
            xdoc.XmlResolver = null;
            string szContext = CheckXmlEncoding(szFilePath);
            xdoc.LoadXml(szContext);
            XmlNodeList xnl = xdoc.SelectNodes(@"CycleFile/Cycle");
            List<SheetInfo> sheetList = new List<SheetInfo>();
            foreach (XmlNode node in xnl)
            {
                string PlateID = GetAttributeValue(node, @"Field[@Name=""PlateID""]", "Value");
                string LabelName = GetAttributeValue(node, @"Field[@Name=""LabelName""]", "Value");
                string LargeImage = GetAttributeValue(node, @"Field[@Name=""LargeImage""]", "Value");
                string Color = GetAttributeValue(node, @"Field[@Name=""Color""]", "Value");
                string Thickness = GetAttributeValue(node, @"Field[@Name=""Thickness""]", "Value");
                // Missing RepeatTimes or Station fields default to 1 and PanelState to 0. An empty
                // or non-numeric value makes int.Parse throw, and the whole load fails.
                string RepeatTimes = GetAttributeValue(node, @"Field[@Name=""RepeatTimes""]", "Value","1");
                string Station = GetAttributeValue(node, @"Field[@Name=""Station""]", "Value","1");
                string PanelState = GetAttributeValue(node, @"Field[@Name=""PanelState""]", "Value","0");
                string WorkIndex = GetAttributeValue(node, @"Field[@Name=""WorkIndex""]", "Value", szDefaultWorkIndex);
                SheetInfo sheetInfo = 
                    new SheetInfo(
                            ncName: PlateID,
                            LabelCycName: LabelName, 
                            PanelLargeImage: LargeImage, 
                            PanelColor: Color,
                            PanelThickness: Thickness, 
                            nRepeatTimes: int.Parse(RepeatTimes), 
                            PanelStation: int.Parse(Station), 
                            PanelStateFlag: PanelState, 
                            WorkIndex: WorkIndex);

                sheetList.Add(sheetInfo);
            }
            // The merge mode is the global EAddListType, so one load can append to the list or
            // insert at the PLC-given row.
            AddSheetInfo(sheetList, GlobalVariable.EAddListType);
        }
        private enum ELoadXmlType
        {
            FromOtherSource = 0,
            FromDefaultDocument
        }
    }
}
