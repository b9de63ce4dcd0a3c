/*
 * Carries a list of items back from a service call, with the same success, error, identity and tag
 * fields as the other IResult types. Items can be filled from a DataReaderMapper when T implements
 * IDbReadable, and results can be merged with Append. OnSuccess, OnFailed and Then chain callbacks
 * and return the same instance.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using VallaNo.Data;

namespace VallaNo.ServiceModel {
    [Serializable, DataContract]
    public class ListResult<T> : IResult where T:new() {
        /// <summary>
        /// A new result counts as a success with Identity 0 and empty strings; Empty and
        /// FromException use -1 instead.
        /// </summary>
        public ListResult() {
            Succeeded = true;
            Exception = Tag = ErrorMessage = string.Empty;
            Identity = 0;
            this.Items = new List<T>();
        }

        [DataMember]
        public bool Succeeded { get; set; }

        [DataMember]
        public string ErrorMessage { get; set; }

        [DataMember]
        public List<T> Items { get; set; }

        public bool Failed {
            get { return !Succeeded; }
        }

        [DataMember]
        public long Identity {
            get; set;
        }

        [DataMember]
        public string Exception { get; set; }

        [DataMember]
        public string Tag { get; set; }

        /// <summary>
        /// Consumes the mapper until Read returns false, adding one item per row.
        /// </summary>
        public void AddAll(DataReaderMapper mapper) {
            while (mapper.Read()) {
                Add(mapper);
            }
        }

        public void Add(DataReaderMapper mapper) {
            T it = new T();
            // The check runs per item at runtime, so with a non-IDbReadable T the first row throws
            // and AddAll stops there.
            if(it is IDbReadable) {
                ((IDbReadable)it).Read(mapper);
            }
            else {
                throw new ApplicationException("In order to use Add(DataReaderMapper) on ListResult<T>, the item type must implement IDbReadable.");
            }

            Items.Add(it);
        }

        public static ListResult<T> Success {
            get { return new ListResult<T>(); }
        }

        /// <summary>
        /// Returns a default/empty ListResult, indicating a negative result
        /// </summary>
        public static ListResult<T> Empty {
            get {
                return new ListResult<T>() { Succeeded = false, Identity = -1, ErrorMessage = string.Empty, Exception = string.Empty, Tag = string.Empty };
            }
        }

        public static ListResult<T> FromError(string format, params object[] args) {
            return new ListResult<T>() { Succeeded = false, ErrorMessage = string.Format(format, args) };
        }

        public static ListResult<T> FromResult(bool succeeded, string format, params object[] args) {
            return new ListResult<T>() { Succeeded = succeeded, ErrorMessage = string.Format(format, args) };
        }

        public static ListResult<T> FromException(Exception ex) {
            // The exception is published quietly and only its message is kept. Exception stays
            // empty, so ThrowOnFail later throws with ErrorMessage.
            Error.PublishQuietly(ex);
            return new ListResult<T>() { ErrorMessage = ex.Message, Succeeded = false, Identity = -1, Exception = string.Empty };
        }

        /// <summary>
        /// Throws with the first non-empty text among Exception, then ErrorMessage, then a generic
        /// resource message; a successful result never throws.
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
                // Each error is followed by CRLF, so appending "a" then "b" to an empty message
                // gives "a\r\nb\r\n".
                this.ErrorMessage += string.Format("{0}\r\n", error);
            }
        }

        public void Append(IResult result) {
            if (result != null) {
                // A failed result contributes only its message. A successful ListResult of the
                // same T contributes its items, and any other successful result is ignored.
                if (!result.Succeeded) Append(result.ErrorMessage);
                else if (result is ListResult<T> list) {
                    this.Items.AddRange(list.Items);
                }
            }
        }

        public static ListResult<T> Invoke(Action action) {
            // Starts from Empty, so a successful run returns Succeeded true with Identity -1,
            // while a throwing action returns FromException instead.
            ListResult<T> result = Empty;
            try {
                if(action != null) {
                    action();
                }
                result.Succeeded = true;
            }
            catch(Exception ex) {
                result = FromException(ex);
            }

            return result;
        }

        public ListResult<T> OnSuccess(Action<ListResult<T>> action) {
            if(Succeeded && action != null) {
                action(this);
            }
            return this;
        }

        public ListResult<T> OnFailed(Action<ListResult<T>> action) {
            if(!Succeeded && action != null) {
                action(this);
            }
            return this;
        }

        /// <summary>
        /// Runs whatever the outcome; like OnSuccess and OnFailed, it returns this so that calls
        /// can be chained.
        /// </summary>
        public ListResult<T> Then(Action<ListResult<T>> action) {
            if(action != null) {
                action(this);
            }
            return this;
        }
    }
}
