namespace AnswerCardScannerWebSocket
{
    /// <summary>
    /// Result codes, numbered apart from the ones sent as literals (119, 300, 400-402, 500, 501).
    /// </summary>
    public enum HttpState
    {
        Success = 200,
        ScannerNotConnect = 600,
        ScannerConnectSuccess = 601,
        ScannerDiskFull = 602,
        ScannerDataSpaceMax = 603,
        RequestError = 604,
        TokenRefused = 605,
        NotSignedIn = 606
    }
}
