// Stand-in for namespace Calleno.OpenCNC.Cnc of the remote CNC API: the event description CEvt and
// the operation-log reader that RemoteCnc.OPLogReader opens on a controller.
using System;

namespace Calleno.OpenCNC.Cnc
{
    /// <summary>a CNC event to listen for</summary>
    public class CEvt
    {
        public ushort nEvtID, nEvtArg, nStartID, nStartArg, nEndID, nEndArg;
    }

    /// <summary>reads the entries of an operation log in turn</summary>
    public class OPLogReader
    {
        private readonly TOPLog[] m_Log;
        private int m_nNext;

        protected OPLogReader(TOPLog[] log)
        {
            m_Log = log;
        }

        /// <summary>the count of entries not read yet</summary>
        public int EstimateTotalCount
        {
            get { return m_Log.Length - m_nNext; }
        }

        /// <summary>the next nCount entries, fewer at the end of the log</summary>
        public TOPLog[] ReadNext(uint nCount)
        {
            TOPLog[] next = new TOPLog[Math.Min((int)nCount, EstimateTotalCount)];
            Array.Copy(m_Log, m_nNext, next, 0, next.Length);
            m_nNext += next.Length;
            return next;
        }
    }
}
