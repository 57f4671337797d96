/*
 * Uses a polled PLC register as a request flag so that macro code on the controller can exchange
 * panel data with this program. Each tick reads the requested task and the 1-based current panel
 * number, and exchanges data only while the controller status is neither READY nor NOTREADY and
 * the panel number falls inside GlobalVariable.PanelInfoList. Task 1 copies the panel's state,
 * station and repeat count into registers. Task 2 reads state and repeat count back into the
 * panel, raises both events, syncs the label print folder and logs the state change. Task 3 writes
 * the panel's NC file path into a register as a string. After any handled request the flag is
 * reset to 0 so the macro can see the work is finished.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using static Calleno.OpenCNC.Cnc;
using WorkRecord;

namespace Calleno.IPlugins
{
    /// <summary>
    /// Callers must start m_ActionTimer; the constructor only configures it.
    /// </summary>
    public class MacroHandShaker
    {
        public delegate void PanelPropertyChangedHandler();

        public event PanelPropertyChangedHandler OnPanelPropertyUpdate;
        public event PanelPropertyChangedHandler OnPanelXmlUpdate;
        private WorkinglistManager m_manager = new WorkinglistManager();

        /// <summary>
        /// Values match the numbers the macro writes into R_MacroHandShake; 0 means no pending
        /// request.
        /// </summary>
        private enum EHandSkakeWay
        {
            ProcessDone = 0,
            SetPanelInfoToMacro = 1,
            UpdatePanelInfoAndScreen = 2,
            SetNCfileNameToOCSimuRegister = 3,
        };

        public Timer m_ActionTimer;

        public MacroHandShaker()
        {
            m_ActionTimer = new Timer();
            // Polls the handshake register every 400 ms on the UI thread.
            m_ActionTimer.Interval = 400;
            m_ActionTimer.Tick += m_ActionTimer_Tick;
        }

        private void m_ActionTimer_Tick(object sender, EventArgs e)
        {
            EHandSkakeWay eCurrentTask = (EHandSkakeWay)PLC.RRegister[GlobalVariable.R_MacroHandShake];
            int iCurrentProcessPanel = PLC.RRegister[GlobalVariable.R_CurrentProcessPanel];
            if (eCurrentTask == EHandSkakeWay.ProcessDone)
            {
                return;
            }
            if (!isSystemBusy())
            {
                return;
            }
            // An out-of-range panel number leaves the request flag set, so the same request is
            // retried on the next tick.
            if (iCurrentProcessPanel <= 0 || iCurrentProcessPanel > GlobalVariable.PanelInfoList.Count)
            {
                return;
            }

            OnPanelPropertyUpdate();
            // The register is 1-based: a value of 1 selects PanelInfoList[0].
            SheetInfo currentDataTable = GlobalVariable.PanelInfoList[iCurrentProcessPanel - 1];

            switch (eCurrentTask)
            {
                case EHandSkakeWay.SetPanelInfoToMacro:
                    {
                        // PanelState is stored as text on the sheet but as an integer in the
                        // register, so it is parsed here and formatted back in task 2.
                        int nPanelState = int.Parse(currentDataTable.PanelState);
                        int nPanelStation = currentDataTable.Station;
                        int nPanelRepeatTimes = currentDataTable.nPanelRepeatTimes;

                        PLC.RRegister[GlobalVariable.R_PanelState] = nPanelState;
                        PLC.RRegister[GlobalVariable.R_PanelStation] = nPanelStation;
                        PLC.RRegister[GlobalVariable.R_PanelRepeatTimes] = nPanelRepeatTimes;
                        break;
                    }

                case EHandSkakeWay.UpdatePanelInfoAndScreen:
                    {
                        int nPanelState = PLC.RRegister[GlobalVariable.R_PanelState];
                        int nPanelRepeatTimes = PLC.RRegister[GlobalVariable.R_PanelRepeatTimes];

                        currentDataTable.PanelState = nPanelState.ToString();
                        currentDataTable.nPanelRepeatTimes = nPanelRepeatTimes;

                        OnPanelPropertyUpdate();
                        OnPanelXmlUpdate();
                        SetLabelPrintFolder(currentDataTable);
                        // The integer panel state is cast directly to RecordState, so the two
                        // numbering schemes must agree.
                        WoodWorkRecord.WorkFileStateChange(
                            string.Empty,
                            GlobalVariable.PanelInfoList[iCurrentProcessPanel - 1].PlateID,
                            (WoodWorkRecord.RecordState)nPanelState);
                        break;
                    }

                case EHandSkakeWay.SetNCfileNameToOCSimuRegister:
                    {
                        string szPlateID = currentDataTable.PlateID;
                        int iNCNameRegister = GlobalVariable.R_OCSimuRegister;
                        // For example, a work path "D:\Work" and plate "P01" write the string
                        // "D:\Work\P01".
                        string szValueWritten = GlobalVariable.CNCWorkPath + '\\' + szPlateID;
                        PLC.RRegister.PutString(iNCNameRegister, szValueWritten);
                        break;
                    }
            }

            // Reached for every request that passed the checks, including an unrecognised task
            // number, so no request is processed twice.
            PLC.RRegister[GlobalVariable.R_MacroHandShake] = (int)EHandSkakeWay.ProcessDone;
        }

        /// <summary>
        /// Counts as busy whenever the status is neither READY nor NOTREADY; requests are only
        /// served then.
        /// </summary>
        private bool isSystemBusy()
        {
            if (State.CncStatus != ECncStatus.READY &&
                State.CncStatus != ECncStatus.NOTREADY)
            {
                return true;
            }
            return false;
        }

        private void SetLabelPrintFolder(SheetInfo sheet)
        {
            CncFileSyncer cncFileSyncer = new CncFileSyncer();
            cncFileSyncer.SyncPrintPath(sheet);
        }
    }
}
