using ValviTor; // the original C++ records
using System.Linq;

namespace CyleLio
{
    /// <summary>
    /// The numeric values match goose map addresses, so they must not be renumbered.
    /// </summary>
    public enum GOOSE_POINT_TYPE  // directly related to the address in goose map, not reduced from goosepoint.ptype
    {
        None = 0,
        StatusValue = 1,
        Quality = 2,
        Timestamp = 3
    }
}
