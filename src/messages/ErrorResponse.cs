namespace com.dorbeza.meposconnect.messages
{
	/// <summary>
	/// This class is the fall back response in the following
	/// circumstances:
	///     1) The device does not handle the incoming message type
	///     2) The device has no further information to give about
	///        why it may not have been able to handle the message
	///        Example:  "not valid serial number".
	/// </summary>
	class ErrorResponse
	{
		/* Constructor: ErrorResponse
		*
		* This constructor is normally used to set up an instance of this 
		* class implicitly through parsing of the message.
		*/ 
		public ErrorResponse()
		{
		}
		private static int MIN_ERRMESS_PAYLOADSIZE = 1;
	}}
