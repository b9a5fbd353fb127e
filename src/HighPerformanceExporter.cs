/*
 * Its static constructor runs when App forces it. It finds the exported symbols
 * NvOptimusEnablement and AmdPowerXpressRequestHighPerformance in the module named after this
 * assembly's manifest module, makes four bytes at each writable, stores 1 and restores the old
 * page protection. A symbol that is not exported, or a page that can't be unprotected, is skipped.
 * Nothing is written if the module handle lookup fails.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
namespace Launcher
{
    class HighPerformanceExporter
    {
        [DllImport("kernel32.dll", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
        static extern IntPtr GetProcAddress(IntPtr hModule,
            string procName);

        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        static extern bool GetModuleHandleEx(uint dwFlags, string lpModuleName,
            out IntPtr phModule);
        [DllImport("kernel32.dll", SetLastError = true)]
        static extern bool VirtualProtect(IntPtr lpAddress,
        uint dwSize, uint flNewProtect, out uint lpflOldProtect);

        const uint PAGE_READWRITE = 0x04;
        /// <summary>
        /// This flag returns the handle without taking a reference that would later need releasing.
        /// </summary>
        const uint GET_MODULE_HANDLE_EX_FLAG_UNCHANGED_REFCOUNT = 0x00000002;

        static unsafe HighPerformanceExporter()
        {
            Assembly asm = Assembly.GetExecutingAssembly();
            IntPtr module = IntPtr.Zero;
            if (GetModuleHandleEx(GET_MODULE_HANDLE_EX_FLAG_UNCHANGED_REFCOUNT,
                    asm.ManifestModule.Name, out module))
            {
                uint oldProtect;
                IntPtr pointerToExportedValue = GetProcAddress(module, "NvOptimusEnablement");
                if (pointerToExportedValue != IntPtr.Zero)
                {
                    if (VirtualProtect(pointerToExportedValue, sizeof(uint),
                        PAGE_READWRITE, out oldProtect))
                    {
                        // The exported value is overwritten in place; the original protection is
                        // put back right after.
                        uint* value = (uint*)pointerToExportedValue.ToPointer();
                        *value = 0x00000001;
                        VirtualProtect(pointerToExportedValue, sizeof(uint), oldProtect, out oldProtect);
                    }
                }

                pointerToExportedValue = GetProcAddress(module, "AmdPowerXpressRequestHighPerformance");
                if (pointerToExportedValue != IntPtr.Zero)
                {
                    if (VirtualProtect(pointerToExportedValue, sizeof(int),
                        PAGE_READWRITE, out oldProtect))
                    {
                        int* value = (int*)pointerToExportedValue.ToPointer();
                        *value = 1;
                        VirtualProtect(pointerToExportedValue, sizeof(int), oldProtect, out oldProtect);
                    }
                }
            }
        }
        private static void HighPerformanceExporter_DontCallThis()
        {
        }
    }
}
