
/*
 * Per-player channel counters for debugging. They hold the remote address and port, the highest
 * sent, received and confirmed packet numbers, dropped and traffic counts, ack queue sizes and
 * event counters.
 */
namespace BelroTo.Sdk.Internals.Network
{
	public struct PlayerChannelDebugStats
	{
		public string Address; 
		public ushort Port;
		public uint HighestReceivedPacket;
		public uint HighestSentPacket;
		public uint HighestConfirmedReceivedPacket;
		public uint HighestConfirmedSentPacket;
		public uint DroppedPackets;
		public uint OutgoingPackets;
		public uint IncomingPackets;
		public uint AckSendQueue;
		public uint AckRecvQueue;
		public uint EventId;
		public uint Events;
	}
}
