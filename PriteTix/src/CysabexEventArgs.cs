/*
 * Mutable data holder carrying sender and recipient IDs, payload bytes, and routing flags.
 */
namespace PriteTix
{
	public class CysabexEventArgs
	{
		public string SenderID;
		public string ToUserID;
		public byte[] SendBytes;
		public CysabexSendtoType SendTo;
		public bool IsMsg;
		public object Detail;
	}
}
