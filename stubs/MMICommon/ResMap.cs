// Stand-in for the host HMI's resource map (Calleno.MMICommon.ResMap): the locale in use, and the
// text of a resource key (the stand-in holds no texts: a key is its own text).
namespace Calleno.MMICommon
{
    public static class ResMap
    {
        /// <summary>language code, as parameter 3209 gives it</summary>
        public static int Locale { get; set; }

        public static string Lookup(string szKey)
        {
            return szKey;
        }
    }
}

namespace Calleno.MMICommon.Dipole
{
    /// <summary>the namespace of the host's Dipole parts; OCAPIServer names it and takes nothing from it</summary>
    internal static class NamespaceAnchor
    {
    }
}
