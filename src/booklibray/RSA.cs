/*
 * Produces and checks registration codes bound to a machine. A code is an RSA PKCS#1 signature
 * over the SHA-1 hash of the ASCII machine code, Base64-encoded. It is made with a private key in
 * XML form and verified with the matching public key, and GetRsaPairKey creates such a key pair as
 * XML strings. The machine code comes from GetEncyptHardDiskSerialNumber, which tries three disk
 * sources in turn and scrambles the last eight characters into digits with a type prefix. Failures
 * come back as an empty string, false or the text ERROR rather than as exceptions.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.Management;
using System.IO;

namespace booklibray
{
    public class RSA
    {
        /// <summary>
        /// 根据用户的机器码，使用指定的私钥加密出一个注册码
        /// </summary>
        /// <param name="sPrivateKey">私钥</param>
        /// <param name="sMachineCode">机器码</param>
        /// <returns>注册码</returns>
        public static string CalRegKeyCode(string sPrivateKey, string sMachineCode)
        {
            try
            {
                using (RSACryptoServiceProvider rsaProvider = new RSACryptoServiceProvider())
                {
                    rsaProvider.FromXmlString(sPrivateKey);

                    RSAPKCS1SignatureFormatter RSAFormatter = new RSAPKCS1SignatureFormatter(rsaProvider);
                    //指定哈希算法类型为SHA1
                    RSAFormatter.SetHashAlgorithm("SHA1");

                    // ASCII encoding turns any non-ASCII character into '?', so signing and
                    // checking must both encode the machine code this same way to match.
                    byte[] inArray = Encoding.ASCII.GetBytes(sMachineCode);

                    SHA1Managed sha = new SHA1Managed();
                    byte[] hashValue = sha.ComputeHash(inArray);

                    byte[] outArray = RSAFormatter.CreateSignature(hashValue);


                    string sConfKey = Convert.ToBase64String(outArray);
                    return sConfKey;
                }
            }
            catch
            {
                // Any failure, such as malformed key XML or a key without private parts, yields an
                // empty string.
                return "";
            }
        }

        /// <summary>
        /// 验证注册码
        /// </summary>
        /// <param name="sPubKey">公钥</param>
        /// <param name="sMachineCode">机器码</param>
        /// <param name="sConformKey">注册码</param>
        /// <returns></returns>
        public static bool CheckKey(string sPubKey, string sMachineCode, string sConformKey)
        {
            try
            {
                using (RSACryptoServiceProvider rsaProvider = new RSACryptoServiceProvider())
                {
                    rsaProvider.FromXmlString(sPubKey);

                    RSAPKCS1SignatureDeformatter RSADeformatter = new RSAPKCS1SignatureDeformatter(rsaProvider);
                    RSADeformatter.SetHashAlgorithm("SHA1");

                    // Invalid Base64 throws here and is caught below, so a garbled code simply
                    // fails verification.
                    byte[] rgbSignature = Convert.FromBase64String(sConformKey);

                    SHA1Managed sha = new SHA1Managed();
                    byte[] hashaValue = sha.ComputeHash(Encoding.ASCII.GetBytes(sMachineCode));

                    return RSADeformatter.VerifySignature(hashaValue, rgbSignature);
                }

            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 生成一对RSA公钥和私钥
        /// </summary>
        /// <param name="sPublicKey"></param>
        /// <param name="sPrivateKey"></param>
        public static void GetRsaPairKey(out string sPublicKey, out string sPrivateKey)
        {
            using (RSACryptoServiceProvider rsaProvider = new RSACryptoServiceProvider())
            {
                // false exports only the public parameters for distribution; true also includes
                // the private parameters needed by CalRegKeyCode.
                sPublicKey = rsaProvider.ToXmlString(false);
                sPrivateKey = rsaProvider.ToXmlString(true);
            }
        }
        /// <summary>
        /// 方法1. 使用WMI获取磁盘序列号
        /// </summary>
        /// <returns></returns>
        public static string GetHardDiskSerialNumberByWMI()
        {
            string sDriveSN = "ERROR";
            try
            {
                //获取硬盘ID 
                ManagementObjectSearcher searcher = new
                ManagementObjectSearcher("Select * from win32_PhysicalMedia");
                // Takes the first physical medium that reports a serial number; if none does, the
                // ERROR sentinel is kept.
                foreach (ManagementObject mo in searcher.Get())
                {
                    if (mo["SerialNumber"] != null)
                    {
                        sDriveSN = mo["SerialNumber"].ToString().Trim();
                        break;
                    }
                }
            }
            catch
            {
                sDriveSN = "ERROR";
            }

            return sDriveSN;
        }

        /// <summary>
        /// 方法2. 使用 GetDiskInfo 库读取磁盘序列号
        /// </summary>
        /// <returns></returns>
        public static string GetHardDiskSerialNumberByDll()
        {
            string sDriveSN = "ERROR";
            try
            {
                // Any exception here is reported as the ERROR sentinel, which lets the caller fall
                // back to another source.
                sDriveSN = GetDiskInfo.HDiskInfo.GetSerialNumber(0);
            }
            catch
            {
                sDriveSN = "ERROR";
            }

            return sDriveSN;
        }

        /// <summary>
        /// 方法3. 使用磁盘的卷标作为磁盘序列号
        /// 
        /// </summary>
        /// <returns></returns>
        public static string GetDiskVolumeNumber()
        {
            string sDriveSN = "ERROR";

            try
            {
                DriveInfo[] dis = DriveInfo.GetDrives();
                string strName;
                //获得分区名称  d:\ c:\...
                foreach (DriveInfo d in dis)
                {
                    strName = d.Name;
                    // Uses the first drive whose name has at least two characters and prefixes its
                    // letter, e.g. drive C:\ gives C- followed by the volume value.
                    if (strName.Length >= 2)
                    {
                        sDriveSN = GetDiskInfo.HDiskVolumeNo.GetDiskVolume(strName.Substring(0, 1));
                        sDriveSN = strName.Substring(0, 1) + "-" + sDriveSN;
                        break;
                    }
                }
            }
            catch
            {
                sDriveSN = "ERROR";
            }

            return sDriveSN;
        }

        /// <summary>
        /// 获取加密后的硬盘序列号
        /// </summary>
        /// <returns></returns>
        public static string GetEncyptHardDiskSerialNumber()
        {
            // Starting from null makes the first branch always run. The library method is tried
            // first, then WMI, then the volume, and sKeyType records the last source tried as D, W
            // or C.
            string sHardDisk = null;
            string sKeyType = "";

            if (sHardDisk == null || sHardDisk == "ERROR") 
            {
                sKeyType = "D";
                sHardDisk = GetHardDiskSerialNumberByDll();
            }

            if (sHardDisk == null || sHardDisk == "ERROR") //如果DLL读取不出来,则使用WMI方法
            {
                sKeyType = "W";
                sHardDisk = GetHardDiskSerialNumberByWMI();
            }

            if (sHardDisk == null || sHardDisk == "ERROR")
            {
                sKeyType = "C";
                sHardDisk = GetDiskVolumeNumber();
            }

            // An empty string from a source is not ERROR, so it stops the fallbacks and then fails
            // this length check, returning ERROR.
            if (sHardDisk != null && sHardDisk.Length > 0 && sHardDisk != "ERROR")
            {
                int n = 8;
                if (sHardDisk.Length > n)
                {
                    // Only the last eight characters are kept, e.g. ABCD12345678 becomes 12345678.
                    sHardDisk = sHardDisk.Substring(sHardDisk.Length - n, n);
                }

                sHardDisk = sKeyType + ConvertSN(sHardDisk);
                return sHardDisk;
            }

            return ("ERROR");
        }

        /// <summary>
        /// Maps each character to a digit from 0 to 8 using its code and position: ((c + i + 2) *
        /// (i + 1) * 17) mod 9, plus 48. Example: '1' (49) at i = 0 gives 51 * 17 = 867, and 867
        /// mod 9 = 3, so '3'.
        /// </summary>
        private static string ConvertSN(string sNumber)
        {
            string sc = "";
            for (int i = 0; i < sNumber.Length; i++)
            {
                sc = sc + (char)(((sNumber[i] + i + 2) * (i + 1) * 17) % 9 + 48);
            }
            return sc;
        }
    }
}
