/*
 * Plain data holders for a device and its named, typed points. Points starts as an empty array,
 * not null, and nothing ties NumPoints to its length.
 */
using System;

namespace CyleLio
{
    public class GooseDevice
    {
        public string DeviceName { get; set; }
        public string CbRef { get; set; }
        public string GoId { get; set; }
        public string DatSet { get; set; }
        public uint NumPoints { get; set; }
        public GoosePoint[] Points { get; set; }

        public GooseDevice()
        {
            Points = new GoosePoint[0];
        }
    }

    public class GoosePoint
    {
        public string Name { get; set; }
        public GOOSE_POINT_TYPE Type { get; set; }
    }
}
