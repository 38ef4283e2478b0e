/*
 * Empty message class with no fields and no payload.
 */
namespace SydeLio.Messages
{
	public class BackgroundTaskMessage
	{
		public BackgroundTaskMessage()
		{
		}
	}
}
