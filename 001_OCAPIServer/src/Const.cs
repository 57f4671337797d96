/*
 * Fixed numbers shared across the server: the service kinds, the listening and auto-connect ports,
 * and the TCP result codes.
 */
using Calleno.MMICommon.Dipole;

namespace OCAPIServer
{
    public enum EServiceType
    {
        TCP_SERVER_DIPOLE       =   0,
        UDP_SERVER_DIPOLE       =   1,
        TCP_SERVER_ALARM        =   2,
        TCP_SERVER_UPDATE       =   3,
        TCP_SERVER_FILE         =   4,
        UDP_SERVER_DIPA         =   5,
        UDP_SERVER_DIPADBEGRESS =   6
    }

    public enum EPortNo
    {
        TCP_DIPOLE          =   5566,
        TCP_ALARM           =   5568,
        TCP_UPDATE          =   5570,
        TCP_FILE_TRANSFER   =   5572,
        AUTOCONNECT         =   8000,
        MMI_TCP_DIPOLE = 6666,
        MMI_TCP_ALARM = 6668,
        MMI_TCP_UPDATE = 6670,
        MMI_TCP_FILE_TRANSFER = 6672
    }

    /// <summary>
    /// TCP Error Code
    /// </summary>
    public enum TCPError
    {
        ShutDown        =   -2,
        UnKnownErr      =   -1,
        S_OK            =   0,
        CloseConnection =   1,
        ReceiveLengthTooShort = 2,
        /// <summary>
        /// The codes above 2 carry the Winsock numbers for an interrupted call (10004) and a
        /// connection reset by the peer (10054); the negative ones sit below S_OK.
        /// </summary>
        WSAEINTR        =   10004,
        WSAECONNRESET   =   10054,
    }
}
