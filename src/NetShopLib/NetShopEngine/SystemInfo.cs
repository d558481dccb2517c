using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;

namespace NetShopEngine
{
    /// <summary>
    /// Memory and disk figures of this computer, in GB.
    /// </summary>
    public class SystemInfo
    {
        [StructLayout(LayoutKind.Sequential)]
        private struct MemoryStatusEx
        {
            public uint dwLength;
            public uint dwMemoryLoad;
            public ulong ullTotalPhys;
            public ulong ullAvailPhys;
            public ulong ullTotalPageFile;
            public ulong ullAvailPageFile;
            public ulong ullTotalVirtual;
            public ulong ullAvailVirtual;
            public ulong ullAvailExtendedVirtual;
        }

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool GlobalMemoryStatusEx(ref MemoryStatusEx buffer);

        private const double GB = 1024.0 * 1024 * 1024;

        /// <summary>
        /// The size and the free space of the system disk, the physical memory and the virtual
        /// memory (the page file). A figure that can't be read here stays as it was.
        /// </summary>
        public void GetMemoryInfo(ref double hardDiskAllSize, ref double memory, ref double virtualMemory, ref double hardDiskLaveSize)
        {
            try
            {
                DriveInfo drive = new DriveInfo(Path.GetPathRoot(Environment.SystemDirectory.Length > 0 ? Environment.SystemDirectory : AppDomain.CurrentDomain.BaseDirectory));
                hardDiskAllSize = drive.TotalSize / GB;
                hardDiskLaveSize = drive.AvailableFreeSpace / GB;
            }
            catch (Exception ex)
            {
                ExceptionLog.WriteLog(ex, "读取磁盘信息失败");
            }
            try
            {
                MemoryStatusEx status = new MemoryStatusEx { dwLength = (uint)Marshal.SizeOf(typeof(MemoryStatusEx)) };
                if (GlobalMemoryStatusEx(ref status))
                {
                    memory = status.ullTotalPhys / GB;
                    virtualMemory = status.ullTotalPageFile / GB - status.ullTotalPhys / GB;
                }
            }
            catch (Exception ex)
            {
                ExceptionLog.WriteLog(ex, "读取内存信息失败");
            }
        }

        /// <summary>
        /// The load of all processors now, in percent (sampled over 0.1 s); 0 when it can't be
        /// read here.
        /// </summary>
        public static float CurrentCpu
        {
            get
            {
                try
                {
                    using (PerformanceCounter counter = new PerformanceCounter("Processor", "% Processor Time", "_Total"))
                    {
                        counter.NextValue();
                        System.Threading.Thread.Sleep(100);
                        return counter.NextValue();
                    }
                }
                catch (Exception ex)
                {
                    ExceptionLog.WriteLog(ex, "读取CPU使用率失败");
                    return 0;
                }
            }
        }
    }
}
