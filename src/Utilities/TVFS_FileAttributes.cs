using System.Runtime.InteropServices;

namespace CMPTEditor.Utilities
{
    /// <summary>
    /// Filled by the host's VFSAPI_VFS_GetFileAttributesByName export; Modified is an OLE
    /// automation date.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct TVFS_FileAttributes
    {
        public double Modified;
    }
}
