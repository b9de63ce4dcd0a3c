/*
 * BroadcastService delivers each sent context and data through OnObjectReceived.
 */
namespace VallaNo.ComponentModel
{
	public interface IObjectReceiver
	{
		void OnObjectReceived(string context, object data);
	}
}
