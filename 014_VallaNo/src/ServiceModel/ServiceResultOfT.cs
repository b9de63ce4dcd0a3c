using System;
using System.Runtime.Serialization;

namespace VallaNo.ServiceModel
{
	/// <summary>
	/// A <see cref="ServiceResult"/> that carries the value the call produced.
	/// </summary>
	[Serializable, DataContract]
	public class ServiceResult<T> : ServiceResult
	{
		[DataMember]
		public T Value { get; set; }

		public static new ServiceResult<T> Success
		{
			get { return new ServiceResult<T>(); }
		}

		public static new ServiceResult<T> FromException(Exception ex)
		{
			return FromException<ServiceResult<T>>(ex);
		}
	}
}
