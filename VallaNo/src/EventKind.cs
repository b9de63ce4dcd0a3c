using System;
namespace VallaNo
{
	/// <summary>
	/// Event kind which describes the verbosity of a given event.
	/// </summary>
	public enum EventKind
	{
		Success,		// general success
		Information,	// informational success message
		Warning,		// warning of a potential error condition
		Error,			// an operation-level error condition
		Diagnostic,		// only for debugging purposes
		/// <summary>
		/// An alias: Default and Information are both 1.
		/// </summary>
		Default = Information,
		Info = Information,
	}

	/// <summary>
	/// A flags enumeration of the above event kinds.
	/// </summary>
	[Flags]
	public enum EventKindFilter
	{
		Any = 0,
		/// <summary>
		/// One bit per kind at the kind's position: Success 1, Information 2, Warning 4, Error 8,
		/// Diagnostic 16. Reordering EventKind changes these bits.
		/// </summary>
		Success = 1 << (int)EventKind.Success,
		Information = 1 << (int)EventKind.Information,
		Warning = 1 << (int)EventKind.Warning,
		Error = 1 << (int)EventKind.Error,
		Diagnostic = 1 << (int)EventKind.Diagnostic,
		All = EventKindFilter.Success | EventKindFilter.Information | EventKindFilter.Warning | EventKindFilter.Error | EventKindFilter.Diagnostic,
		/// <summary>
		/// Default is 14, without Success and Diagnostic; All is 31.
		/// </summary>
		Default = EventKindFilter.Information | EventKindFilter.Warning | EventKindFilter.Error,
	}
}
