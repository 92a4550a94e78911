namespace OCAPIServer
{
    // Besides its own values, a TCPError holds the SocketException.ErrorCode that ended a service.
    public enum TCPError : int
    {
        S_OK = 0,
        ReceiveLengthTooShort = -1,
        UnKnownErr = -2
    }
}
