namespace cyreVex.ServerDataAddIn
{
    /// <summary>
    /// Where ErrorLog.AddLogEntry writes an entry; the values are its log options.
    /// </summary>
    public enum vaLogLocationEnum
    {
        File = 1,
        FileAndEventLog = 2
    }
}

namespace cyrevex_Framework
{
    /// <summary>
    /// How serious a logged error is; the value is ErrorLog.AddLogEntry's log option: errors of the
    /// add-in's own start-up go to the log file, critical ones of a command to the event log, as the
    /// ribbon's commands log them.
    /// </summary>
    public enum MessageType
    {
        Error = 1,
        Critical = 3
    }
}
