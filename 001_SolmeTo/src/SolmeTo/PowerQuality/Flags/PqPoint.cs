/*
 * Wraps either a flag point on a channel or a recording-state point in one record, so callers can
 * read Time and TimeCode without knowing which kind it holds. The constructor used fixes Type and
 * decides which of FlagPoint or RecPoint is set.
 */
using System;

namespace SolmeTo.PowerQuality.Flags
{
    public class PqPoint
    {
        public readonly PqPointType Type;
        public readonly int ChannelNumber; //Only for flag-type points!
        public readonly PqFlagPoint FlagPoint;
        public readonly RecStatePoint RecPoint;
        public readonly bool IsEOD;             //just for flag-type points...


        public TimeSpan Time
        {
            // The flag point takes precedence, and RecPoint is read only when FlagPoint is null.
            get {
                if (FlagPoint != null)
                    return FlagPoint.Time;
                return RecPoint.Time;
            }
        }
        public int TimeCode
        {
            get
            {
                if (FlagPoint != null)
                    return FlagPoint.TimeCode;
                return RecPoint.TimeCode;
            }
        }

        /// <summary>
        /// isLine selects PqLine, otherwise PqAnCh; the RecStatePoint constructor leaves
        /// ChannelNumber at 0 and IsEOD false.
        /// </summary>
        public PqPoint(int n, PqFlagPoint point, bool isLine, bool isEOD = false)
        {
            if(isLine){
                Type = PqPointType.PqLine;
            }
            else{
                Type = PqPointType.PqAnCh;
            }
            ChannelNumber = n;
            FlagPoint = point;
            RecPoint = null;
            IsEOD = isEOD;
        }
        public PqPoint(RecStatePoint point)
        {
            Type = PqPointType.RecState;
            FlagPoint = null;
            RecPoint = point;
        }

    }


}
