// Stand-in for the host program's information panel types, which are not available here: the
// engine interface the host calls and the panel's statuses, with only the members the plug-in uses.
namespace Autodesk.InfoCenter
{
    using System;

    /// <summary>
    /// The panel's statuses for an engine's answer.
    /// </summary>
    public enum InetStatus
    {
        ACEDINET_SUCCESS,
        ACEDINET_INVALID_URL,
        ACEDINET_TIMEOUT,
        ACEDINET_COULDNT_OPEN_URL,
        ACEDINET_UNKNOW_ISSUE
    }

    /// <summary>
    /// An internet transfer engine, as the host program calls it.
    /// </summary>
    public interface IInetEngine
    {
        InetStatus IsValidUrl(Uri sourceUrl);

        InetStatus TransferFile(Uri sourceUrl, out string localFilename, bool isASync);

        InetStatus TransferFileEx(Uri sourceUrl, out string localFilename, bool isASync,
                                  string login, string password);

        void SetParent(ref int pParent);
    }
}
