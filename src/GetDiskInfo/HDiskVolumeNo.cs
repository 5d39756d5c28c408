/*
 * Reads a drive's volume serial number through the Win32 GetVolumeInformation call and returns it
 * as an uppercase hexadecimal string.
 */
using System.Management;
using System.Runtime.InteropServices;

namespace GetDiskInfo
{
    public class HDiskVolumeNo
    {

        [DllImport("kernel32.dll", EntryPoint = "GetVolumeInformation")]
        private static extern int GetVolumeInformation(
            string lpRootPathName, //目标磁盘
            string lpVolumeNameBuffer,
            int nVolumeNameSize,//卷名缓冲区大小
            ref int lpVolumeSerialNumber, //卷序列号
            int lpMaximumComponentLength,
            int lpFileSystemFlags,
            string lpFileSystemNameBuffer,
            int nFileSystemNameSize
            );

        /// <summary>
        /// drvID is a bare drive letter such as C, which becomes the root path C:\. Only the serial
        /// out-parameter is read and the return code is ignored, so if the call fails sn stays 0
        /// and the result is "0".
        /// </summary>
        public static string GetDiskVolume(string drvID)
        {
            int sn = 0;
            int MaxLen = 0;
            int nVolFlg = 0;
            string vTmp = null;
            string FileSysNameBuf = null;
            int result = 0;
            result = GetVolumeInformation(drvID + ":\\", vTmp, 256, ref sn, MaxLen, nVolFlg, FileSysNameBuf, 256);
            // "X" adds no padding, so a serial of 0x0A1B2C3D gives "A1B2C3D".
            return sn.ToString("X");
        }
    }
}
