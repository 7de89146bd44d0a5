namespace TransportManager
{
    /// <summary>
    /// File transfer events posted to zulu (STATUS with 1 while a transfer runs and 0 when it ends,
    /// REFRESH_OUTBOX) and to the package manager (UPDATE_MAIN).
    /// </summary>
    enum EventMessage
    {
        STATUS = 44570,
        UPDATE_MAIN = 44571,
        REFRESH_OUTBOX = 44572
    }
}
