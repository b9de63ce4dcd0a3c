/*
 * Carries the outcome of a service operation across a data contract: a success flag, a friendly
 * message, an identity such as an inserted key, a tag and exception text. Factory members build
 * success, empty and failed results, and Invoke wraps an action. Append folds in further errors,
 * while OnSuccess, OnFailed and Then chain callbacks on the same instance.
 */
using System;
using System.Runtime.Serialization;

namespace VallaNo.ServiceModel {
    [Serializable, DataContract]
    public class ServiceResult : IResult {
        public ServiceResult() {
            Succeeded = true;
            Identity = -1;
            ErrorMessage = Exception = string.Empty;
        }

        /// <summary>
        /// Unlike FromException, this constructor keeps the full exception text and publishes
        /// nothing, so ThrowOnFail throws with the trace rather than just the message.
        /// </summary>
        public ServiceResult(Exception ex) {
            Succeeded = false;
            Identity = -1;
            ErrorMessage = ex.Message;
            Exception = ex.ToString();
        }

        /// <summary>
        /// Indicates whether the service was truly successful
        /// </summary>
        [DataMember]
        public bool Succeeded { get; set; }

        /// <summary>
        /// Friendly service error message
        /// </summary>
        [DataMember]
        public string ErrorMessage { get; set; }

        public bool Failed {
            get { return !Succeeded; }
        }

        /// <summary>
        /// Can be used for the Identity of an inserted record, or returns -1 for a failure, unless it has been updated.
        /// This object assumes -1 is a failure assuming DBMS identities are greater-then zero.
        /// If you want to use in a different situation use with caution.
        /// </summary>
        [DataMember]
        public long Identity { get; set; }

        /// <summary>
        /// Holds some meta data about the transaction
        /// </summary>
        [DataMember]
        public string Tag { get; set; }

        [DataMember]
        public string Exception { get; set; }

        public static ServiceResult Success {
            get { return new ServiceResult(); }
        }

        /// <summary>
        /// Returns a default/empty ServiceResult, indicating a negative result
        /// </summary>
        public static ServiceResult Empty {
            get {
                // Identity is 0 here, while Success, the failure factories and the other result
                // types' Empty use -1.
                return new ServiceResult() { Succeeded = false, Identity = 0, Tag = string.Empty, ErrorMessage = string.Empty, Exception = string.Empty };
            }
        }

        public static ServiceResult FromError(string format, params object[] args) {
            return FromResult(false, format, args);
        }

        /// <summary>
        /// Unlike the non-generic FromError, this publishes the formatted message through
        /// Error.PublishQuietly before building a T with Identity -1.
        /// </summary>
        public static T FromError<T>(string format, params object[] args) where T : ServiceResult, new() {
            Error.PublishQuietly(string.Format(format, args));
            T result = new T();
            result.ErrorMessage = string.Format(format, args);
            result.Exception = string.Empty;
            result.Succeeded = false;
            result.Identity = -1;
            return result;
        }

        /// <summary>
        /// The format always goes through string.Format, even with no args, so literal braces must
        /// be doubled.
        /// </summary>
        public static ServiceResult FromResult(bool succeeded, string format, params object[] args) {
            return new ServiceResult() { Succeeded = succeeded, ErrorMessage = string.Format(format, args) };
        }

        public static ServiceResult FromException(Exception ex) {
            return FromException<ServiceResult>(ex);
        }

        /// <summary>
        /// Publishes the exception, then builds T through its parameterless constructor and keeps
        /// only the message; any members a subclass adds keep their defaults.
        /// </summary>
        public static T FromException<T>(Exception ex) where T : ServiceResult, new() {

            Error.PublishQuietly(ex);

            T result = new T();
            result.ErrorMessage = ex.Message;
            result.Succeeded = false;
            result.Identity = -1;
            result.Exception = string.Empty;
            return result;
        }

        /// <summary>
        /// Throws with the first non-empty text among Exception, ErrorMessage or the generic
        /// resource text; does nothing on success.
        /// </summary>
        public void ThrowOnFail() {
            if (!Succeeded) {
                if (!string.IsNullOrEmpty(Exception)) {
                    throw new Exception(Exception);
                }
                else if (!string.IsNullOrEmpty(ErrorMessage)) {
                    throw new Exception(ErrorMessage);
                }
                else {
                    throw new Exception(LanguageResources.ERROR_UNKNOWN_SERVICE_RESULT_FAILURE);
                }
            }
        }

        public void Append(string error) {
            if (!string.IsNullOrEmpty(error)) {
                this.Succeeded = false;
                // Starting empty, "a" gives "a\r\n"; then "b" gives "a\r\n\r\nb\r\n", which leaves
                // a blank line between errors.
                if (!string.IsNullOrEmpty(this.ErrorMessage)) {
                    this.ErrorMessage += string.Format("\r\n{0}\r\n", error);
                }
                else {
                    this.ErrorMessage = string.Format("{0}\r\n", error);
                }
            }
        }

        /// <summary>
        /// Only failures are merged; a successful result adds nothing, since this type holds no
        /// items.
        /// </summary>
        public void Append(IResult result) {
            if (result != null)
                if (!result.Succeeded) Append(result.ErrorMessage);
        }

        public static ServiceResult Invoke(Action action) {
            // Starts from Empty, so a successful run returns Succeeded true with Identity 0, not
            // the -1 that Success gives.
            ServiceResult result = Empty;
            try {
                if (action != null) {
                    action();
                }
                result.Succeeded = true;
            }
            catch (Exception ex) {
                result = FromException(ex);
            }

            return result;
        }

        public ServiceResult OnSuccess(Action<ServiceResult> action) {
            if (Succeeded && action != null) {
                action(this);
            }
            return this;
        }

        public ServiceResult OnFailed(Action<ServiceResult> action) {
            if (!Succeeded && action != null) {
                action(this);
            }
            return this;
        }

        public ServiceResult Then(Action<ServiceResult> action) {
            if (action != null) {
                action(this);
            }
            return this;
        }
    }
}
