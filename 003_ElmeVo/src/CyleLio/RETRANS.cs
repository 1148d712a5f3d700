using ValviTor; // the original C++ records

namespace CyleLio
{
    /// <summary>
    /// The values are fixed wire codes, so renumbering breaks peers.
    /// </summary>
    public enum RETRANS : int
    {
        CAP = 0,
        NOCAP = 1
    }
}
