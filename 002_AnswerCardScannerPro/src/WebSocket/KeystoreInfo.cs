namespace AnswerCardScannerWebSocket
{
    /// <summary>
    /// 证书信息：md5 of the certificate file and, when newly fetched, the file itself in Base64.
    /// </summary>
    public class KeystoreInfo
    {
        public string md5 { get; set; }

        public string pkg { get; set; }
    }
}
