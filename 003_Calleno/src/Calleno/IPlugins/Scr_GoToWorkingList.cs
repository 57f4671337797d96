/*
 * Drives an operator screen, hosted in an OCBrowser page, that lists scanned sheets (panels) page
 * by page and, for the chosen panel, that panel's label names page by page. The shared
 * GlobalVariable.PanelInfoList is the data. Edits, scans, clears and resets change it, save it
 * through WorkinglistManager.SavePanelXml and repaint through UpdateScreen, which rebuilds both
 * lists, the page counters and the row-number captions. Row button captions hold absolute 1-based
 * panel and label numbers, and handlers turn a focused component's numeric suffix back into a
 * panel number by reading that caption. PLC R registers carry the current process panel, label,
 * panel state and chosen label between this screen and the controller, and list changes are
 * refused while the CNC is neither idle nor reset.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Calleno.MMICommon;
using Calleno.MMICommon.Tools;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using System.Drawing;
using Paths = Calleno.MMICommon.Paths;

namespace Calleno.IPlugins
{
    /// <summary>
    /// Working-list screen; it overrides the show, hide, focus, key and polling hooks of
    /// ScreenBase_Ex and registers named actions for the page.
    /// </summary>
    public class Scr_GoToWorkingList : ScreenBase_Ex
    {
        #region Declaring
        /// <summary>
        /// Name passed to GlobalVariable.SetMainProgram on each show of the screen.
        /// </summary>
        const string MAINPROGRAM = "G0307";

        /// <summary>
        /// Shared manager used for saving, reordering and page counting; DoAssignMainProgramOfPanel
        /// creates its own instance instead.
        /// </summary>
        WorkinglistManager m_Manager = new WorkinglistManager();
        OCBrowser m_OCBrowser;
        /// <summary>
        /// Raises the panel property and panel XML update events handled at the end of the class;
        /// Init starts its action timer only after both handlers are attached.
        /// </summary>
        MacroHandShaker m_MacroDealer;

        /// <summary>
        /// Rows per page of the panel list. It starts from the stored parameter, but Init replaces
        /// it with the number of row buttons found on the loaded page; zero stops list painting.
        /// </summary>
        int m_nPanelRow = GlobalVariable.Params.nPanelRowNum;
        int m_nLabelRow = GlobalVariable.Params.nLabelRowNum;
        /// <summary>
        /// Page counters are 1-based once InitialScreenComponentValue runs; a page of 0 makes the
        /// offset rows*(page-1) negative, which the list painters treat as nothing to show.
        /// </summary>
        int m_nCurrentPanelPage = 0;
        int m_nTotalPanelPage = 0;
        int m_nCurrentLabelPage = 0;
        int m_nTotalLabelPage = 0;
        int m_nTotalPanels = 0;
        /// <summary>
        /// Screen row (1..rows) that currently carries the highlight, not a panel number; 0 until a
        /// row is chosen.
        /// </summary>
        int m_nChosenRowNumber = 0;
        /// <summary>
        /// 1-based index into PanelInfoList of the panel whose labels are shown; it is
        /// range-checked where it is used rather than kept valid.
        /// </summary>
        int m_nChosenPanelNumber = 1;

        /// <summary>
        /// Each name serves twice: as the middle part of label components such as
        /// Lab_PlateID_2.value, and as the SheetInfo property read by reflection in
        /// UpdatePanelListInfo.
        /// </summary>
        List<string> m_ComponentVariableOnScreen = new List<string>();
        #endregion
        #region Construct Function

        public Scr_GoToWorkingList()
        {
            // Init builds the browser and loads the page before the action table is filled.
            Init();
            InitFenuActionDic();
        }
        protected override void On_Hide(object sender, ActionEventArgs e)
        {
            // Undoes On_Show: polling is released and browser refresh turned off while the screen
            // is hidden.
            UnRegisterPollingDevice();
            m_OCBrowser.UnRegisterPageUpdateInfo();
            m_OCBrowser.RefreshEnabled = false;
        }

        protected override void On_Show()
        {
            // Each show registers polling again, sets the fixed main program and repaints, so list
            // changes made while the screen was hidden appear.
            RegisterPollingDevice();
            m_OCBrowser.RegisterPageUpdateInfo();
            m_OCBrowser.RefreshEnabled = true;
            GlobalVariable.SetMainProgram(MAINPROGRAM);
            UpdateScreen();
            base.On_Show();
        }
        protected override void SetChildFocus()
        {
            m_OCBrowser.Focus();
        }
        protected override void RegisterPollingDevice()
        {
            // Device buffers are used only in TCP mode; otherwise nothing is registered, and
            // UnRegisterPollingDevice applies the same guard.
            if (!OcApiTCP.IsTCPMode())
            {
                return;
            }
            var lstDevice = new List<CncDeviceObject>();
            lstDevice.Add(new CncDeviceObject(EDevice_Type.CncDevice, (int)ECNC_Device.WorkingList));
            lstDevice.Add(new CncDeviceObject(EDevice_Type.CncDevice, (int)ECNC_Device.WorkRequest));
            // Both devices are tied to the browser's window handle, which is the key
            // UnRegisterPollingDevice later releases.
            Cnc.RegisterDeviceBuffer(m_OCBrowser.Handle, lstDevice);
        }
        protected override void UnRegisterPollingDevice()
        {
            if (!OcApiTCP.IsTCPMode())
                return;
            Cnc.UnRegisterDeviceBuffer(m_OCBrowser.Handle);
        }
        #endregion
        #region KeyDown Event

        protected override void On_KeyDown(object sender, KeyEventArgs e)
        {
            // While the scan-mode register is 1, every key press moves focus to the scan input
            // before the paging keys are handled.
            if (Cnc.PLC.RRegister[GlobalVariable.R_ScanModeRegisterFlag] == 1)
                m_OCBrowser.SetFocusTo("Inp_ScanInput");

            // Shift with PageUp or PageDown pages the label list, without Shift the panel list;
            // other keys are ignored here.
            switch (e.KeyCode)
            {
                case Keys.PageUp:
                    {
                        if (e.Shift)
                        {
                            DoLabelListPageUp(sender, e);
                        }
                        else
                        {
                            DoPanelListPageUp(sender, e);
                        }
                        break;
                    }
                case Keys.PageDown:
                    {
                        if (e.Shift)
                        {
                            DoLabelListPageDown(sender, e);
                        }
                        else
                        {
                            DoPanelListPageDown(sender, e);
                        }
                        break;
                    }
            }
        }
        #endregion

        private void Init()
        {
            // Order matters here: CheckWorkinglistRow reads component properties, so it must
            // follow LoadPage_ExtComp, and the list setup below uses the row counts it sets.
            m_MacroDealer = new MacroHandShaker();
            m_MacroDealer.OnPanelPropertyUpdate += new MacroHandShaker.PanelPropertyChangedHandler(m_MacroDealer_OnPanelPropertyUpdate);
            m_MacroDealer.OnPanelXmlUpdate += new MacroHandShaker.PanelPropertyChangedHandler(m_MacroDealer_OnPanelXmlUpdate);

            m_OCBrowser = new OCBrowser();
            AddBrowserControlIntoScreen(m_OCBrowser);
            m_OCBrowser.ScreenStretchType = (int)MMIConfig.ScreenStretchType;
            m_OCBrowser.Location = new Point(0, 0);
            m_OCBrowser.Size = ReLayout.Size(800, 470);
            m_OCBrowser.OnEditorClose += new OCBrowser.EditorCloseEventHandler(m_OCBrowser_OnEditorClose);

            LoadPage_ExtComp(m_OCBrowser, Paths.Res.RePath(@"\Common\Appdata\LABELINGLIST(S).XML"), true);

            //Check Page property, because customer want to change by related
            CheckWorkinglistRow();

            m_OCBrowser.Dock = DockStyle.Fill;

            // The timer starts only once both handshaker handlers are attached.
            m_MacroDealer.m_ActionTimer.Enabled = true;
         
            GetPanelVariableOnScreen();
            InitialScreenComponentValue();
            // Remote refresh requests repaint the whole screen through
            // RemoteActionDealer_OnRefreshWorkinglist.
            GlobalVariable.RemoteActionDealer.OnRefreshWorkinglist += new RemoteActionManager.RemoteActionScreenHandler(RemoteActionDealer_OnRefreshWorkinglist);
        }

        private void CheckWorkinglistRow()
        {
            // Counts the row buttons on the page: Btn_nPanelRow_1.Top, _2.Top and so on are probed
            // until the first empty property, and the count becomes both this screen's row count
            // and the stored parameter. Example: buttons 1 to 5 present and 6 missing give 5 rows.
            // Label rows are counted the same way from Btn_nLabelRow_N.
            bool bIsPanelRowCorrect = false;
            bool bIsLabelRowCorrect = false;
            int nPanelRow = 0;
            int nLabelRow = 0;
            string szPanelRowsHeader = "Btn_nPanelRow_";
            string szLabelRowsHeader = "Btn_nLabelRow_";
            string szPanelRowsPosTail = ".Top";

            int nRowNum = 1;
            // Both probes share nRowNum, so the loop runs until the longer of the two
            // sequences ends. A finished side keeps its stored count.
            while (!bIsPanelRowCorrect || !bIsLabelRowCorrect)
            {
                string szPanelRowPos = string.Empty;
                string szLabelRowPos = string.Empty;
                if (!bIsPanelRowCorrect)
                {
                    string szTemp = szPanelRowsHeader + nRowNum + szPanelRowsPosTail;
                    szPanelRowPos = m_OCBrowser.ComponentProperty[szTemp];
                }
                
                if (!bIsLabelRowCorrect)
                {
                    string szTemp = szLabelRowsHeader + nRowNum + szPanelRowsPosTail;
                    szLabelRowPos = m_OCBrowser.ComponentProperty[szTemp];
                }
                
                if (!string.IsNullOrEmpty(szPanelRowPos) && !bIsPanelRowCorrect)
                {
                    nPanelRow++;
                }
                else
                {
                    m_nPanelRow = nPanelRow;
                    GlobalVariable.Params.nPanelRowNum = nPanelRow;
                    bIsPanelRowCorrect = true;
                }

                if (!string.IsNullOrEmpty(szLabelRowPos) && !bIsLabelRowCorrect)
                {
                    nLabelRow++;
                }
                else
                {
                    m_nLabelRow = nLabelRow;
                    GlobalVariable.Params.nLabelRowNum = nLabelRow;
                    bIsLabelRowCorrect = true;
                }

                nRowNum += 1;
            }
        }

        private void InitFenuActionDic()
        {
            // Maps each action name the page can invoke to its handler.
            AddAction(@"DoAssignMainProgramOfPanel", new DoActionHandler(DoAssignMainProgramOfPanel));
            AddAction(@"DoClearItems", new DoActionHandler(DoClearItems));

            AddAction(@"DoPanelListPageUp", new DoActionHandler(DoPanelListPageUp));
            AddAction(@"DoPanelListPageDown", new DoActionHandler(DoPanelListPageDown));

            AddAction(@"DoLabelListPageUp", new DoActionHandler(DoLabelListPageUp));
            AddAction(@"DoLabelListPageDown", new DoActionHandler(DoLabelListPageDown));

            AddAction(@"DoRowMoveUp", new DoActionHandler(DoRowMoveUp));
            AddAction(@"DoRowMoveDown", new DoActionHandler(DoRowMoveDown));

            AddAction(@"DoShowLabelToList", new DoActionHandler(DoShowLabelToList));
            AddAction(@"DoShowLabelName", new DoActionHandler(DoShowLabelName));
            AddAction(@"DoShowLabelPreview", new DoActionHandler(DoShowLabelPreview));

            AddAction(@"DoResetAllPanel", new DoActionHandler(DoResetAllPanel));
        }
        #region DoAction Function
        /// <summary>
        /// Based on panel state to assign main program
        /// </summary>
        private void DoAssignMainProgramOfPanel(object sender, EventArgs e)
        {
            // Refused silently while the CNC is busy, unlike DoClearItems, which shows a message.
            if (isSystemBusy())
                return;

            // The register holds a 1-based panel number; 0 or anything past the end of the list
            // leaves everything unchanged.
            int nCurrentProcessPanelNum = Cnc.PLC.RRegister[GlobalVariable.R_CurrentProcessPanel];

            if (nCurrentProcessPanelNum > GlobalVariable.PanelInfoList.Count || nCurrentProcessPanelNum <= 0)
            {
                return;
            }

            string szPlateID = GlobalVariable.PanelInfoList[nCurrentProcessPanelNum - 1].PlateID;
            GlobalVariable.SetMainProgram(szPlateID);
            // The panel state register is incremented in place and its new value copied as text
            // into the sheet, e.g. register 2 becomes 3 and PanelState becomes "3"; the list is
            // then saved so the file matches.
            Cnc.PLC.RRegister[GlobalVariable.R_PanelState] = Cnc.PLC.RRegister[GlobalVariable.R_PanelState] + 1;
            GlobalVariable.PanelInfoList[nCurrentProcessPanelNum - 1].PanelState = Cnc.PLC.RRegister[GlobalVariable.R_PanelState].ToString();

            WorkinglistManager Manager = new WorkinglistManager();
            Manager.SavePanelXml(GlobalVariable.PanelInfoList);
        }

        /// <summary>
        /// To clear all list on screen
        /// </summary>
        private void DoClearItems(object sender, EventArgs e)
        {
            if (isSystemBusy())
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::AssignMain::Inhibit"), "Prohibit");
                return;
            }
            DialogResult result = ShowMessageBox.Show(ResMap.Lookup("MMI::Program::DelFileCheck"), "Delete Confirm", MMICommon.Frm_MMIMessageBox.InputButton.OKCancel);
            if (result != DialogResult.OK)
            {
                return;
            }
            // After a confirmed clear the saved file is emptied too, the label register goes to 0,
            // the current process panel register to 1, and both pages restart at 1.
            GlobalVariable.PanelInfoList.Clear();
            m_Manager.SavePanelXml(GlobalVariable.PanelInfoList);
            m_nCurrentLabelPage = 1;
            m_nCurrentPanelPage = 1;
            Cnc.PLC.RRegister[GlobalVariable.R_CurrentProcessLabel] = 0;
            Cnc.PLC.RRegister[GlobalVariable.R_CurrentProcessPanel] = 1;
            UpdateScreen();
            SetChildFocus();
        }

        private void DoPanelListPageUp(object sender, EventArgs e)
        {
            // An empty list ignores the key; page 1 is the lower bound.
            if (GlobalVariable.PanelInfoList.Count == 0)
            {
                return;
            }
            if (m_nCurrentPanelPage <= 1)
            {
                return;
            }
            m_nCurrentPanelPage--;
            UpdateScreen();
        }

        private void DoPanelListPageDown(object sender, EventArgs e)
        {
            if (GlobalVariable.PanelInfoList.Count == 0)
            {
                return;
            }
            // The bound is the total computed at the last UpdatePanelPageNumber, that is, at the
            // last repaint.
            if (m_nCurrentPanelPage >= m_nTotalPanelPage)
            {
                return;
            }
            m_nCurrentPanelPage++;
            UpdateScreen();
        }

        private void DoLabelListPageUp(object sender, EventArgs e)
        {
            // Label paging has no empty-list check; page 1 is the lower bound.
            if (m_nCurrentLabelPage <= 1)
            {
                return;
            }
            m_nCurrentLabelPage--;
            UpdateScreen();
        }

        private void DoLabelListPageDown(object sender, EventArgs e)
        {

            // m_nTotalLabelPage is recomputed only when the chosen panel has labels, so for a
            // panel without labels it keeps the earlier total.
            if (m_nCurrentLabelPage >= m_nTotalLabelPage)
            {
                return;
            }
            m_nCurrentLabelPage++;
            UpdateScreen();
        }

        /// <summary>
        /// To change two panel properties
        /// </summary>
        private void DoRowMoveUp(object sender, EventArgs e)
        {
            // Swaps the chosen panel with the one before it through ChangePanelDataSequence, which
            // takes m_nChosenPanelNumber by ref, and moves the highlight up one screen row without
            // changing page. Refused with a message while busy; panel 1 cannot move up.
            if (isSystemBusy())
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::AssignMain::Inhibit"), "Prohibit");
                return;
            }
            if (GlobalVariable.PanelInfoList.Count <= 0 || m_nChosenPanelNumber <= 1)
                return;
            ChangeChosenRowColor(m_nChosenRowNumber, m_nChosenRowNumber - 1);
            m_Manager.ChangePanelDataSequence(ref m_nChosenPanelNumber, m_nChosenPanelNumber - 1);
            UpdateScreen();
        }

        /// <summary>
        /// To change two panel properties
        /// </summary>
        private void DoRowMoveDown(object sender, EventArgs e)
        {
            // Mirror of DoRowMoveUp: the last panel, an empty list or a chosen number of 0 cannot
            // move down.
            if (isSystemBusy())
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::AssignMain::Inhibit"), "Prohibit");
                return;
            }
            if (GlobalVariable.PanelInfoList.Count <= 0 || m_nChosenPanelNumber >= GlobalVariable.PanelInfoList.Count)
                return;
            if (m_nChosenPanelNumber <= 0)
                return;
            ChangeChosenRowColor(m_nChosenRowNumber, m_nChosenRowNumber + 1);
            m_Manager.ChangePanelDataSequence(ref m_nChosenPanelNumber, m_nChosenPanelNumber + 1);
            UpdateScreen();
        }

        private void DoShowLabelToList(object sender, EventArgs e)
        {
            // Runs when a panel row is chosen. The focused component's suffix picks the row, and
            // that row button's caption gives the absolute panel number. m_nChosenPanelNumber is
            // set first because SetLabelInfoToRegistry and GetCurrentSheet read the field.
            string szFocusName = m_OCBrowser.FocusName;
            m_nChosenPanelNumber = GetPanelNumberByComponent(szFocusName);
            SetLabelInfoToRegistry(m_nChosenPanelNumber);
            
            int nCurrentPanelRowNumber = GetComponentNumber(szFocusName);

            ChangeChosenRowColor(m_nChosenRowNumber, nCurrentPanelRowNumber);
            // A newly chosen panel always starts its labels on page 1, and the label row captions
            // are renumbered before the list is refilled.
            m_nCurrentLabelPage = 1;
            m_OCBrowser.ComponentProperty["Lab_nCurrentLabelPage.value"] = m_nCurrentLabelPage.ToString();
            UpdateLabelRowNumber();
            UpdateLabelListInfo();
            m_OCBrowser.ComponentProperty["Lab_nPlateOfDynamicPic1.Caption"] = m_nChosenPanelNumber.ToString();

            // The print path is synced for the chosen sheet, or for a blank SheetInfo when the
            // number is out of range.
            CncFileSyncer Syncer = new CncFileSyncer();
            var sheetinfo = GetCurrentSheet();
            Syncer.SyncPrintPath(sheetinfo);
        }

        private SheetInfo GetCurrentSheet()
        {
            // Turns the 1-based chosen number into a list index; an out-of-range number yields a
            // new SheetInfo with empty strings and zero numbers instead of throwing.
            var index = m_nChosenPanelNumber - 1;
            if (index >= GlobalVariable.PanelInfoList.Count || index < 0)
                return new SheetInfo("", "", "", "", "", 0, 0, "", "");
            return GlobalVariable.PanelInfoList[index];
        }

        private void DoShowLabelName(object sender, EventArgs e)
        {
            string szFocusName = m_OCBrowser.FocusName;
            // The focused component's suffix, e.g. 3 in a name ending _3, selects
            // Lab_LabelPicName_3, whose value is shown as the label name and written to R35030 as
            // a string.
            int nLabelComponentNumber = GetComponentNumber(szFocusName);
            string szLabelName = m_OCBrowser.ComponentProperty["Lab_LabelPicName_" + nLabelComponentNumber + ".value"];

            //Show label name on second panel
            m_OCBrowser.ComponentProperty["Lab_LabelName.caption"] = szLabelName;
            //when label name refresh, need refresh cycle file name to HMI
            Cnc.PutDeviceValueString("R35030", "string", szLabelName);

            // The focused component's caption must be an integer label number, or Int32.Parse
            // throws. The chosen-label register is written before the panel range check below, so
            // it changes even when the panel number is out of range.
            int nChosenLabelNum = Int32.Parse(m_OCBrowser.ComponentProperty[szFocusName + ".caption"]);
            Cnc.PLC.RRegister[GlobalVariable.R_ChosenLabelNum] = nChosenLabelNum;

            if (m_nChosenPanelNumber > GlobalVariable.PanelInfoList.Count || m_nChosenPanelNumber <= 0)
            {
                return;
            }

            string szLabelCyc = GlobalVariable.PanelInfoList[m_nChosenPanelNumber - 1].LabelName;
            string szWorkIndex = GlobalVariable.PanelInfoList[m_nChosenPanelNumber - 1].WorkIndex;

            // The label's position is read from the panel's label cycle under its work index into
            // a two-element array: element 0 is X and element 1 is Y.
            double[] dLocation = new double[2];
            m_Manager.GetLabelLocationFromCycle(ref dLocation, szWorkIndex, szLabelCyc, nChosenLabelNum);
            m_OCBrowser.ComponentProperty["Lab_LabelPos_X.Caption"] = dLocation[0].ToString();
            m_OCBrowser.ComponentProperty["Lab_LabelPos_Y.Caption"] = dLocation[1].ToString();
        }

        private void DoShowLabelPreview(object sender, EventArgs e)
        {
            // Toggles the preview: only a value that Str.Equ matches to "false" shows it, and any
            // other value, empty included, hides it.
            string szVisible = m_OCBrowser.ComponentProperty["Pic_Dynamic.Visible"];
            if (Str.Equ(szVisible, "false"))
            {
                m_OCBrowser.ComponentProperty["Pic_Dynamic.Visible"] = "true";
            }
            else
            {
                m_OCBrowser.ComponentProperty["Pic_Dynamic.Visible"] = "false";
            }
        }
        private void UpdateLabelPreviewPath(string szWorkIndex)
        {
            // Points both preview components at the full path of the label folder that the syncer
            // reports for the work index; called at the end of each label-list refresh for a panel
            // that has labels.
            CncFileSyncer Syncer = new CncFileSyncer();
            string szDir = Syncer.GetFolderPath(szWorkIndex, EFileType.Label);
            var fullPath = System.IO.Path.GetFullPath(szDir);
            m_OCBrowser.ComponentProperty["Pic_Dynamic.Dir"] = fullPath;
            m_OCBrowser.ComponentProperty["panelpreview.Dir"] = fullPath;
        }
        private void DoResetAllPanel(object sender, EventArgs e)
        {
            // A busy CNC returns with no message. After confirmation both process registers go to
            // 0, each sheet returns to state "0" with one repeat, and the list is saved and
            // repainted.
            if (isSystemBusy())
                return;
            DialogResult result = ShowMessageBox.Show(ResMap.Lookup("Brs:LABELINGLIST(S):SureToResetPanelState"), "Reset Confirm", MMICommon.Frm_MMIMessageBox.InputButton.OKCancel);
            if (result != DialogResult.OK)
            {
                return;
            }
            Cnc.PLC.RRegister[GlobalVariable.R_CurrentProcessPanel] = 0;
            Cnc.PLC.RRegister[GlobalVariable.R_CurrentProcessLabel] = 0;
            foreach (var sheet in GlobalVariable.PanelInfoList)
            {
                sheet.PanelState = "0";
                sheet.nPanelRepeatTimes = 1;
            }
            m_Manager.SavePanelXml(GlobalVariable.PanelInfoList);

            UpdateScreen();
        }
        #endregion
        #region Update Screen Function
        private void UpdateScreen()
        {
            // Order matters: UpdateLabelListInfo computes m_nTotalLabelPage before
            // UpdateLabelPageNumber shows it, and the row captions that GetPanelNumberByComponent
            // reads back are rewritten last.
            UpdatePanelListInfo();
            UpdateLabelListInfo();
            UpdateLabelPageNumber();
            UpdatePanelPageNumber();
            UpdatePanelRowNumber();
            UpdateLabelRowNumber();
        }

        private void UpdatePanelListInfo()
        {
            // Paints one page of panels, where row i of page p shows panel rows*(p-1)+i. Example:
            // 5 rows, page 2 and 7 panels fill rows 1 and 2 with panels 6 and 7, stop at row 3,
            // and leave rows 3 to 5 cleared. The total caption is set even for an empty list.
            if (m_nPanelRow <= 0)
            {
                return;
            }
            ClearPanelListOnScreen();
            m_nTotalPanels = GlobalVariable.PanelInfoList.Count;
            m_OCBrowser.ComponentProperty["Lab_TotalPanel.Caption"] = m_nTotalPanels.ToString();

            int nCurrentPanelNumber = m_nPanelRow * (m_nCurrentPanelPage - 1);
            if (nCurrentPanelNumber < 0)
            {
                return;
            }

            if (GlobalVariable.PanelInfoList.Count <= 0)
            {
                return;
            }

            for (int i = 1; i <= m_nPanelRow; i++)
            {
                int nArrayIndex = i + nCurrentPanelNumber;
                if (nArrayIndex > GlobalVariable.PanelInfoList.Count)
                {
                    return;
                }
                for (int j = 0; j < m_ComponentVariableOnScreen.Count; j++)
                {
                    string szComponentName = "Lab_" + m_ComponentVariableOnScreen[j] + "_" + i + ".value";
                    string szVariableName = m_ComponentVariableOnScreen[j];
                    // Each name in m_ComponentVariableOnScreen must be a public string property of
                    // the sheet's runtime type; otherwise GetProperty returns null or the cast
                    // fails, and this line throws.
                    m_OCBrowser.ComponentProperty[szComponentName] = (string)GlobalVariable.PanelInfoList[nArrayIndex - 1].GetType().GetProperty(szVariableName).GetValue(GlobalVariable.PanelInfoList[nArrayIndex - 1], null);
                }
                // Repeat times, station and state are written to input components;
                // ClearPanelListOnScreen resets these to placeholder text rather than emptying
                // them.
                m_OCBrowser.ComponentProperty["Inp_Times_" + i + ".value"] = GlobalVariable.PanelInfoList[nArrayIndex - 1].nPanelRepeatTimes.ToString();
                m_OCBrowser.ComponentProperty["Inp_Station_" + i + ".value"] = GlobalVariable.PanelInfoList[nArrayIndex - 1].Station.ToString();
                m_OCBrowser.ComponentProperty["ListInput_PanelState_" + i + ".value"] = GlobalVariable.PanelInfoList[nArrayIndex - 1].PanelState.ToString();
            }
        }
        private void UpdateLabelListInfo()
        {
            // Paints one page of label names for the chosen panel. When the chosen number is out
            // of range or the panel has no labels, only the clear happens, and m_nTotalLabelPage
            // and the preview folder keep their earlier values.
            if (m_nLabelRow <= 0)
            {
                return;
            }
            ClearLabelListOnScreen();
            if (m_nChosenPanelNumber < 1 || m_nChosenPanelNumber > GlobalVariable.PanelInfoList.Count)
            {
                return;
            }
            SheetInfo chosenSheet = GlobalVariable.PanelInfoList[m_nChosenPanelNumber - 1];
            if (chosenSheet.LabelNameList.Count <= 0)
            {
                return;
            }

            // Total label pages depend on the panel's label count and rows per page;
            // DoLabelListPageDown uses this value as its bound.
            m_nTotalLabelPage = m_Manager.CalculcateTotalLabelNumber(chosenSheet.LabelNameList, m_nLabelRow);
            m_OCBrowser.ComponentProperty["Lab_nTotalLabelPage.value"] = m_nTotalLabelPage.ToString();

            //To start list label from total which chosen panel.
            int nCurrentLabelNumber = m_nLabelRow * (m_nCurrentLabelPage - 1);
            //To block wrong index
            if (nCurrentLabelNumber < 0)
            {
                return;
            }

            if (GlobalVariable.PanelInfoList.Count <= 0)
            {
                return;
            }

            for (int i = 1; i <= m_nLabelRow; i++)
            {
                int nArrayIndex = i + nCurrentLabelNumber;
                // break rather than return, so the preview path below is still set on a short last
                // page.
                if (nArrayIndex > chosenSheet.LabelNameList.Count)
                {
                    break;
                }
                m_OCBrowser.ComponentProperty["Lab_LabelPicName_" + i + ".value"] = chosenSheet.LabelNameList[nArrayIndex - 1];
            }
            UpdateLabelPreviewPath(chosenSheet.WorkIndex);
        }
        private void UpdatePanelPageNumber()
        {
            // Total panel pages are recomputed on every repaint from the rows per page.
            m_nTotalPanelPage = m_Manager.CalculateTotalPageNumber(m_nPanelRow);
            m_OCBrowser.ComponentProperty["Lab_nCurrentPanelPage.Caption"] = m_nCurrentPanelPage.ToString();
            m_OCBrowser.ComponentProperty["Lab_nTotalPanelPage.Caption"] = m_nTotalPanelPage.ToString();
        }
        private void UpdateLabelPageNumber()
        {
            m_OCBrowser.ComponentProperty["Lab_nCurrentLabelPage.Caption"] = m_nCurrentLabelPage.ToString();
            m_OCBrowser.ComponentProperty["Lab_nTotalLabelPage.Caption"] = m_nTotalLabelPage.ToString();
        }
        private void UpdatePanelRowNumber()
        {
            // Captions are written even for rows past the end of the list, e.g. with 5 rows, page
            // 2 always reads 6 to 10. DoShowLabelToList and ChangePanelProperty read these
            // captions back as panel numbers.
            int nCurrentPanelNumber = m_nPanelRow * (m_nCurrentPanelPage - 1);
            for (int i = 1; i <= m_nPanelRow; i++)
            {
                int nPanelRowNumber = nCurrentPanelNumber + i;
                m_OCBrowser.ComponentProperty["Btn_nPanelRow_" + i + ".caption"] = nPanelRowNumber.ToString();
            }
        }
        private void UpdateLabelRowNumber()
        {
            // Label row captions hold absolute label numbers, computed the same way, e.g. 8 rows
            // on label page 3 read 17 to 24.
            int nCurrentLabelNumber = m_nLabelRow * (m_nCurrentLabelPage - 1);
            for (int i = 1; i <= m_nLabelRow; i++)
            {
                int nLabelRowNumber = nCurrentLabelNumber + i;
                m_OCBrowser.ComponentProperty["Btn_nLabelRow_" + i   + ".caption"] = nLabelRowNumber.ToString();
            }
        }
        private void ClearPanelListOnScreen()
        {
            for (int i = 1; i <= m_nPanelRow; i++)
            {
                m_OCBrowser.ComponentProperty["ListInput_PanelState_" + i + ".value"] = "0";
                m_OCBrowser.ComponentProperty["Inp_Station_" + i + ".value"] = " ";
                m_OCBrowser.ComponentProperty["Inp_Times_" + i + ".value"] = " ";
                for (int j = 0; j < m_ComponentVariableOnScreen.Count; j++)
                {
                    m_OCBrowser.ComponentProperty["Lab_" + m_ComponentVariableOnScreen[j] + "_" + i + ".value"] = string.Empty;
                }
            }
        }
        private void ClearLabelListOnScreen()
        {
            for (int i = 1; i <= m_nLabelRow; i++)
            {
                m_OCBrowser.ComponentProperty["Lab_LabelPicName_" + i + ".value"] = string.Empty;
            }
        }
        #endregion
        #region Initial Related Function
        private void InitialScreenComponentValue()
        {
            // When parameter 3219 equals 4, the three preview components point to a fixed network
            // folder; otherwise they keep the page's values until UpdateLabelPreviewPath sets two
            // of them.
            if (Cnc.Param[3219] == 4)
            {
                m_OCBrowser.ComponentProperty["Pic_Dynamic.Dir"] = "\\NetWork\\CNC\\Ncfiles\\AutoLabel";
                m_OCBrowser.ComponentProperty["panelpreview.Dir"] = "\\NetWork\\CNC\\Ncfiles\\AutoLabel";
                m_OCBrowser.ComponentProperty["labelpreview.Dir"] = "\\NetWork\\CNC\\Ncfiles\\AutoLabel";
            }
            
            m_nTotalPanels = GlobalVariable.PanelInfoList.Count;
            // Both pages start at 1 so the row offset is 0; the label total starts at 1 until the
            // first label refresh computes it.
            m_nCurrentPanelPage = 1;
            m_nCurrentLabelPage = 1;
            m_nTotalLabelPage = 1;

            m_nTotalPanelPage = m_Manager.CalculateTotalPageNumber(m_nPanelRow);

            m_OCBrowser.ComponentProperty["Lab_LabelName.Caption"] = " ";
            m_OCBrowser.ComponentProperty["Lab_LabelPos_X.Caption"] = " ";
            m_OCBrowser.ComponentProperty["Lab_LabelPos_Y.Caption"] = " ";

            m_OCBrowser.ComponentProperty["Lab_nPlateOfDynamicPic1.Caption"] = m_nChosenPanelNumber.ToString();

            m_OCBrowser.ComponentProperty["Lab_TotalPanel.Caption"] = m_nTotalPanels.ToString();
            for (int nRow = 1; nRow <= m_nPanelRow; nRow++)
            {
                m_OCBrowser.ComponentProperty["ListInput_PanelState_" + nRow + ".value"] = "0";
                m_OCBrowser.ComponentProperty["Inp_Station_" + nRow + ".value"] = "0";
            }
            for (int nRow = 1; nRow <= m_nLabelRow; nRow++)
            {
                m_OCBrowser.ComponentProperty["Lab_LabelPicName_" + nRow + ".value"] = string.Empty;
            }
        }
        private void GetPanelVariableOnScreen()
        {
            m_ComponentVariableOnScreen.Add("PlateID");
            m_ComponentVariableOnScreen.Add("LabelName");
            m_ComponentVariableOnScreen.Add("Color");
            m_ComponentVariableOnScreen.Add("Thickness");
        }
        #endregion
        #region EditorClose Event

        private void m_OCBrowser_OnEditorClose(object sender, OCBrowser.EditorCloseEventArgs e)
        {
            //To block error Escape to add new sheet info
            if(isSystemBusy())
            {
                return;
            }

            // The focused component decides the action: the scan input adds a sheet, and row
            // inputs edit the sheet shown on that row. Whichever branch runs, or none, the list is
            // then saved and repainted, which also restores the previous display value when an
            // edit was rejected.
            if (m_OCBrowser.FocusName == "Inp_ScanInput")
            {
                string szScanInput = m_OCBrowser.ComponentProperty["Inp_ScanInput.Value"];
                AddNewSheetFromScanInput(szScanInput);
            }
            else if (m_OCBrowser.FocusName.StartsWith(@"ListInput_PanelState", StringComparison.OrdinalIgnoreCase))
            {
                ChangePanelProperty(@"PanelState");
                // Editing any panel state sets the current process panel register back to 1.
                Cnc.PLC.RRegister[GlobalVariable.R_CurrentProcessPanel] = 1;
            }
            else if (m_OCBrowser.FocusName.StartsWith(@"Inp_Station", StringComparison.OrdinalIgnoreCase))
            {
                ChangePanelProperty(@"Station");
            }
            else if (m_OCBrowser.FocusName.StartsWith(@"Inp_Times", StringComparison.OrdinalIgnoreCase))
            {
                ChangePanelProperty(@"RepeatTimes");
            }
            m_Manager.SavePanelXml(GlobalVariable.PanelInfoList);
            UpdateScreen();
        }
        #endregion
        #region Other different Function

        /// <summary>
        /// To change panel properties by screen
        /// </summary>
        /// <param name="szChangeProperty">
        /// 	<para>Name of change property.</para>
        /// 	<list type="bullet">
        /// 	<item>PanelState</item>
        /// 	<item>Station</item>
        /// 	<item>RepeatTimes</item>
        /// 	</list>
        /// </param>
        private void ChangePanelProperty(string szChangeProperty)
        {
            string szFocusName = m_OCBrowser.FocusName;
            // The row suffix of the focused input becomes an absolute panel number through the row
            // button caption; only the upper bound is checked here.
            int nCurrentArrayNumber = GetPanelNumberByComponent(szFocusName);
            if (nCurrentArrayNumber > GlobalVariable.PanelInfoList.Count)
            {
                return;
            }
            string szTemp = m_OCBrowser.ComponentProperty[szFocusName + ".value"];
            switch (szChangeProperty)
            {
                case "PanelState":
                    {
                        GlobalVariable.PanelInfoList[nCurrentArrayNumber - 1].PanelState = m_OCBrowser.ComponentProperty[szFocusName + ".value"];
                        //if panel state is 4, then repeat times change to 0
                        if (GlobalVariable.PanelInfoList[nCurrentArrayNumber - 1].PanelState == "4")
                            GlobalVariable.PanelInfoList[nCurrentArrayNumber - 1].nPanelRepeatTimes = 0;
                        break;
                    }
                case "Station":
                    {
                        szTemp = m_OCBrowser.ComponentProperty[szFocusName + ".value"];
                        if (!isInputNumerical(szTemp)) { return; }

                        // Station accepts only "1" or "2"; anything else returns with no change.
                        if (!Str.Equ(szTemp, "1") && !Str.Equ(szTemp, "2"))
                        {
                            return;
                        }

                        GlobalVariable.PanelInfoList[nCurrentArrayNumber - 1].Station = int.Parse(szTemp);
                        break;
                    }
                case "RepeatTimes":
                    {
                        szTemp = m_OCBrowser.ComponentProperty[szFocusName + ".value"];
                        // Only digits that fit an int pass, so repeat times cannot become
                        // negative.
                        if (!isInputNumerical(szTemp))
                        {
                            return;
                        }
                        GlobalVariable.PanelInfoList[nCurrentArrayNumber - 1].nPanelRepeatTimes = Int32.Parse(szTemp);

                        //if rescan panel so that times is 0, then panel state change to 0
                        if (GlobalVariable.PanelInfoList[nCurrentArrayNumber - 1].PanelState == "4" && Int32.Parse(szTemp) > 0)
                            GlobalVariable.PanelInfoList[nCurrentArrayNumber - 1].PanelState = "0";

                        break;
                    }
            }
        }
        /// <summary>
        /// Entry Scan Input Data, 
        /// 1. Component file compare
        /// 2. New sheet information has been add in PanelInfoList
        /// 3. Download WorkIndex file to local folder.
        /// </summary>
        /// <param name="szScanInput"></param>
        private void AddNewSheetFromScanInput(string szScanInput)
        {
            // Scans are taken only in the original scan mode; in any other mode the input is
            // ignored here.
            if (Cnc.PLC.RRegister[GlobalVariable.R_ScanModeRegisterFlag] != (int)Calleno.OpenCNC.Cnc.EScanMode.OriginalScanMode)
            {
                return;
            }
            // The default extension is appended if missing, then the file is located, and the
            // folder name that holds it is kept as the work index.
            string szFilename = CheckExtensionName(szScanInput);
            string szSheetInfoFile = string.Empty;
            bool bIsFileExist = FindFileInFolders(szFilename, out szSheetInfoFile);

            if (!bIsFileExist)
            {
                ShowMessageBox.Show("file not exist");
                return;
            }
            
            // The station is chosen from the list count before the add, so with double-station
            // sorting new sheets alternate 1, 2, 1, 2.
            int nWorkStation = GetWorkStationNum();
            SheetInfo aSheetInfo = new SheetInfo(szFilename,"","","","", 1, nWorkStation, "0", szSheetInfoFile);
            // The sheet is added in memory only; m_OCBrowser_OnEditorClose saves the list after
            // this returns. The NC file is then synced under the found work index.
            GlobalVariable.PanelInfoList.Add(aSheetInfo);

            CncFileSyncer Syncer = new CncFileSyncer();
            Syncer.SyncFile(szSheetInfoFile, EFileType.NC, szFilename);
        }
        /// <summary>
        /// Reports whether the file can be found. A file found at the given path as is returns an
        /// empty work index. Otherwise the NC folder of each subfolder of the data folder is tried,
        /// newest first. The first folder that holds the file wins, and its folder name becomes the
        /// work index.
        /// </summary>
        private bool FindFileInFolders(string szFilename,out string szWorkIndex)
        {
            if (System.IO.File.Exists(szFilename))
            {
                szWorkIndex = string.Empty;
                return true;
            }

            // DirectoryInfo.GetDirectories throws when the data folder does not exist.
            var dirInfo = new System.IO.DirectoryInfo(GlobalVariable.DataFolder);
            var dirs = dirInfo.GetDirectories();
            var sortdirs = new List<System.IO.DirectoryInfo>(dirs);
            sortdirs.Sort(CompareDirNewestFirst);

            for (int i = 0; i < sortdirs.Count; i++)
            {
                var file = System.IO.Path.Combine(sortdirs[i].FullName, GlobalVariable.NCSubFolderName, szFilename);
                if (System.IO.File.Exists(file))
                {
                    szWorkIndex = sortdirs[i].Name;
                    return true;
                }
            }
            szWorkIndex = string.Empty;
            return false;
        }
        private int CompareDirNewestFirst(System.IO.DirectoryInfo A,System.IO.DirectoryInfo B)
        {
            // Orders newer folders first by last write time: if A was written 10 s after B, the
            // difference is +10, its sign 1 becomes -1, and A sorts first; equal times give 0.
            var timeA = A.LastWriteTime;
            var timeB = B.LastWriteTime;
            var diff = timeA - timeB;
            var sign = -1*Math.Sign(diff.TotalSeconds);
            return sign;
        }

        /// <summary>
        /// To get The last number in ComponentName. E.g: Btn_RowUp_10, You will get 10.
        /// </summary>
        /// <param name="ComponentName"></param>
        /// <returns></returns>
        private int GetComponentNumber(string ComponentName)
        {
            // Example: "Inp_Times_4" gives 4. A name without an underscore returns -1, and a
            // suffix that is not an integer shows a message and returns 0.
            int nComponentNumberStartPos = ComponentName.LastIndexOf("_");
            if (nComponentNumberStartPos < 0)
            {
                return -1;
            }
            int nComponentNumber = 0;
            try
            {
                nComponentNumber = Int32.Parse(ComponentName.Substring(nComponentNumberStartPos + 1));
            }
            catch
            {
                ShowMessageBox.Show("Please check Component Name on Screen");
                return 0;
            }
            return nComponentNumber;
        }
        private int GetWorkStationNum()
        {
            // Without double-station sorting, each new sheet goes to station 1. With it, an even
            // count (0, 2, ...) gives station 1 and an odd count gives station 2.
            if (!GlobalVariable.Params.bEnableDoubleWorkStationSort)
                return 1;

            int nSheetTotalNumber = GlobalVariable.PanelInfoList.Count;
            if (nSheetTotalNumber % 2 == 0)
            {
                return 1;
            }
            else if (nSheetTotalNumber % 2 == 1)
            {
                return 2;
            }   
            return 1;
        }

        /// <summary>
        /// To check user input component name on screen. E.g: Btn_nPanelRow_1, Btn_nPanelRow_4...
        /// </summary>
        /// <param name="szComponentName"></param>
        /// <returns></returns>
        private int GetPanelNumberByComponent(string szComponentName)
        {
            int nPanelNumber;
            // Example: focus on Inp_Station_3 with 5 rows on panel page 2 reads
            // Btn_nPanelRow_3.Caption, which UpdatePanelRowNumber set to 8. A non-numeric caption
            // makes Int32.Parse throw.
            int nPanelComponentNumber = GetComponentNumber(szComponentName);
            nPanelNumber = Int32.Parse(m_OCBrowser.ComponentProperty["Btn_nPanelRow_" + nPanelComponentNumber + ".Caption"]);
            return nPanelNumber;
        }

        /// <summary>
        /// Removes the highlight from screen row nOriRow, highlights nDstRow, and remembers
        /// nDstRow as the highlighted row. Both are screen row numbers, not panel numbers.
        /// </summary>
        private void ChangeChosenRowColor(int nOriRow, int nDstRow)
        {
            // For each of the four variable labels, the first color goes to the old row and the
            // second to the new one; when nOriRow equals nDstRow, the row ends up highlighted.
            for (int i = 0; i < m_ComponentVariableOnScreen.Count; i++)
            {
                m_OCBrowser.ComponentProperty["Lab_" + m_ComponentVariableOnScreen[i] + "_" + nOriRow + ".BackColor"] = "255,255,255";
                m_OCBrowser.ComponentProperty["Lab_" + m_ComponentVariableOnScreen[i] + "_" + nDstRow + ".BackColor"] = "255,255,128";
            }
            m_nChosenRowNumber = nDstRow;
        }

        /// <summary>
        /// The test is a case-insensitive search for the extension anywhere in the name, not only
        /// at its end, so a name that already contains it is returned unchanged.
        /// </summary>
        private string CheckExtensionName(string filename)
        {
            // Add default extension if necessary
            if (filename.IndexOf(GlobalVariable.DefaultExtensionName, StringComparison.OrdinalIgnoreCase) < 0)
            {
                filename += GlobalVariable.DefaultExtensionName;
            }
            return filename;
        }
        private bool isSystemBusy()
        {
            // Only Idle and Reset count as not busy; any other CNC status blocks list changes.
            if (Cnc.State.CncStatus != Cnc.ECncStatus.Idle && Cnc.State.CncStatus != Calleno.OpenCNC.Cnc.ECncStatus.Reset)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Empty or null input is rejected, as is any character for which Char.IsNumber is false,
        /// such as a sign or a decimal point, and a number that does not fit an int.
        /// </summary>
        private bool isInputNumerical(string szInput)
        {
            if (string.IsNullOrEmpty(szInput))
            {
                return false;
            }
            char[] szInputString = szInput.ToCharArray();
            foreach (char ch in szInputString)
            {
                if (!Char.IsNumber(ch))
                {
                    return false;
                }
            }
            // a number too large for an int is not taken either
            int nValue;
            return Int32.TryParse(szInput, out nValue);
        }

        private void SetLabelInfoToRegistry(int nChosenPanelNum)
        {
            // Writes the chosen panel's label cycle file name and large image into R registers as
            // strings. It indexes with m_nChosenPanelNumber rather than the argument, so callers
            // set the field first; only the argument's upper bound is checked.
            if (nChosenPanelNum > GlobalVariable.PanelInfoList.Count)
            {
                return;
            }
            string szLabelCycFileName = GlobalVariable.PanelInfoList[m_nChosenPanelNumber - 1].LabelName;
            Cnc.PLC.RRegister.PutString(GlobalVariable.R_LabelCycFileName, szLabelCycFileName);
            string szLargeImage = GlobalVariable.PanelInfoList[m_nChosenPanelNumber - 1].LargeImage;
            Cnc.PLC.RRegister.PutString(GlobalVariable.R_LargeImage, szLargeImage);
        }        
        #endregion
        #region RemoteAction Function

        private void m_MacroDealer_OnPanelPropertyUpdate()
        {
            // Repaints the panel list only, not the labels or page counters, then shows the
            // current process panel's PlateID in the scan input when the register holds a valid
            // 1-based number.
            UpdatePanelListInfo();
            int nCurrentProcessPanel = Calleno.OpenCNC.Cnc.PLC.RRegister[GlobalVariable.R_CurrentProcessPanel];
            if (nCurrentProcessPanel <= 0 || nCurrentProcessPanel > GlobalVariable.PanelInfoList.Count)
                return;
            m_OCBrowser.ComponentProperty["Inp_ScanInput.Value"] = GlobalVariable.PanelInfoList[nCurrentProcessPanel - 1].PlateID;
        }

        private void m_MacroDealer_OnPanelXmlUpdate()
        {
            // Writes the in-memory list to the panel XML file when the handshaker reports an XML
            // update.
            m_Manager.SavePanelXml(GlobalVariable.PanelInfoList);
        }
        private void RemoteActionDealer_OnRefreshWorkinglist()
        {
            UpdateScreen();
        }
        #endregion
    }
}
