/*
 * Signature for a call's reply: Connection passes either the result array or an error, with the
 * other argument null.
 */
namespace JSTP.Types
{
	public delegate void Callback(JSArray args, JSTPError error);
}
