/*
 * Enums for install progress states and for download and disc-install error codes, each starting
 * at none.
 */
using System.Windows.Forms;

namespace controls
{
    public enum InstallState { none, connecting, downloading, unpacking, error, downloaded, installing, done }
    public enum DownloadError : int { none, unknown }
    public enum DiscInstallError : int { none, not_found, wrong_version, already_installed,  unknown }      
    }
