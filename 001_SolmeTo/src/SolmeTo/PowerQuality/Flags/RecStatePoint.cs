/*
 * Holds one RecState with its time and time code; only TimeCode can change after construction.
 */
using System;

namespace SolmeTo.PowerQuality.Flags
{
    public class RecStatePoint
    {
        public TimeSpan Time { get; }

        public int TimeCode { get; set; }

        public RecState State { get; }

        public RecStatePoint(TimeSpan time, int timeCode, RecState state)
        {
            Time = time;
            TimeCode = timeCode;
            State = state;
        } 
    }
}
