// Stand-in for the host HMI's resource map (Calleno.MMICommon.ResMap): the locale in use.
namespace Calleno.MMICommon
{
    public static class ResMap
    {
        /// <summary>language code, as parameter 3209 gives it</summary>
        public static int Locale { get; set; }
    }
}

namespace Calleno.MMICommon.Dipole
{
    /// <summary>the namespace of the host's Dipole parts; OCAPIServer names it and takes nothing from it</summary>
    internal static class NamespaceAnchor
    {
    }
}
