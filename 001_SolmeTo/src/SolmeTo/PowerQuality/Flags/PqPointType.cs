namespace SolmeTo.PowerQuality.Flags
{
    /// <summary>
    /// What a PqPoint holds: an analog channel flag, a PQ line flag, or a recorder start/stop.
    /// </summary>
    public enum PqPointType
    {
        PqAnCh,
        PqLine,
        RecState
    }
}
