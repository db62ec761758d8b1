/*
 * Lists the key strings used to look up settings, both in the per-machine dictionary built by
 * ConfigurationUtils and in the application's AppSettings. Each field's string value, not its
 * field name, is the key that gets matched. Dictionary lookups compare keys case-sensitively,
 * while AppSettings lookups ignore case. A key that differs only in letter case can therefore be
 * found in AppSettings but missed in the dictionary.
 */
namespace AnswerCardScannerUtils
{
    /// <summary>
    /// Acts as a holder for static keys; nothing here reads or writes instance state.
    /// </summary>
    public class ConfigurationName
    {
        /// <summary>
        /// Sets nothing, because every key below is static and is read without an instance.
        /// </summary>
        public ConfigurationName()
        {
        }

        /// <summary>
        /// Every field is public static and not readonly, so assigning one at runtime changes the
        /// key that every later lookup through that field uses.
        /// </summary>
        public static string AppName = "AppName";

        public static string AppSecret = "AppSecret";
        public static string BitDepth = "BitDepth";

        /// <summary>
        /// The stored key starts lower-case although the field starts upper-case; dictionary
        /// entries must use the lower-case spelling to match.
        /// </summary>
        public static string CertificationInfo = "certificationInfo";

        public static string checkLocalTime = "checkLocalTime";

        public static string clientDataMaxSpace = "clientDataMaxSpace";

        public static string clientTitle = "clientTitle";

        public static string ClientVersion = "ClientVersion";

        public static string ConnectTimeout = "ConnectTimeout";

        public static string dbPathIsCommon = "dbPathIsCommon";

        public static string diskMinFreeSpace = "diskMinFreeSpace";

        public static string DPI200_PaperTypeTh = "DPI200_PaperTypeTh";

        public static string GetUpgradeInfoTimeOut = "GetUpgradeInfoTimeOut";

        public static string ifShowUi = "ifShowUi";

        public static string ImageDefaultErrorImageUrl = "ImageDefaultErrorImageUrl";

        public static string ImageDefaultErrorImageUrlA4 = "ImageDefaultErrorImageUrlA4";

        public static string ImageFormatStr = "ImageFormatStr";

        public static string ImageUploadQualityType = "ImageUploadQualityType";

        public static string ImgQuality = "ImgQuality";

        public static string keystoreUrl = "keystoreUrl";

        public static string lightUpgradeType = "lightUpgradeType";

        public static string LowSpeedStartFileCount = "LowSpeedStartFileCount";

        public static string LowSpeedStartTimeThread = "LowSpeedStartTimeThread";

        public static string LowSpeedThread = "LowSpeedThread";

        public static string MaxImagesInBuffer = "MaxImagesInBuffer";

        public static string originAllowKey = "originAllowKey";

        public static string originCheck = "originCheck";

        public static string pcUuidKey = "pcUuidKey";

        public static string DPI150_PaperTypeTh = "DPI150_PaperTypeTh";

        public static string PixelType = "PixelType";

        /// <summary>
        /// ConfigurationUtils.InitConfiguration seeds one of its two entries from AppSettings under
        /// this key.
        /// </summary>
        public static string portpool = "portpool";

        public static string RegistryLocalMachinePath = "RegistryLocalMachinePath";

        public static string RepetNum = "RepetNum";

        public static string Resolution = "Resolution";

        public static string ResolutionRed = "ResolutionRed";

        public static string scanDataPathKey = "scanDataPathKey";

        public static string scanHelpUrl = "scanHelpUrl";

        /// <summary>
        /// The field name starts lower-case but the key string starts upper-case; callers must
        /// match the string, as with serialNumberServiceUrl, servicesLogUri and
        /// uploadRecodeTaskCatch.
        /// </summary>
        public static string scanInfoServiceUri = "ScanInfoServiceUri";

        public static string ScanServiceUri = "ScanServiceUri";

        public static string ScanToolConfigUri = "ScanToolConfigUri";

        public static string serialNumberServiceUrl = "SerialNumberServiceUrl";

        public static string servicesLogUri = "ServicesLogUri";

        public static string servicesUpdateuRl = "servicesUpdateuRl";

        public static string ServiceUri = "ServiceUri";

        public static string showClearBtn = "showClearBtn";

        public static string SocketSchema = "SocketSchema";

        public static string SpeedTestFileCount = "SpeedTestFileCount";

        public static string SqliteAddr = "SqliteAddr";

        /// <summary>
        /// TCPAddr1 to TCPAddr3 are three separate keys; nothing here ties them to TCPPort.
        /// </summary>
        public static string TCPAddr1 = "TCPAddr1";

        public static string TCPAddr2 = "TCPAddr2";

        public static string TCPAddr3 = "TCPAddr3";

        public static string TCPPort = "TCPPort";

        public static string twainIndex = "twainIndex";

        public static string twainThreadSleetTime = "twainThreadSleetTime";

        public static string UpdateImagePathTaskCatch = "UpdateImagePathTaskCatch";

        public static string updateSRcanecordPathThreadTime = "updateSRcanecordPathThreadTime";

        /// <summary>
        /// UploadChannelPool keeps its mixed case in the stored key, unlike portpool, which is all
        /// lower-case.
        /// </summary>
        public static string UploadChannelPool = "UploadChannelPool";

        public static string uploadErrorSRcanecordThreadTime = "uploadErrorSRcanecordThreadTime";

        public static string uploadFirstCheckImageTimeOut = "uploadFirstCheckImageTimeOut";

        public static string uploadImgageThreadCount = "uploadImgageThreadCount";

        /// <summary>
        /// The stored key begins with an upper-case U, unlike the field name.
        /// </summary>
        public static string uploadRecodeTaskCatch = "UploadRecodeTaskCatch";

        public static string uploadScanRecordBatchCount = "uploadScanRecordBatchCount";

        public static string uploadSRcanecordThreadTime = "uploadSRcanecordThreadTime";

        public static string UploadType = "UploadType";

        public static string UploadUri1 = "UploadUri1";

        public static string UploadUri2 = "UploadUri2";

        public static string UploadUri3 = "UploadUri3";

        public static string UploadUriSpare = "UploadUriSpare";

        public static string UseDefaultErrorImage = "UseDefaultErrorImage";

        /// <summary>
        /// Used by ConfigurationUtils.InitConfiguration as the second seeded entry, next to
        /// portpool.
        /// </summary>
        public static string virtualDirectory = "virtualDirectory";
    }
}
