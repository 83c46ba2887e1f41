/*
 * Reads a file's modified time through "VFSAPI_VFS_GetFileAttributesByName", a function exported
 * by the host process's own executable. It finds the function at run time with LoadLibrary and
 * GetProcAddress and calls it through a marshalled delegate. The value returned is the Modified
 * field of the attributes as a double, in whatever units the host uses. CMPTServerDocument stores
 * it as both its file and document dates.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;


namespace CMPTEditor.Utilities
{
    public static class VFS_Utils
    {
        public static double GetFileModifiedDateTime(string argFileName)
        {
            // Loading the main module's file gives its module handle with a reference that
            // FreeLibrary releases below, so GetProcAddress can search the host's own exports.
            IntPtr hModule;
            string moduleName;
            using (var process = Process.GetCurrentProcess())
            {
                hModule = LoadLibrary(process.MainModule.FileName);
                // Keeps only the module's name for the error message, because the Process object
                // is disposed at the end of this block.
                moduleName = Path.GetFileName(process.MainModule.ModuleName);
            }
            try
            {

                // GetProcAddress takes an ANSI name, which the LPStr marshalling below supplies.
                var procAddress = GetProcAddress(hModule, "VFSAPI_VFS_GetFileAttributesByName");
                // A missing export throws with the module name, and the finally block still frees
                // the module.
                if (procAddress == IntPtr.Zero)
                    throw new Exception($"Can't find function \"VFSAPI_VFS_GetFileAttributesByName\" in library \"{moduleName}\"");

                // Nothing is cached, so every call repeats the load, lookup and free.
                var proc = (VFSAPI_VFS_GetFileAttributesByNameNew)Marshal.GetDelegateForFunctionPointer(procAddress, typeof(VFSAPI_VFS_GetFileAttributesByNameNew));
                TVFS_FileAttributes attributes = new TVFS_FileAttributes();
                // The function returns nothing, so the result is only what it wrote into
                // attributes.
                proc(argFileName, ref attributes);
                return attributes.Modified;
            }
            finally
            {
                FreeLibrary(hModule);
            }

        }

        [DllImport("kernel32.dll")]
        private static extern IntPtr LoadLibrary([MarshalAs(UnmanagedType.LPStr)] string libFileName);

        [DllImport("kernel32.dll")]
        private static extern IntPtr GetProcAddress(IntPtr module, [MarshalAs(UnmanagedType.LPStr)] string procName);

        [DllImport(@"kernel32.dll")]
        static extern bool FreeLibrary(IntPtr module);

        /// <summary>
        /// Uses the stdcall convention with Unicode marshalling, so argFileName is passed as a
        /// UTF-16 string, unlike the ANSI strings given to the kernel32 imports above.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        private delegate void VFSAPI_VFS_GetFileAttributesByNameNew(
          string argFileName,
          ref TVFS_FileAttributes argAttributes);

       
    }
}
