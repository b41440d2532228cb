/*
 * Declares a message interface with a byte identifier, and a traffic car record.
 */
namespace RtmMessages
{
	public interface Message
	{
		byte MessageId { get; }
	}

	public struct TrafficCar
	{
		public byte CarId;
		public byte LaneIndex;
		public byte Reserved1;
		public byte Reserved2;
		public float PositionZ;
	}
}
