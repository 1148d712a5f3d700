/*
 * Two int-backed enums classify GOOSE data, one by the value type of a frame point and one by a
 * point's role, with zero as None in both.
 */
namespace App.Iec61850.GooseCap
{
    public enum GooseFramePointType : int
    {
        None = 0,

        Boolean = 1,

        Bitstring = 2,

        Integer = 3,

        UInteger = 4,

        Single = 5,

        OctetString = 6,

        VisibleString = 7,

        Timestamp = 8,
    }
    public enum GoosePointType : int
    {
        None = 0,

        StatusValue = 1,

        Quality = 2,

        Timestamp = 3,
    }
}
