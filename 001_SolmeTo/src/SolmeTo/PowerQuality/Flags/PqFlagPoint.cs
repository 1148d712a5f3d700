/*
 * Holds one timestamped PQ_STATE value with its time code and a Sync character. Time and TimeCode
 * stay settable after construction, while Sync is fixed.
 */
using System;
using SolmeTo.Recorder;
using AppDSP_PC;

namespace SolmeTo.PowerQuality.Flags
{
    public class PqFlagPoint
    {
        public PQ_STATE State;
        public TimeSpan Time
        {
            get;
            set;
        }

        public int TimeCode
        {
            get;
            set;
        }

        public char Sync
        {
            get;
        }
        public PqFlagPoint(TimeSpan time, int timeCode, char sync, PQ_STATE state)
        {
            Time = time;
            TimeCode = timeCode;
            Sync = sync;
            State = state;
        }
    }
}
