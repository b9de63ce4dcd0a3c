using System;
using System.Collections.Generic;
using System.Runtime.Serialization.Json;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace VallaNo.IO {
	// ******************************************************************
    /**
     * 
     * @Version 1.0
     * @Product .NET
     * @Category serialization
     * @Summary Provides methods for serializing objects into JSON text format.
     */
    public static class JsonObjectSerializer {

		// ------------------------------------------------------------------
		/// <summary>
		/// Tries to serialize the instance object into JSON object format.
		/// </summary>
		/// <typeparam name="T">The type of object to serialize.</typeparam>
		/// <param name="instance">The object instance to serialize.</param>
		/// <param name="json">Returns the serialized JSON text.</param>
		/// <returns>Returns true if the serialization is successful.
			/// Otherwise returns false and the exception is published.</returns>
		public static bool TrySerialize<T>(T instance, out string json) where T: class {
			// On any failure json stays empty and false is returned. The exception goes to
			// Error.PublishQuietly, not to the caller.
			json = String.Empty;
			bool success = false;
			try {
				// A null instance serializes to an empty string, so this reports true with empty
				// json.
				json = JsonObjectSerializer.Serialize<T>(instance);
				success = true;
			} catch (Exception ex) {
				Error.PublishQuietly(ex);
			}
			return success;
		}

        // ------------------------------------------------------------------
        /// <summary>
        /// Serializes the specified instance object to JSON text.
        /// </summary>
        /// <typeparam name="T">The type of object to serialize.</typeparam>
        /// <param name="instance">The object to serialize.</param>
        /// <returns>Returns a serialized JSON string.</returns>
        /// <remarks>
        /// The template type can be Lists or simple object instances.
        /// </remarks>
        public static string Serialize<T>(T instance) where T: class {
			if (instance == null) {
				// Null gives an empty string, not the JSON literal "null".
				return String.Empty;
			}
			// No settings are passed, so JsonConvert.DefaultSettings apply if set elsewhere.
			return JsonConvert.SerializeObject(instance);
        } // method : Serialize()


		// ------------------------------------------------------------------
		/// <summary>
		/// Tries to serialize the instance object into JSON object format.
		/// </summary>
		/// <param name="instance">The object instance to serialize.</param>
		/// <param name="json">Returns the serialized JSON text.</param>
		/// <returns>Returns true if the serialization is successful.
		/// Otherwise returns false and the exception is published.</returns>
		public static bool TrySerialize(object instance, out string json) {
			json = String.Empty;
			bool success = false;
			try {
				json = JsonObjectSerializer.Serialize(instance);
				success = true;
			} catch (Exception ex) {
				Error.PublishQuietly(ex);
			}
			return success;
		}

		// ------------------------------------------------------------------
		/// <summary>
		/// Serializes the specified instance object to JSON text.
		/// </summary>
		/// <param name="instance">The object to serialize.</param>
		/// <returns>Returns a serialized JSON string.</returns>
		/// <remarks>
		/// The instance can be a List or a simple object instance.
		/// </remarks>
		public static string Serialize(object instance) {
			if (instance == null) {
				return String.Empty;
			}
			return JsonConvert.SerializeObject(instance);
		} // method : Serialize()

		// ------------------------------------------------------------------
		/// <summary>
		/// Tries to deserialize the specified json string into an instance of
		/// type T.
		/// </summary>
		/// <typeparam name="T">The type of instance to be serialized.  If
		/// the type T does not match the serialized text, then an error is
		/// thrown.</typeparam>
		/// <param name="json">Textual JSON serialized object instance.</param>
		/// <param name="instance">The serialized instance.</param>
		public static bool TryDeserialize<T>(string json, out T instance) where T : class {
			instance = default(T);
			bool success = false;
			try {
				// Success is reported whenever no exception occurs, even when the result is null,
				// e.g. for the text "null". The XML counterpart returns false in that case.
				instance = JsonObjectSerializer.Deserialize<T>(json);
				success = true;
			} catch (Exception ex) {
				Error.PublishQuietly(ex);
			}
			return success;
		}

        // ------------------------------------------------------------------
        /// <summary>
        /// Deserializes the specified json string into an instance of
        /// type T.
        /// </summary>
        /// <typeparam name="T">The type of instance to be serialized.  If
        /// the type T does not match the serialized text, then an error is
        /// thrown.</typeparam>
        /// <param name="json">Textual JSON serialized object instance.</param>
        /// <returns>Returns the strongly type instance.</returns>
        public static T Deserialize<T>(string json) where T : class {
            // Unlike the Type overload, this has no empty-text guard, and the text goes straight
            // to JsonConvert.
            return JsonConvert.DeserializeObject<T>(json);
        } // method : Deserialize()

		// ------------------------------------------------------------------
		/// <summary>
		/// Tries to Deserializes the specified json string into an instance of
		/// the specified type.
		/// </summary>
		/// <param name="json">Textual JSON serialized object instance.</param>
		/// <param name="type">The type of instance to be deserialized.</param>
		/// <param name="instance">Returns the deserialized instance.</param>
		public static bool TryDeserialize(string json, Type type, out object instance) {
			instance = null;
			bool success = false;
			try {
				instance = JsonObjectSerializer.Deserialize(json, type);
				success = true;
			} catch (Exception ex) {
				Error.PublishQuietly(ex);
			}
			return success;
		} // method : Deserialize()

		// ------------------------------------------------------------------
		/// <summary>
		/// Deserializes the specified json string into an instance of
		/// the specified type.
		/// </summary>
		/// <param name="json">Textual JSON serialized object instance.</param>
		/// <param name="type">The type of instance to be deserialized.</param>
		/// <returns>Returns the deserialized instance.</returns>
		public static object Deserialize(string json, Type type) {
			// Null or empty text returns null without calling JsonConvert, so text from
			// serializing a null instance reads back as null.
			if (String.IsNullOrEmpty(json)) {
				return null;
			}
			return JsonConvert.DeserializeObject(json, type);
		} // method : Deserialize()

    } // class
} // ns
