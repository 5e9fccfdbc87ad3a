/*
 * Error reply to a call: a numeric code and an optional message, built by Connection.Process.
 */
namespace JSTP
{
	public class JSTPError
	{
		public int Code { get; private set; }
		public string Message { get; private set; }

		public JSTPError(int code, string message)
		{
			Code = code;
			Message = message;
		}

		public override string ToString()
		{
			return string.Format ("[JSTPError: code={0}, message={1}]", Code, Message);
		}
	}
}
