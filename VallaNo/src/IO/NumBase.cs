using System;

namespace VallaNo.IO
{
	/// <summary>
	/// Whether capacities are shown in powers of 1000 (SI: TB) or 1024 (IEC: TiB). The other names
	/// are aliases.
	/// </summary>
	public enum NumBase
	{
		Base10 = 0,
		Decimal = Base10,
		TenToThe3rdPower = Base10,
		Base2 = 1,
		Binary = Base2,
		TwoToThe10th = Base2,
	}

	/// <summary>The measurement system for weights and sizes.</summary>
	public enum UnitSystem
	{
		Metric,
		CustomaryUS,
	}

	/// <summary>A source that tells its listeners when its numeric base changes.</summary>
	public interface INumericBaseAware
	{
		NumBase NumericBase { get; }
		event EventHandler<EventArgs<NumBase>> NumericBaseChanged;
	}
}
