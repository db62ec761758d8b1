/*
 * Measures how much space a client data folder uses and how much space is free on its drive, then
 * formats both as G or M strings. GetClientHardDiskInfo calls a recursive folder-size walk and a
 * drive-letter lookup built on DriveInfo. CalculationSize compares two results using their used
 * size in megabytes.
 */
namespace AnswerCardScannerUtils
{
    using System;
    using System.IO;

    /// <summary>
    /// 获取磁盘相关信息  
    /// </summary>
    public class DiskInformationUtils
    {
        /// <summary>
        /// Subtracts right from left in megabytes and switches to G only above 1024 MB. For
        /// example, 3072 - 1024 gives "2.00G", exactly 1024 gives "1024.00M", 0 gives "0M", and a
        /// negative difference such as -5 gives "-5.00M".
        /// </summary>
        public static string CalculationSize(ClientHardDiskInfo leftInfo, ClientHardDiskInfo rightInfo)
        {
            string caculatLength = string.Empty;
            double length = leftInfo.TotalUsedLength - rightInfo.TotalUsedLength;
            double intLength = length / 1024f;
            if (intLength > 1)
            {
                caculatLength = (intLength.ToString("0.00")) + "G";
            }
            else
            {
                if (length == 0)
                {
                    caculatLength = (length.ToString("0.")) + "M";
                }
                else
                {
                    caculatLength = (length.ToString("0.00")) + "M";
                }
            }

            return caculatLength;
        }

        public static ClientHardDiskInfo GetClientHardDiskInfo(String dataPath)
        {
            ClientHardDiskInfo resultInfo = new ClientHardDiskInfo();
            try
            {

                //客户端数据空间
                // Bytes to MB. A missing directory counts as 0 and shows as "0M".
                double dataLength = GetDirectoryLength(dataPath) / 1024d / 1024d;
                resultInfo.TotalUsedLength = dataLength;

                // Data size uses one decimal in G, while free space below uses two.
                if ((dataLength / 1024f) > 1)
                {
                    resultInfo.ClientDataSpace = ((dataLength / 1024f).ToString("0.0")) + "G";

                    // Convert.ToInt32 rounds to nearest with ties to even, so 1.5 GB stores 2 and
                    // 2.5 GB stores 2.
                    resultInfo.ClientDataSpaceGB = Convert.ToInt32(dataLength / 1024d);
                }
                else
                {
                    if (dataLength == 0)
                    {
                        resultInfo.ClientDataSpace = ((dataLength).ToString("0.")) + "M";
                    }
                    else
                    {
                        resultInfo.ClientDataSpace = ((dataLength).ToString("0.00")) + "M";
                    }

                    resultInfo.ClientDataSpaceGB = 0;
                }

                //磁盘剩余空间
                // The free-space lookup uses the first character of dataPath as the drive letter,
                // so a relative path or a UNC path gives a wrong or zero result.
                double diskFreeLength = GetCurrentHardDiskFreeSpace(dataPath) / 1024d / 1024d;
                if ((diskFreeLength / 1024f) > 1)
                {
                    resultInfo.DiskFreeSpace = ((diskFreeLength / 1024f).ToString("0.00")) + "G";

                    resultInfo.DiskFreeSpaceGB = Convert.ToInt32(diskFreeLength / 1024d);
                    // Returns early so the megabyte formatting below runs only when free space is
                    // at most 1 GB.
                    return resultInfo;
                }
                resultInfo.DiskFreeSpace = ((diskFreeLength).ToString("0.")) + "M";

                resultInfo.DiskFreeSpaceGB = 0;
            }
            catch (Exception)
            {

            }

            return resultInfo;
        }

        /**
       * 获取指定目录下的文件夹大小
       */
        private static long GetDirectoryLength(String path)
        {
            if (!System.IO.Directory.Exists(path))
            {
                return 0;
            }
            long totalSize = 0;
            DirectoryInfo d = new DirectoryInfo(path);
            foreach (FileInfo fsi in d.GetFiles())
            {
                totalSize += fsi.Length;
            }
            DirectoryInfo[] directoryList = d.GetDirectories();
            if (directoryList.Length > 0)
            {
                for (int i = 0; i < directoryList.Length; i++)
                {
                    totalSize += GetDirectoryLength(directoryList[i].FullName);
                }
            }
            return totalSize;

        }

        /// <summary>
        /// 获得磁盘某分区的空闲空间
        /// </summary>
        /// <param name="str_HardDiskName">盘符号,如“C”</param>
        /// <returns>返回字节数</returns>
        public static long GetHardDiskFreeSpace(string str_HardDiskName)
        {
            // Turns "c" into "C:\" to match DriveInfo.Name. A null name throws, and an unknown
            // letter returns 0.
            str_HardDiskName = str_HardDiskName.ToUpper() + ":\\";
            System.IO.DriveInfo[] drives = System.IO.DriveInfo.GetDrives();
            foreach (System.IO.DriveInfo drive in drives)
            {
                if (drive.Name == str_HardDiskName)
                {
                    // TotalFreeSpace counts all free bytes on the volume, including any the
                    // current user may not be allowed to use.
                    return drive.TotalFreeSpace;
                }
            }
            return 0;
        }

        /// <summary>
        /// 获得磁盘某分区的容量空间
        /// </summary>
        /// <param name="str_HardDiskName">盘符号,如“C”</param>
        /// <returns>返回GB</returns>
        public static long GetHardDiskSpace(string str_HardDiskName)
        {
            str_HardDiskName = str_HardDiskName.ToUpper() + ":\\";
            System.IO.DriveInfo[] drives = System.IO.DriveInfo.GetDrives();
            foreach (System.IO.DriveInfo drive in drives)
            {
                if (drive.Name == str_HardDiskName)
                {
                    // Integer division truncates, so a 500.9 GB drive reports 500.
                    return drive.TotalSize / (1024 * 1024 * 1024);
                }
            }
            return 0;
        }

        /// <summary>
        /// 获得当前目录磁盘剩余空间
        /// </summary>
        /// <returns></returns>
        public static long GetCurrentHardDiskFreeSpace(string dictory)
        {
            long currHardDiskFreeSpace = 0;
            try
            {
                // An empty string throws here; the bare throw rethrows it with its stack intact.
                dictory = dictory.Substring(0, 1);
                currHardDiskFreeSpace = GetHardDiskFreeSpace(dictory);
            }
            catch (System.Exception)
            {
                throw;
            }
            return currHardDiskFreeSpace;
        }

        /// <summary>
        /// 获得当前目录磁盘容量
        /// </summary>
        /// <returns></returns>
        public static long GetCurrentHardDiskSpace()
        {
            long currHardDiskSpace = 0;
            try
            {
                // Uses the process working directory, not the client data path used elsewhere in
                // this class.
                string dictory = Environment.CurrentDirectory;
                dictory = dictory.Substring(0, 1);
                currHardDiskSpace = GetHardDiskSpace(dictory);
            }
            catch (System.Exception)
            {
                throw;
            }
            return currHardDiskSpace;
        }
    }
}
