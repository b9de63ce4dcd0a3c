/*
 * Alert settings: mode, message, timeout and closability, closable by default.
 */
namespace VallaNo.Infrastructure.Models
{
	public class Alert
	{
		public AlertType Mode { get; set; }
		public string Message { get; set; }
		public int TimeOut { get; set; }
		public bool CanClose { get; set; } = true;
	}
}
