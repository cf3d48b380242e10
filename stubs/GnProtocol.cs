// Stand-in for the vendor's GN protocol types.
namespace GnProtocol
{
    public class GnpPacket
    {
        public enum PacketType
        {
            Request,
            Command,
            Response
        }

        public byte DestinationAddress { get; set; }
        public PacketType Type { get; set; }
        public byte Command { get; set; }
        public byte[] Data { get; set; }
    }

    public interface IGnProtocol
    {
        GnpPacket SendGnProtocolPacketAndWaitForResponse(GnpPacket request);
    }
}
