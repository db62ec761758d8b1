/*
 * Holds disk-usage figures filled by DiskInformationUtils.GetClientHardDiskInfo: display strings
 * with a G or M suffix, whole gigabytes, and used size in megabytes.
 */
namespace AnswerCardScannerUtils
{

    public class ClientHardDiskInfo
    {
        public string ClientDataSpace { get; set; }

        public double ClientDataSpaceGB { get; set; }

        public string DiskFreeSpace { get; set; }

        public double DiskFreeSpaceGB { get; set; }

        public double TotalUsedLength { get; set; }
    }
}
