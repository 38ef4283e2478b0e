/*
 * Holds a settable DashboardModel; the constructor sets nothing.
 */
using SydeLio.Models;

namespace SydeLio.Messages
{
	public class DashboardMessage
	{
		public DashboardModel Message { get; set; }

        public DashboardMessage()
		{
		}
	}
}
