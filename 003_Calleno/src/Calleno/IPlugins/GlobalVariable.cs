/*
 * Holds process-wide state shared by the plugin screens: file and folder paths under the CNC
 * directories, PLC R-register indexes, the file-server list, the working-list parameters and one
 * RemoteActionManager. Path fields are built once during type initialization, in textual order,
 * from CncDir values and from SystemData, which caches its first read. SetMainProgram,
 * GetXmlLocation and SetValueToRemoteActionFlag join these fields into paths or pass them to Cnc
 * calls.
 */
using System.Collections.Generic;
using Calleno.OpenCNC;
using static Calleno.OpenCNC.Cnc;
using Calleno.MMICommon.Paths;

namespace Calleno.IPlugins
{
    public static class GlobalVariable
    {
        public static RemoteActionManager RemoteActionDealer = new RemoteActionManager();
        public static EAddWorkinglistItemType EAddListType;
        public static bool bEnableM2MTransferFile;

        public const int R_LabelPrintPath = 20060;

        public const string REMOTEDATA_FILENAME = "RemoteActionData.xml";
        public static string DefaultExtensionName = string.Empty;
        public static string DataFolder = CncDir.NC;
        public static string CNCWorkSubFolderName = "NcTemp";
        /// <summary>
        /// Built once from CNCWorkSubFolderName during type initialization, so assigning a new
        /// subfolder name later does not change this path.
        /// </summary>
        public static string CNCWorkPath = CncDir.NC + "\\" + CNCWorkSubFolderName;
        public static string GncWorkPath = CncDir.GNC;
        public static string MacroPath = CncDir.Macro;
        public const string NCSubFolderName = "NC";
        public const string LABELSubFolderName = "AutoLabel";
        public const string XMLSubFolderName = "Xml";
        public const int CncMaxFileNumberInFolder = 500;
        public static string[] MacroFiles = { "G0307" ,"O0307"};
        private static string m_szSysDataPath = null;
        public static string SystemData
        {
            get
            {
                // The first read stores CncDir.SysData, and every later read returns that stored
                // string even if CncDir.SysData changes.
                if (m_szSysDataPath == null)
                {
                    m_szSysDataPath = CncDir.SysData;
                    return m_szSysDataPath;
                }
                return m_szSysDataPath;
            }
        }


        public static string ConverterVariblePath = System.IO.Path.Combine(GlobalVariable.SystemData, "Common\\ConverterVariable.xml");

        public static string SZRemoteActionDataPath = System.IO.Path.Combine(CncDir.NC, REMOTEDATA_FILENAME);

        /// <summary>
        /// For name P1 the program path is CNCWorkPath\P1, and NcSubDirProgName is set to the same
        /// subfolder name before the program is assigned.
        /// </summary>
        public static void SetMainProgram(string szProgramName)
        {
            string szProgramPath = CNCWorkPath + "\\" + szProgramName;
            Cnc.NcSubDirProgName = CNCWorkSubFolderName;
            Cnc.AssignMainProgram(1, szProgramPath, 0, 0);
        }

        public static int R_ScanModeRegisterFlag = 7900;
        public static int R_CurrentProcessPanel = 7901;
        public static int R_CurrentProcessLabel = 7902;

        public static int R_MacroHandShake = 35000;
        public static int R_PanelState = 35010;
        public static int R_PanelStation = 35011;
        public static int R_ChosenLabelNum = 35012;
        public static int R_PanelRepeatTimes = 35013;
        public static int R_LabelCycFileName = 35020;
        public static int R_LabelPicName = 35030;
        public static int R_LargeImage = 35040;
        public static  List<SheetInfo> PanelInfoList = new List<SheetInfo>();

        public static List<RemoteFileServer> FileServerList = new List<RemoteFileServer>();

        public static int R_OCSimuRegister = 38000;

        public static WorkinglistParameters Params = new WorkinglistParameters();

        /// <summary>
        /// For work index W1 this returns DataFolder\W1\Xml\, which ends in a backslash so a file
        /// name can be appended directly.
        /// </summary>
        public static string GetXmlLocation(string szWorkIndex)
        {
            return DataFolder + "\\" + szWorkIndex + "\\" + XMLSubFolderName + "\\";
        }

        public static int R_CheckRemoteActionFlag = 35001;
        /// <summary>
        /// Writes the enum's integer value into the R register whose index is
        /// R_CheckRemoteActionFlag.
        /// </summary>
        public static void SetValueToRemoteActionFlag(ERemoteActionCodition EContidion)
        {
            Cnc.PLC.RRegister[R_CheckRemoteActionFlag] = (int)EContidion;
        }

        
    }
}
