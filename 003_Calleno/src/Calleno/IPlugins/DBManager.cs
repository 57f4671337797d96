/*
 * Declares the enums for double-workstation file naming, the source that work files are loaded
 * from, and the outcome codes of a remote action.
 */
using Calleno.MMICommon;
using Calleno.MMICommon.Tools;

namespace Calleno.IPlugins
{
    public enum EDoubleWorkStationFileName
    {
        WithSuffixName,
        WithPrefixName,
        Normal
    }
    public enum ELoadFileType
    {
        LoadFromLabelAndNC,
        LoadFromXml
    }

    public enum ERemoteActionCodition
    {
        ProcessDone,
        WorkingFolderNotFound,
        RemoteDataFileFormatError,
        SystemBusy,
        DeleteFileError
    }
}
