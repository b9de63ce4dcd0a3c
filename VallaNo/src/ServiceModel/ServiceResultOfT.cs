/*
 * A generic service result that adds a serialized Value to the base outcome. Its factories hide
 * the base ones with new, so each returns ServiceResult<T>, with Value left at default(T).
 */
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

		/// <summary>
		/// Each read builds a new instance, so one caller's changes never reach another.
		/// </summary>
		public static new ServiceResult<T> Success
		{
			get { return new ServiceResult<T>(); }
		}

		public static new ServiceResult<T> Empty
		{
			get { return new ServiceResult<T>() { Succeeded = false, Tag = string.Empty, ErrorMessage = string.Empty, Exception = string.Empty }; }
		}

		/// <summary>
		/// string.Format throws FormatException when the placeholders do not match args.
		/// </summary>
		public static new ServiceResult<T> FromError(string format, params object[] args)
		{
			return new ServiceResult<T>() { Succeeded = false, ErrorMessage = string.Format(format, args) };
		}

		public static new ServiceResult<T> FromException(Exception ex)
		{
			return FromException<ServiceResult<T>>(ex);
		}
	}
}
