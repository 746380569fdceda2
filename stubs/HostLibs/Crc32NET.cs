// Stand-in for the outside library Crc32NET (its Crc32 hash class), which no package registry
// serves: Crc32 hands the work on to Force.Crc32's Crc32Algorithm from the Crc32.NET package.
namespace Crc32NET
{
    /// <summary>CRC32 as a HashAlgorithm: new Crc32().ComputeHash(bytes).</summary>
    public class Crc32 : Force.Crc32.Crc32Algorithm
    {
    }
}
