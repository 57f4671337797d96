/*
 * Numbers the kinds of processing file, with zero kept for Undefined.
 */
namespace Calleno.IPlugins
{
    /// <summary>
    /// 加工檔類別
    /// </summary>
    public enum EFileType
    {
        Undefined = 0,
        NC = 1,
        Label = 2,
        Cycle = 3,
        Xml = 4,
        Folder = 5,
        Cad = 6
    }
}
