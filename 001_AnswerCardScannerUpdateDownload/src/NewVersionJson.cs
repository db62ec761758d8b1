namespace AnswerCardScanner.Update.Download
{
    /// <summary>
    /// The newer version the scan service offers. fileSize is the package size in bytes, as text.
    /// </summary>
    public class NewVersionJson
    {
        public string id { get; set; }

        public string versionCode { get; set; }

        public string softName { get; set; }

        public string updateContent { get; set; }

        public string fileSize { get; set; }

        public string upgradePackage { get; set; }
    }
}
