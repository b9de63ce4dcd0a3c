using System;
using System.Xml.Serialization;
using System.Diagnostics;
using System.IO;

namespace VallaNo.IO {
	// ******************************************************************
    /**
     * 
     * @Version 1.0
     * @Product .NET
     * @Category io
     * @Summary File to serialize to XML file format.
     */
	public class XmlObjectSerializer {

        // ------------------------------------------------------------------
        /// <summary>
        /// Serializes the specified type of object to an XML format.
        /// </summary>
        /// <typeparam name="T">The type of instance to be serialized.  If
        /// the type T does not match the serialized text, then an error is
        /// thrown.</typeparam>
        /// <param name="instance">The instance to be serialized.</param>
        /// <returns>Returns the instance as an XML string.</returns>
        public static string Serialize<T>(T instance) where T: class {
			if (instance == null) {
				return String.Empty;
			}
			// The serializer is built for T, not the runtime type. A derived instance fails with
			// InvalidOperationException unless XmlSerializer knows that type, while the object
			// overload below uses the runtime type.
			XmlSerializer serializer = new XmlSerializer(typeof(T));
			// A StringWriter gives a declaration with encoding="utf-16", whatever encoding the
			// text is later stored in.
			StringWriter sw = new StringWriter();
			serializer.Serialize(sw, instance);
			return sw.ToString();
		}
		// ------------------------------------------------------------------
		/// <summary>
		/// Serializes the specified object to an XML format.
		/// </summary>
		/// <param name="instance">The instance to be serialized.</param>
		/// <returns>Returns the instance as an XML string.</returns>
		public static string Serialize(object instance) {
			if (instance == null) {
				return String.Empty;
			}
			XmlSerializer serializer = new XmlSerializer(instance.GetType());
			StringWriter sw = new StringWriter();
			serializer.Serialize(sw, instance);
			return sw.ToString();
		}

		public static bool TrySerialize(object instance, out string content) {
			bool result = false;
			content = String.Empty;
			try {
				content = XmlObjectSerializer.Serialize(instance);
				// False both on failure and for a null instance, since that serializes to empty
				// text. Failures are only traced.
				result = !String.IsNullOrEmpty(content);
			} catch (Exception ex) {
				Trace.WriteLine(ex.ToString());
			}
			return result;
		}

		public static bool TrySerialize<T>(T instance, out string content) where T: class {
			bool result = false;
			content = String.Empty;
			try {
				content = XmlObjectSerializer.Serialize<T>(instance);
				result = !String.IsNullOrEmpty(content);
			} catch (Exception ex) {
				Trace.WriteLine(ex.ToString());
			}
			return result;
		}


		// ------------------------------------------------------------------
		/// <summary>
		/// Deserializes the specified instance (xml) string into an instance of
		/// the type T.
		/// </summary>
		/// <typeparam name="T">The type of instance to be serialized.  If
		/// the type T does not match the serialized text, then an error is
		/// thrown.</typeparam>
		/// <param name="xml">The serialized instance.</param>
		/// <returns>Returns an instance of object type T.</returns>
		public static T Deserialize<T>(string xml) where T: class {
			// Null or empty text returns null without building a serializer.
			if (String.IsNullOrEmpty(xml)) {
				return default(T);
			}
			XmlSerializer serializer = new XmlSerializer(typeof(T));
			StringReader sr = new StringReader(xml);
			return serializer.Deserialize(sr) as T;
		}

        // ------------------------------------------------------------------
        /// <summary>
        /// Deserializes the specified xml string into an instance of the specified type.
        /// </summary>
        /// <param name="xml">The serialized instance.</param>
        /// <param name="type">The type of instance to be deserialized.</param>
        /// <returns>Returns the deserialized instance.</returns>
        public static object Deserialize(string xml, Type type) {
			if (String.IsNullOrEmpty(xml)) {
				return null;
			}
			XmlSerializer serializer = new XmlSerializer(type);
			StringReader sr = new StringReader(xml);
			return serializer.Deserialize(sr);
		}

		// ------------------------------------------------------------------
		/// <summary>
		/// Tries to deserialize the specified instance (xml) string into an instance of
		/// the type T.
		/// </summary>
		/// <typeparam name="T">The type of instance to be serialized.  If
		/// the type T does not match the serialized text, then an error is
		/// thrown.</typeparam>
		/// <param name="xml">The serialized instance.</param>
		/// <returns>Returns true if an instance of object type T was deserialized.</returns>
		public static bool TryDeserialize<T>(string xml, out T instance) where T : class {
			bool result = false;
			instance = default(T);
			try {
				instance = XmlObjectSerializer.Deserialize<T>(xml);
				// False for empty text or a null result as well as on failure. Errors go only to
				// Trace.
				result = instance != null;
			} catch (Exception ex) {
				Trace.WriteLine(ex.ToString());
			}
			return result;
		}

		// ------------------------------------------------------------------
		/// <summary>
		/// Tries to deserialize the specified xml string into an instance of the specified type.
		/// </summary>
		/// <param name="xml">The serialized instance.</param>
		/// <param name="type">The type of instance to be deserialized.</param>
		/// <returns>Returns true if an instance was deserialized.</returns>
		public static bool TryDeserialize(string xml, Type type, out object instance) {
			bool result = false;
			instance = null;
			try {
				instance = XmlObjectSerializer.Deserialize(xml, type);
				// As above, a null result counts as failure, so empty text gives false.
				result = instance != null;
			} catch (Exception ex) {
				Trace.WriteLine(ex.ToString());
			}
			return result;
		}


	} // class
} // ns
