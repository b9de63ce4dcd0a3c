/*
 * Severity levels for alerts; Critical is 0, so default(AlertMode) is Critical.
 */
using System;

namespace VallaNo.StoreServ.Model
{
	/// <see cref="ConfigRuleException"/>
	/// <seealso cref="Exception" />
	[Serializable]
	public enum AlertMode : int
	{
		Critical = 0,
		Warning = 1,
		Info = 2,
		Notification = 3,
		Text = 4,
		Success = 5,
		Locked = 6,
		None = 7
	}
}
