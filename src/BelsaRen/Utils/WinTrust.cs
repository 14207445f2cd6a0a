/*
 * Verifies a file's embedded Authenticode signature through WinVerifyTrust in wintrust.dll.
 * WINTRUST_FILE_INFO is marshalled into unmanaged memory and WINTRUST_DATA points at it, so both
 * structs must keep the native field order and sizes, with cbStruct set to their marshalled size.
 * No UI is shown and revocation is not checked.
 */
using System;
using System.Runtime.InteropServices;

namespace BelsaRen.Utils
{
    /// <summary>
    /// Checks a file's embedded Authenticode signature with WinVerifyTrust.
    /// </summary>
    public static class WinTrust
    {
        private static readonly Guid WINTRUST_ACTION_GENERIC_VERIFY_V2 = new Guid("00AAC56B-CD44-11d0-8CC2-00C04FC295EE");

        private const uint WTD_UI_NONE = 2;
        private const uint WTD_REVOKE_NONE = 0;
        private const uint WTD_CHOICE_FILE = 1;

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct WINTRUST_FILE_INFO
        {
            public uint cbStruct;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string pcwszFilePath;
            public IntPtr hFile;
            public IntPtr pgKnownSubject;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct WINTRUST_DATA
        {
            public uint cbStruct;
            public IntPtr pPolicyCallbackData;
            public IntPtr pSIPClientData;
            public uint dwUIChoice;
            public uint fdwRevocationChecks;
            public uint dwUnionChoice;
            public IntPtr pFile;
            public uint dwStateAction;
            public IntPtr hWVTStateData;
            public IntPtr pwszURLReference;
            public uint dwProvFlags;
            public uint dwUIContext;
        }

        [DllImport("wintrust.dll", ExactSpelling = true, SetLastError = false)]
        private static extern int WinVerifyTrust(IntPtr hwnd, [MarshalAs(UnmanagedType.LPStruct)] Guid pgActionID, ref WINTRUST_DATA pWVTData);

        /// <summary>
        /// True only when WinVerifyTrust returns 0, that is the signature is present and trusted.
        /// </summary>
        public static bool VerifyEmbeddedSignature(string filePath)
        {
            var fileInfo = new WINTRUST_FILE_INFO
            {
                cbStruct = (uint)Marshal.SizeOf(typeof(WINTRUST_FILE_INFO)),
                pcwszFilePath = filePath
            };
            // WINTRUST_DATA only holds this pointer, so the block must stay allocated until
            // WinVerifyTrust returns; the finally frees it on every path, including a throw.
            var pFile = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(WINTRUST_FILE_INFO)));
            try
            {
                // Copying the struct in allocates a native copy of the path string;
                // DestroyStructure frees that copy before FreeHGlobal frees the block itself.
                Marshal.StructureToPtr(fileInfo, pFile, false);
                var data = new WINTRUST_DATA
                {
                    cbStruct = (uint)Marshal.SizeOf(typeof(WINTRUST_DATA)),
                    dwUIChoice = WTD_UI_NONE,
                    fdwRevocationChecks = WTD_REVOKE_NONE,
                    dwUnionChoice = WTD_CHOICE_FILE,
                    pFile = pFile
                };
                // dwStateAction is left 0, so no verification state is kept and no closing call is
                // needed; any nonzero result, such as for an unsigned file or an untrusted chain,
                // gives false.
                return WinVerifyTrust(IntPtr.Zero, WINTRUST_ACTION_GENERIC_VERIFY_V2, ref data) == 0;
            }
            finally
            {
                Marshal.DestroyStructure(pFile, typeof(WINTRUST_FILE_INFO));
                Marshal.FreeHGlobal(pFile);
            }
        }
    }
}
