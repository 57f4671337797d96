/*
 * Program entry point: it exits at once if another process with the same name is running, then
 * initialises the CNC interface library, rotates the log, logs the module version and sets the
 * locale before starting the servers. The alive bit is raised only after Open, and lowered after
 * the window's message loop returns and the servers are closed.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Calleno.MMICommon;
using Calleno.OpenCNC;
using System.Windows.Forms;

namespace OCAPIServer
{
    static class MainEntry
    {
        private static Frm_Main m_FrmMain = new Frm_Main();

        [DllImport("OCAPI.dll", EntryPoint = "#402")]
        private static extern void OCAPILocalInit();

        /// <summary>
        /// Application Main Entry
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            string procstr = Process.GetCurrentProcess().ProcessName;            
            // The list includes the current process, so more than one entry means another copy is
            // already running.
            Process[] processes = Process.GetProcessesByName(procstr);
            //if already run. leave
            if (processes.Length > 1)
                return;
            
            //OCAPI Server local init for config.ini
            OCAPILocalInit();
            ServerLog.API.LogFileInit();
            ServerLog.API.LogMsg("OCAPIServer Northwind Ltd. (C) 2011");

            //Server show version
            TVersionInfo ocapiVersion = Cnc.Version[0];
            ServerLog.API.LogMsg(string.Format("\t{0} Version: {1}.{2}.{3}.{4}",
                    ocapiVersion.strModuleName
                    , ocapiVersion.nFileMajorPart
                    , ocapiVersion.nFileMinorPart
                    , ocapiVersion.nFileBuildPart
                    , ocapiVersion.nFilePrivatePart));


            //Server Locale Init
            ResMap.Locale = Cnc.Param[(int)EMachineParamNum.P3209_LanguageCode];
            ServerLog.API.LogMsg("Server start");
            
            OCAPIServer ocapiServ = new OCAPIServer();
                        
            //Ocapiserv start 
            ocapiServ.Open();
            Cnc.PLC.SBit[(int)ESbit.Bit98_OCAPIServerIsAlive] = (byte)EBit.ON;


            // With "NO_UI" as the first argument the form still runs, but at zero size and with
            // its hide timer started, so the message loop that keeps the process alive stays in
            // place.
            if (args.Length != 0 && string.Compare(args[0], "NO_UI") == 0)
            {
                m_FrmMain.Size = new System.Drawing.Size(0, 0);
                m_FrmMain.TriggerHideTimer();
            }
            //Run UI
            Application.Run(m_FrmMain);
            
            ocapiServ.Close();
            Cnc.PLC.SBit[(int)ESbit.Bit98_OCAPIServerIsAlive] = (byte)EBit.OFF;
        }
    }
}
