/*
 * Everything runs in one pass through a single CallenoRemoteCNC, which the using block disposes on
 * every exit: the program returns 1 when the connection fails and 0 after the last step. It writes
 * axis parameters and then calls ClearCache before READ_information. Each later step either writes
 * values and reads them back, or reads and prints. Output arrays such as axisNames, values and
 * bits are reused, so each print shows only what the call just before it gave. File steps work in
 * a temporary folder that survives between runs.
 */
using System;
using System.IO;
using Calleno.Remote;

namespace CallenoRemoteExample
{
    /// <summary>
    /// Connects to the CNC at 127.0.0.1 (or the address given) and prints what it reads and writes:
    /// identity, status, position, alarms, macros, parameters, PLC and variables; then it uploads an NC
    /// file to the CNC, lists the CNC's NC files and downloads the file back.
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            // The first command-line argument, when there is one, replaces the loopback address.
            string szHost = args.Length > 0 ? args[0] : "127.0.0.1";
            using (CallenoRemoteCNC cnc = new CallenoRemoteCNC(szHost))
            {
                Console.WriteLine("{0}: connected {1}, Dipole service answers {2}", szHost, cnc.isConnected(), CallenoRemoteCNC.isDipoleSupported(szHost, 1000));
                // Returning here still disposes cnc, because the return sits inside the using
                // block.
                if (!cnc.isConnected())
                {
                    return 1;
                }

                // Axes X, Y and Z on axis IDs 0, 1 and 3: P21+ID > 0 enables an axis, P321+ID = letter * 100 names it.
                foreach (int nAxisID in new int[] { 0, 1, 3 })
                {
                    cnc.WRITE_param_single(21 + nAxisID, 1);
                    // Worked values: ID 0 writes P21 = 1 and P321 = 100, ID 1 writes P22 = 1 and
                    // P322 = 200, and ID 3 writes P24 = 1 and P324 = 300; P23 and P323 are not
                    // written.
                    cnc.WRITE_param_single(321 + nAxisID, (nAxisID == 3 ? 3 : nAxisID + 1) * 100);
                }
                cnc.ClearCache();
                short nAxes, nMaxAxes;
                string szModel, szMachine, szVersion;
                string[] axisNames;
                // axisNames filled here is overwritten by READ_position further down.
                cnc.READ_information(out nAxes, out szModel, out nMaxAxes, out szMachine, out szVersion, out axisNames);
                Console.WriteLine("serial \"{0}\", board \"{1}\", options \"{2}\", model \"{3}\", machine \"{4}\", version {5}, axes {6} of {7}: {8}",
                    cnc.SeriesNo, cnc.MainBoardPlatformName, cnc.CncOption, szModel, szMachine, szVersion, nAxes, nMaxAxes, string.Join(" ", axisNames));

                string szMain, szCurrent, szMode, szStatus, szAlarm, szEmg;
                int nSeq;
                cnc.READ_status(out szMain, out szCurrent, out nSeq, out szMode, out szStatus, out szAlarm, out szEmg);
                Console.WriteLine("status: main \"{0}\", current \"{1}\", line {2}, mode {3}, {4}, alarm {5}, EMG {6}", szMain, szCurrent, nSeq, szMode, szStatus, szAlarm, szEmg);

                short nDecPoint;
                string[] units;
                float[] mach, abs, rel, dist;
                // The write's result is printed before READ_position, so the relative position
                // shown is the one read after the move request.
                Console.WriteLine("WRITE_relpos Z 25: {0}", cnc.WRITE_relpos("Z", 25));
                cnc.READ_position(out axisNames, out nDecPoint, out units, out mach, out abs, out rel, out dist);
                Console.WriteLine("relative position: {0} = {1} ({2})", string.Join(" ", axisNames), string.Join(" ", rel), string.Join(" ", units));

                bool bAlarm;
                string[] alarms;
                DateTime[] times;
                cnc.READ_alm_current(out bAlarm, out alarms, out times);
                Console.WriteLine("alarms: {0} {1}", bAlarm, string.Join("; ", alarms));

                double dMacro1, dMacro100;
                cnc.WRITE_macro_single(1, 1.5);
                cnc.WRITE_macro_single(100, -2.25);
                cnc.READ_macro_single(1, out dMacro1);
                cnc.READ_macro_single(100, out dMacro100);
                // Arguments are evaluated left to right, so dMacro1 is boxed for printing before
                // the call for #5000 reuses it as its out target; the printed #1 is the value read
                // earlier.
                Console.WriteLine("macros: #1 = {0}, #100 = {1}, #5000 is out of range: {2}", dMacro1, dMacro100, cnc.READ_macro_single(5000, out dMacro1));

                int[] values;
                // The range is inclusive, so this reads four values: 100, 200, P323 as it stands,
                // and 300 when the writes above took effect.
                cnc.READ_param_data(321, 324, out values);
                Console.WriteLine("parameters 321-324: {0}", string.Join(" ", values));

                byte[] bits;
                string szPlcVersion;
                cnc.WRITE_plc_register(1019, 1020, new int[] { 105, 7 });
                cnc.READ_plc_register(1019, 1020, out values);
                cnc.WRITE_plc_sbit(10, 12, new byte[] { 1, 0, 1 });
                cnc.READ_plc_sbit(10, 12, out bits);
                cnc.READ_plc_ver(out szPlcVersion);
                Console.WriteLine("R1019-1020 = {0}, S10-12 = {1}, PLC version {2}", string.Join(" ", values), string.Join(" ", bits), szPlcVersion);
                short nType;
                short[] shorts;
                // Both calls write into the same out variables, and only their return values are
                // printed; the second call passes an end address (4) below its start (5).
                Console.WriteLine("READ_plc_addr Q: {0}, R end below start: {1}",
                    cnc.READ_plc_addr("Q", 0, 1, out nType, out bits, out shorts, out values), cnc.READ_plc_addr("R", 5, 4, out nType, out bits, out shorts, out values));

                double[] variables;
                cnc.READ_debug_variable(0, 3, out values);
                cnc.READ_system_variable(1, 1000, 1003, out variables);
                Console.WriteLine("debug variables 0-3: {0}, system variables 1000-1003: {1}", string.Join(" ", values), string.Join(" ", variables));

                // CreateDirectory also returns an existing folder, so a second run reuses it.
                string szPcDir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "CallenoRemoteExample")).FullName;
                // Downloads go to a subfolder, so the file coming back does not land on the local
                // O1000 it is compared with.
                string szNcFile = Path.Combine(szPcDir, "O1000"), szDownloadDir = Directory.CreateDirectory(Path.Combine(szPcDir, "download")).FullName;
                File.WriteAllText(szNcFile, "G00 X0. Z0.\r\nM30\r\n");
                // The upload call is the second argument, so it finishes before the progress and
                // error properties after it are read.
                Console.WriteLine("UPLOAD_nc_mem {0}: {1}, done {2}, error {3}, {4} of {5} bytes", szNcFile, cnc.UPLOAD_nc_mem(szNcFile),
                    cnc.isFileUploadDone, cnc.FileUploadErrorCode, cnc.FileUploadCurrentProgress, cnc.FileUploadTotalProgress);
                string[][] ncFiles;
                Console.WriteLine("READ_nc_mem_list: {0}", cnc.READ_nc_mem_list(out ncFiles));
                // The ?? guard keeps the loop from failing when READ_nc_mem_list leaves ncFiles
                // null.
                foreach (string[] ncFile in ncFiles ?? new string[0][])
                {
                    Console.WriteLine("  {0}", string.Join(", ", ncFile));
                }
                // DOWNLOAD_nc_mem runs before File.ReadAllText, which throws if no O1000 reached
                // the download folder.
                Console.WriteLine("DOWNLOAD_nc_mem O1000 to {0}: {1}, done {2}, error {3}, same text {4}", szDownloadDir, cnc.DOWNLOAD_nc_mem("O1000", szDownloadDir),
                    cnc.isFileDownloadDone, cnc.FileDownloadErrorCode, File.ReadAllText(Path.Combine(szDownloadDir, "O1000")) == File.ReadAllText(szNcFile));
            }
            return 0;
        }
    }
}
