namespace VallaNo.ServiceModel
{
	/// <summary>The outcome shared by every service result.</summary>
	public interface IResult
	{
		bool Succeeded { get; }
		string ErrorMessage { get; }
	}
}
