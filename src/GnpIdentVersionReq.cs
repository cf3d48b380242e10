/*
 * Reads the GNP_IDENT_VERSION_REQ identity item from a GN Protocol address and returns its
 * hardware and configuration ids through out parameters.
 */
using GnProtocol;

namespace FenteVel
{
    public static class GnpIdentVersionReq
    {
        public static void Read(IGnProtocol gnProtocol, byte gnDestinationAddress, out int hwId, out int cfgId)
        {
            const byte GNP_IDENT = 2;
            const byte GNP_IDENT_VERSION_REQ = 18;

            var reqPacket = new GnpPacket
                                {
                                    Command = GNP_IDENT,
                                    DestinationAddress = gnDestinationAddress,
                                    Type = GnpPacket.PacketType.Request,
                                    Data = new byte[] {GNP_IDENT_VERSION_REQ}
                                };

            var resPacket = gnProtocol.SendGnProtocolPacketAndWaitForResponse(reqPacket);

            // Each id is a single byte, so both lie in 0 to 255. FwVersionConstraints matches them
            // against the hw_id and cfg_id attributes.
            hwId = resPacket.Data[1];
            cfgId = resPacket.Data[2];
        }
    }
}
