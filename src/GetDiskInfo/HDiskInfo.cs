/*
 * Reads a physical disk's serial number without administrator rights. It opens \\.\PhysicalDriveN,
 * asks DeviceIoControl for the standard storage device descriptor into a 1024-byte buffer, and
 * decodes the string at the serial offset the descriptor gives. Each failure on the way, from
 * opening the disk to an empty result, yields the text "ERROR" instead of an exception.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace GetDiskInfo
{
    public class HDiskInfo
    {
        private const uint FILE_SHARE_READ_WRITE = 3;
        private const uint OPEN_EXISTING = 3;
        private const uint IOCTL_STORAGE_QUERY_PROPERTY = 0x2D1400;

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr CreateFile(string lpFileName, uint dwDesiredAccess, uint dwShareMode,
            IntPtr lpSecurityAttributes, uint dwCreationDisposition, uint dwFlagsAndAttributes, IntPtr hTemplateFile);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool DeviceIoControl(IntPtr hDevice, uint dwIoControlCode, byte[] lpInBuffer, int nInBufferSize,
            byte[] lpOutBuffer, int nOutBufferSize, out int lpBytesReturned, IntPtr lpOverlapped);

        [DllImport("kernel32.dll")]
        private static extern bool CloseHandle(IntPtr hObject);

        /// <summary>
        /// 读取第drive个物理磁盘的序列号（STORAGE_DEVICE_DESCRIPTOR），读不到时返回"ERROR"
        /// </summary>
        public static string GetSerialNumber(int drive)
        {
            // Access 0 queries the device without needing administrator rights.
            IntPtr hDisk = CreateFile("\\\\.\\PhysicalDrive" + drive, 0, FILE_SHARE_READ_WRITE, IntPtr.Zero, OPEN_EXISTING, 0, IntPtr.Zero);
            // CreateFile returns INVALID_HANDLE_VALUE on failure, for example for a drive number
            // with no disk. No handle is open then, so this return comes before the try and skips
            // its CloseHandle.
            if (hDisk == new IntPtr(-1))
            {
                return "ERROR";
            }
            try
            {
                // STORAGE_PROPERTY_QUERY: PropertyId 0 (StorageDeviceProperty), QueryType 0 (PropertyStandardQuery).
                byte[] query = new byte[12];
                byte[] descriptor = new byte[1024];
                int nBytes;
                if (!DeviceIoControl(hDisk, IOCTL_STORAGE_QUERY_PROPERTY, query, query.Length, descriptor, descriptor.Length, out nBytes, IntPtr.Zero))
                {
                    return "ERROR";
                }
                // SerialNumberOffset, a zero-terminated ASCII string within the descriptor.
                int offset = BitConverter.ToInt32(descriptor, 24);
                // The offset must fall inside the bytes actually returned, and zero means the
                // descriptor has no serial number. With nBytes 100, an offset of 100 is rejected.
                if (offset <= 0 || offset >= nBytes)
                {
                    return "ERROR";
                }
                // The buffer starts zeroed, so when nBytes is under 1024 a terminator is found at
                // nBytes at the latest. A result of -1 makes the string run to nBytes.
                int end = Array.IndexOf(descriptor, (byte)0, offset);
                string sn = Encoding.ASCII.GetString(descriptor, offset, (end < 0 ? nBytes : end) - offset).Trim();
                // Trim removes padding, so a serial made only of spaces also ends as "ERROR".
                return sn.Length > 0 ? sn : "ERROR";
            }
            finally
            {
                CloseHandle(hDisk);
            }
        }
    }
}
