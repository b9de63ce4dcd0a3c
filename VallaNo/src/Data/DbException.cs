/*
 * A database exception that carries an integer error code beside the message and inner exception,
 * and keeps that code through serialization.
 */
using System;
using System.Runtime.Serialization;

namespace VallaNo.Data
{
    [Serializable]
    public class DbException : Exception, ISerializable
    {
        private int _errorCode;

        public DbException()
        {
        }

        public DbException(string message, int errorCode, Exception innerException)
            : base(message, innerException)
        {
            _errorCode = errorCode;
        }

        public int ErrorCode
        {
            get
            {
                return _errorCode;
            }
            set
            {
                _errorCode = value;
            }
        }

        public DbException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // Reads the "errorCode" entry written by GetObjectData, so the two keys must stay
            // identical.
            this.ErrorCode = info.GetInt32("errorCode");
        }

        public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
            // The base call stores the message and inner exception alongside the code.
            base.GetObjectData(info, context);
            info.AddValue("errorCode", this.ErrorCode);
        }
    }
}
