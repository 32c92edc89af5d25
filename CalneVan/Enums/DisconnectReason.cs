namespace CalneVan.Enums
{
    /// <summary>
    /// 远程控件 OnDisconnected 的断开原因码（e.discReason）
    /// </summary>
    public enum DisconnectReason
    {
        NoInfo = 0,
        LocalNotError = 1,
        RemoteByUser = 2,
        ByServer = 3,
        DNSLookupFailed = 260,
        OutOfMemory = 262,
        ConnectionTimedOut = 264,
        SocketConnectFailed = 516,
        OutOfMemory2 = 518,
        HostNotFound = 520,
        WinsockSendFailed = 772,
        OutOfMemory3 = 774,
        InvalidIPAddr = 776,
        SocketRecvFailed = 1028,
        InvalidSecurityData = 1030,
        InternalError = 1032,
        InvalidEncryption = 1286,
        DNSLookupFailed2 = 1288,
        GetHostByNameFailed = 1540,
        InvalidServerSecurityInfo = 1542,
        TimerError = 1544,
        TimeoutOccurred = 1796,
        ServerCertificateUnpackErr = 1798,
        InvalidIP = 2052,
        SslErrLogonFailure = 2055,
        LicensingFailed = 2056,
        AtClientWinsockFDCLOSE = 2308,
        InternalSecurityError = 2310,
        LicensingTimeout = 2312,
        InternalSecurityError2 = 2566,
        EncryptionError = 2822,
        DecryptionError = 3078,
        ClientDecompressionError = 3080
    }
}
