namespace WindowsMessages
{
    /// <summary>
    /// Window messages between the display application (zulu, FCA) and the transport manager
    /// (TM). TM_FCA messages go to zulu and take free numbers of the block the status, signal,
    /// feature and remote service posts use (44550-44561); FCA_TM messages come from zulu and have
    /// a block of their own.
    /// </summary>
    public enum WM
    {
        // transport manager to zulu
        REG_1_TM_FCA = 44557,
        MODEM_REG_2_TM_FCA = 44558,
        REG_TRY_TM_FCA = 44560,
        CHECK_FOR_OUTBOX_TM_FCA = 44562,
        REG_FAIL_TM_FCA = 44563,

        // zulu to transport manager
        REG_STATUS_FCA_TM = 44600,
        REGISTER_NOW_FCA_TM = 44601,
        SYNC_START_FCA_TM = 44602,
        SYNC_STOP_FCA_TM = 44603,
        SIGNAL_STRENGTH_START_FCA_TM = 44604,
        SIGNAL_STRENGTH_STOP_FCA_TM = 44605,
        TRANSFER_NOW_FCA_TM = 44606,
        POLL_PERIOD_FCA_TM = 44607,
        JOB_START_FCA_TM = 44608,
        JOB_PAUSE_FCA_TM = 44609,
        JOB_RESUME_FCA_TM = 44610,
        JOB_END_FCA_TM = 44611,
        START_REMOTE_SERVICE_FCA_TM = 44612,
        STOP_REMOTE_SERVICE_FCA_TM = 44613,
        IS_REMOTE_SERVICE_ACTIVE_FCA_TM = 44614,
        WM_WINDOWS_SHUTDOWN = 44615
    }
}
