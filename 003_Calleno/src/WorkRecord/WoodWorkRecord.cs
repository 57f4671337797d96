/*
 * Buffers work events in memory and appends them to a binary log every 20 minutes, on a Windows
 * Forms timer. The public calls encode a worklist name or a file state as bytes. RecordData stamps
 * each payload with a header, adds it to whichever of two lists is current, and adds its length to
 * a running total. On each tick the lists are swapped, and the drained list is serialized into one
 * array as header-plus-payload records. That array is appended to WorkLog1.dat under ..\Gncfiles\.
 * The log is created with a 13-byte signature-and-version head when missing, and rotated to
 * WorkLog2 and WorkLog3 once it exceeds 5 MB.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;

namespace WorkRecord
{
    public class WoodWorkRecord
    {
        /// <summary>
        /// 檔頭大小。
        /// </summary>
        private const int HEADSIGNATURESIZE = 11;

        /// <summary>
        /// 檔頭版本。之後如果變動Header結構，需要更改此版本號避免解析錯誤。
        /// </summary>
        private const short HEADVERSION = 1;

        /// <summary>
        /// 包含檔頭簽名及版本的大小。
        /// </summary>
        private const int TOTALHEADSIZE = 13;

        /// <summary>
        /// RecordDataHeader大小。
        /// </summary>
        private const int SIZEOFRecordDataHeader = 18;

        /// <summary>
        /// Three Int32 fields of 4 bytes each prefix every file-state payload: 3 × 4 = 12.
        /// </summary>
        private const int SIZEOFStrFileChange = 12;
        private const int TIMESHIFT = 10; // Tick是1000萬份一秒，右移10相當於 / 1024。

        /// <summary>
        /// Checked before each append, so a log can pass this size by up to one flushed batch
        /// before it rotates.
        /// </summary>
        private const int MAXRECORDSIZE = 5242880; // 5MB 
        private const int RECORDINTERVAL = 1200000; // 1,200,000 ms is a 20-minute flush period.

        /// <summary>
        /// 檔頭簽名。
        /// </summary>
        private const string HEADSIGNATURE = "DataRecord";

        /// <summary>
        /// 暫存檔案路徑。
        /// </summary>
        private const string RECORDPATH = @"..\Gncfiles\";
        #region Variable
        private static WoodWorkRecord m_WoodWorkRecord = new WoodWorkRecord();

        /// <summary>
        /// 工作記錄檔名稱。
        /// </summary>
        private static string m_WorkRecordLog_1 = @"WorkLog1.dat";
        private static string m_WorkRecordLog_2 = @"WorkLog2.dat";
        private static string m_WorkRecordLog_3 = @"WorkLog3.dat";

        /// <summary>
        /// Always refers to one of the two lists below; the tick swaps it, so new records land in
        /// the list that is not being written out.
        /// </summary>
        private static List<StrRecordData> m_CurRecordDataBuff = null;
        private static List<StrRecordData> m_ListRecordDataBuff_1 = new List<StrRecordData>();
        private static List<StrRecordData> m_ListRecordDataBuff_2 = new List<StrRecordData>(); // 用來當作交換使用。

        /// <summary>
        /// The sum of DateLength values in the current list, used to size the write buffer exactly.
        /// </summary>
        private static int m_nCurSize = 0;
        private static System.Windows.Forms.Timer m_timer = null;
        private static bool m_bWrittingRecord = false; // 用此變數阻止前一個事件未結束時又執行下一個事件

        #endregion

        /// <summary>
        /// Runs on the first use of the type. A Windows Forms timer raises Tick through the message
        /// loop of the thread that created it.
        /// </summary>
        static WoodWorkRecord()
        {
            m_CurRecordDataBuff = m_ListRecordDataBuff_1;
            m_timer = new System.Windows.Forms.Timer();
            m_timer.Enabled = true;
            m_timer.Interval = RECORDINTERVAL;
            m_timer.Tick += new EventHandler(m_timer_Tick);
        }

        /// <summary>
        /// The two public record calls pair these types with event IDs 1 and 2 respectively.
        /// </summary>
        public enum RecordDataType
        {
            DT_WORKLIST_NAME = 1,
            DT_FILE_STATE = 2,
        }

        public enum RecordState
        {
            NotProcessed = 0,
            LoadingMaterial = 1,
            Cutting = 2,
            PrintLabel = 3,
            DoneProcessed = 4
        }

        /// <summary>
        /// 記錄事件。
        /// </summary>
        public struct RecordDataHeader
        {
            /// <summary>
            /// 此次記錄的事件大小。
            /// </summary>
            public ushort DateLength; //資料長度

            /// <summary>
            /// 記錄發生時間。
            /// </summary>
            public ulong TimeTick;

            /// <summary>
            /// 此次資料類型。
            /// </summary>
            public UInt32 DataType;

            /// <summary>
            /// 此次記錄的事件ID。
            /// </summary>
            public ushort EventID;

            /// <summary>
            /// 備用。。
            /// </summary>
            public ushort DataArg;
        }

        public struct StrFileChange
        {
            public Int32 nState;                // 文件状态
            public Int32 WorkListNameLength;    // 工作清單名稱长度
            public Int32 FileNameLength;        // 文件名称长度
        }

        /// <summary>
        /// 紀錄格式
        /// </summary>
        public struct StrRecordData
        {
            /// <summary>
            /// 記錄檔頭。
            /// </summary>
            public RecordDataHeader Header;

            /// <summary>
            /// 記錄資料。
            /// </summary>
            public byte[] data;
        }

        #region Function

        /// <summary>
        /// 记录工作清单名称改变
        /// </summary>
        /// <param name="szWorkingListName"></param>
        public static void WorkingListNameChange(string szWorkingListName)
        {
            // The payload is the bare UTF-8 name with no length prefix; a reader takes its length
            // as DateLength minus 18.
            RecordData(1, (UInt16)RecordDataType.DT_WORKLIST_NAME, System.Text.Encoding.UTF8.GetBytes(szWorkingListName));
        }

        /// <summary>
        /// 记录文件状态的改变
        /// </summary>
        /// <param name="szCurWorkingListName">当前工作清单名称</param>
        /// <param name="szFileName">文件名称</param>
        /// <param name="nState">文件状态</param>
        public static void WorkFileStateChange(string szCurWorkingListName, string szFileName, RecordState nState)
        {
            byte[] WorkingListByte = System.Text.Encoding.UTF8.GetBytes(szCurWorkingListName);
            byte[] FileNameByte = System.Text.Encoding.UTF8.GetBytes(szFileName);
            int nStartIndex = 0;
            // Example: list "A" (1 byte) and file "B.nc" (4 bytes) give 12 + 1 + 4 = 17 bytes. The
            // state sits at offset 0, the list length at 4, the file length at 8, the list name at
            // 12 and the file name at 13.
            int ArraySize = SIZEOFStrFileChange + WorkingListByte.Length + FileNameByte.Length;
            byte[] RecordBytes = new byte[ArraySize];
            // BitConverter writes in the machine's byte order, little-endian on x86 and x64.
            BitConverter.GetBytes((int)nState).CopyTo(RecordBytes, nStartIndex);
            nStartIndex += 4;
            BitConverter.GetBytes(WorkingListByte.Length).CopyTo(RecordBytes, nStartIndex);
            nStartIndex += 4;
            BitConverter.GetBytes(FileNameByte.Length).CopyTo(RecordBytes, nStartIndex);
            nStartIndex += 4;
            WorkingListByte.CopyTo(RecordBytes, nStartIndex);
            nStartIndex += WorkingListByte.Length;
            FileNameByte.CopyTo(RecordBytes, nStartIndex);
            RecordData(2, (UInt16)RecordDataType.DT_FILE_STATE, RecordBytes);
        }

        /// <summary>
        /// 紀錄動作。
        /// </summary>
        private static void RecordData(UInt16 EventID, UInt16 DataType, byte[] data)
        {
            StrRecordData NewData = new StrRecordData();
            // The total is cast to ushort, so it holds at most 65535; a payload above 65517 bytes
            // wraps this length.
            NewData.Header.DateLength = (ushort)(SIZEOFRecordDataHeader + data.Length);
            // ToFileTimeUtc counts 100-ns intervals since 1601 UTC, so dividing by 10 stores
            // microseconds. DataArg is never set and stays 0.
            NewData.Header.TimeTick = (ulong)DateTime.Now.ToLocalTime().ToFileTimeUtc() / 10; //千万分之一秒为计时的基本单位。时间点有1601年开始 
            NewData.Header.DataType = DataType;
            NewData.Header.EventID = EventID;
            NewData.data = data;

            // The running total is what the tick uses to allocate the array that receives every
            // header and payload.
            m_CurRecordDataBuff.Add(NewData);
            m_nCurSize += NewData.Header.DateLength;
        }

        /// <summary>
        /// 創造新的工作記錄。
        /// </summary>
        private static void CreateNewWorkRecord()
        {
            // File.Create truncates any existing file. It is reached only when WorkLog1 is missing
            // or has just been moved away by the shift.
            string CurentLog = RECORDPATH + m_WorkRecordLog_1;
            FileStream FileCur = File.Create(CurentLog);
            byte[] temp = new byte[TOTALHEADSIZE];
            System.Text.Encoding.UTF8.GetBytes(HEADSIGNATURE).CopyTo(temp, 0);
            BitConverter.GetBytes(HEADVERSION).CopyTo(temp, HEADSIGNATURESIZE);
            FileCur.Write(temp, 0, TOTALHEADSIZE);
            FileCur.Flush();
            FileCur.Close();
        }

        /// <summary>
        /// Rotation runs oldest first (delete 3, move 2 to 3, move 1 to 2), so each File.Move
        /// targets a name that no longer exists.
        /// </summary>
        private static void ShiftWorkRecord()
        {
            if (File.Exists(RECORDPATH + m_WorkRecordLog_3))
                File.Delete(RECORDPATH + m_WorkRecordLog_3);

            if (File.Exists(RECORDPATH + m_WorkRecordLog_2))
                File.Move(RECORDPATH + m_WorkRecordLog_2, RECORDPATH + m_WorkRecordLog_3);

            if (File.Exists(RECORDPATH + m_WorkRecordLog_1))
                File.Move(RECORDPATH + m_WorkRecordLog_1, RECORDPATH + m_WorkRecordLog_2);
        }

        /// <summary>
        /// 取得檔案。
        /// </summary>
        /// <returns></returns>
        private static string GetRecordFile()
        {
            // A relative path, resolved against the process's current directory.
            string CurentLog = RECORDPATH + m_WorkRecordLog_1;
            if (!File.Exists(CurentLog))
            {
                CreateNewWorkRecord();
                return CurentLog;
            }

            FileInfo FileInfo = new FileInfo(CurentLog);
            long FileSize = FileInfo.Length;
            // Rotation happens only when the file is strictly larger than 5,242,880 bytes.
            if (FileSize > MAXRECORDSIZE)
            {
                ShiftWorkRecord();
                CreateNewWorkRecord();
            }

            return CurentLog;
        }

        public static void m_timer_Tick(object sender, EventArgs e)
        {
            // While a write is flagged as running, the next wait is shortened by 30 s, e.g.
            // 1,200,000 to 1,170,000 ms, and this tick is skipped.
            if (m_bWrittingRecord)
            {
                m_timer.Interval -= 30000; //還在寫入，延後時間到下一次。
                return;
            }

            m_bWrittingRecord = true;
            m_timer.Interval = RECORDINTERVAL; //a skipped tick's shorter wait ends here

            // The flag is cleared however the write ends, so a failed write does not stop the
            // later ones.
            try
            {
                int nBuffSize = 0;
                List<StrRecordData> WrittingRecord = null;

                // The swap and the size snapshot happen together, so nBuffSize matches exactly the
                // records in WrittingRecord.
                lock (m_CurRecordDataBuff)
                {
                    if (m_CurRecordDataBuff == m_ListRecordDataBuff_1)
                    {
                        WrittingRecord = m_ListRecordDataBuff_1;
                        m_CurRecordDataBuff = m_ListRecordDataBuff_2;
                    }
                    else
                    {
                        WrittingRecord = m_ListRecordDataBuff_2;
                        m_CurRecordDataBuff = m_ListRecordDataBuff_1;
                    }

                    nBuffSize = m_nCurSize;
                    m_nCurSize = 0;
                }
                // Example: payloads of 10 and 17 bytes give (18 + 10) + (18 + 17) = 63 bytes. An
                // empty list gives 0 bytes, yet the file is still opened or created below.
                byte[] temp = new byte[nBuffSize];

                for (int i = 0, nPos = 0; i < WrittingRecord.Count; i++)
                {
                    byte[] item = ConvertHeaderToArray(WrittingRecord[i].Header);

                    item.CopyTo(temp, nPos);
                    nPos += item.Length;

                    WrittingRecord[i].data.CopyTo(temp, nPos);
                    nPos += WrittingRecord[i].data.Length;
                }

                // Emptied now so the list is ready when it becomes current again at the next swap.
                WrittingRecord.Clear();
                #region Write Record
                // May rotate the log and start a fresh one with its 13-byte head before this batch
                // is appended.
                string WorkRecordFile = GetRecordFile();
                WriteRecordDataToFile(WorkRecordFile, temp);
                #endregion
            }
            finally
            {
                m_bWrittingRecord = false;
            }
        }

        private static void WriteRecordDataToFile(string szFile, byte[] temp)
        {
            // FileMode.Append creates the file if it is missing and positions writes at its end.
            FileStream fs = new FileStream(szFile, FileMode.Append, FileAccess.Write);
            BinaryWriter bw = new BinaryWriter(fs);
            bw.Write(temp);
            bw.Flush();
            bw.Close();
            fs.Close();
        }

        /// <summary>
        /// The fields are written at offsets 0, 2, 10, 14 and 16; changing this order or any size
        /// requires updating SIZEOFRecordDataHeader and HEADVERSION.
        /// </summary>
        private static byte[] ConvertHeaderToArray(RecordDataHeader header)
        {
            int index = 0;
            byte[] data = new byte[SIZEOFRecordDataHeader];
            BitConverter.GetBytes(header.DateLength).CopyTo(data, index);
            index += sizeof(ushort); //例如下一個加上的是UInt64大小，所以index就會加sizeof(UInt64)，也就是8。
            BitConverter.GetBytes(header.TimeTick).CopyTo(data, index);
            index += sizeof(UInt64);
            BitConverter.GetBytes(header.DataType).CopyTo(data, index);
            index += sizeof(UInt32);
            BitConverter.GetBytes(header.EventID).CopyTo(data, index);
            index += sizeof(ushort);
            BitConverter.GetBytes(header.DataArg).CopyTo(data, index);
            return data;
        }

        #endregion Function
    }
}
