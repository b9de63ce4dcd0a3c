namespace VallaNo.Data
{
	/// <summary>
	/// Memory units. The value is the power of 1024 (or 1000) and the index into the unit names of
	/// <see cref="MemorySize"/>, so the order is fixed. The short names are aliases; whether a unit
	/// is SI or IEC is chosen by the caller's base10 flag.
	/// </summary>
	public enum MemoryUnits : ushort
	{
		Bytes = 0,
		Byte = Bytes,
		Kilobytes = 1,
		Megabytes = 2,
		MB = Megabytes,
		MegaByte = Megabytes,
		Gigabytes = 3,
		GB = Gigabytes,
		GiB = Gigabytes,
		Terabytes = 4,
		TB = Terabytes,
		Petabytes = 5,
		Exabytes = 6,
		Zettabytes = 7,
		Yottabytes = 8,
	}
}
