namespace SolmeTo.PowerQuality.Flags
{
    /// <summary>
    /// Recorder state held by a RecStatePoint; written as "Start" or "Stop" in the flag files.
    /// </summary>
    public enum RecState
    {
        Start,
        Stop
    }
}
