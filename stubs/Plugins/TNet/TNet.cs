// Stand-in for the TNet networking library: the Buffer and DataNode types its Datagram and serialization interface name.
namespace TNet
{
    /// <summary>A datagram's payload; the game's files name the type and call none of its members.</summary>
    public class Buffer
    {
    }

    /// <summary>A node of serialized data; the game's files name the type and call none of its members.</summary>
    public class DataNode
    {
    }
}
