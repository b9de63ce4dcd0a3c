using System;
using System.ComponentModel;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace VallaNo.Reflection
{
    /// <summary>Provides utility methods for dealing with System.Reflection.</summary>
    public sealed class ReflectionUtility
    {
        /// <summary>Initializes a new instance of the class.</summary>
        private ReflectionUtility()
        {
        }

        /// <summary>Validates the arguments in preparation for method invocation.</summary>
        /// <param name="methodInfo">The method info.</param>
        /// <param name="args">The args.</param>
        public static void ValidateArguments(MethodInfo methodInfo, object[] args)
        {
            if (methodInfo == null) { throw new ArgumentNullException("methodInfo"); }

            ParameterInfo[] parameters = methodInfo.GetParameters();

            // A null args array counts as zero arguments, matching a parameterless method.
            int numArgs = args == null ? 0 : args.Length;
            if (numArgs != parameters.Length) { throw new ArgumentException("Number of arguments must match number of method parameters."); }
            if (numArgs == 0) { return; }

            for (int i = 0; i < numArgs; i++)
            {
                Type parameterType = parameters[i].ParameterType;
                if (args[i] == null)
                {
                    if (parameterType.IsValueType && Nullable.GetUnderlyingType(parameterType) == null)
                    {
                        throw new ArgumentException(string.Format("Cannot set parameter of type {0} to null.", parameterType));
                    }
                }
                else
                {
                    Type argType = args[i].GetType();
                    // IsAssignableFrom allows derived types and interface implementations but no
                    // numeric widening: an int argument for a long parameter is rejected.
                    if (!parameterType.IsAssignableFrom(argType))
                    {
                        throw new ArgumentException(string.Format("Argument of type {0} is not compatible with parameter type of type {1}.", argType, parameterType));
                    }
                }
            }
        }

        /// <summary>Validates the target in preparation for method invocation.</summary>
        /// <param name="methodInfo">The method info.</param>
        /// <param name="target">The target.</param>
        public static void ValidateTarget(MethodInfo methodInfo, object target)
        {
            if (methodInfo == null) { throw new ArgumentNullException("methodInfo"); }

            if (target == null && !methodInfo.IsStatic) { throw new ArgumentException("Target cannot be null for instance method."); }
            // IsInstanceOfType accepts instances of derived types. A non-null target is
            // type-checked even for a static method.
            if (target != null && !methodInfo.DeclaringType.IsInstanceOfType(target)) { throw new ArgumentException("Target does not have define method."); }
        }

        /// <summary>Gets the type.</summary>
        /// <param name="assemblyName">Name of the assembly.</param>
        /// <param name="typeName">Name of the type.</param>
        /// <returns></returns>
        public static Type GetType(string assemblyName, string typeName)
        {
            if (typeName == null) { throw new ArgumentNullException("typeName"); }

            // throwOnError is true, so a missing type raises TypeLoadException instead of
            // returning null.
            return GetAssembly(assemblyName).GetType(typeName, true);
        }

        /// <summary>Gets the assembly.</summary>
        /// <param name="assemblyName">Name of the assembly.</param>
        /// <returns></returns>
        public static Assembly GetAssembly(string assemblyName)
        {
            if (assemblyName == null) { throw new ArgumentNullException("assemblyName"); }

            // An assembly already loaded in the domain is preferred when its simple name matches
            // exactly, case included; only otherwise is it loaded by name.
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (assembly.GetName().Name == assemblyName) { return assembly; }
            }
            Assembly asm = Assembly.Load(assemblyName);
            if (asm == null) { throw new ArgumentException(string.Format("Cannot find assembly '{0}'.", assemblyName)); }
            return asm;
        }

        /// <summary>Gets the assembly version.</summary>
        /// <returns></returns>
        public static Version GetAssemblyVersion()
        {
            // GetExecutingAssembly is the assembly that contains this class, so this reports the
            // utility's own version, not the caller's.
            return System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
        }

        /// <summary>Gets the specified value recursively using reflection.</summary>
        /// <param name="obj">The object.</param>
        /// <param name="memberPath">The member path.</param>
        /// <returns></returns>
        /// <example>
        ///		to get the value of the Name property of the value of the Color field of the Suit property of the specified object use ReflectionUtility.GetValue(obj, "Suit.Color.Name")
        /// </example>
        public static object GetValue(object obj, string memberPath)
        {
            // Members are resolved from declared member types, not from the runtime values met
            // along the path, so a member present only on a derived runtime type is not found.
            MemberInfo[] members = GetMembers(obj, memberPath);
            for (int i = 0; i < members.Length; i++)
            {
                // A null reached partway along the path ends the walk and the call returns null
                // rather than throwing; "Suit.Color.Name" with Suit null gives null.
                if (obj == null) { break; }
                obj = GetMemberValue(obj, members[i]);
            }
            return obj;
        }

        /// <summary>Gets the value.</summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="obj">The object.</param>
        /// <param name="memberPath">The member path.</param>
        /// <returns></returns>
        public static T GetValue<T>(object obj, string memberPath)
        {
            return GetValue<T>(obj, memberPath, default(T));
        }

        /// <summary>Gets the value.</summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="obj">The object.</param>
        /// <param name="memberName">Name of the member.</param>
        /// <param name="defaultValue">A default value to return if the object doesn't contain the specified member, or if the member isn't of the proper type.</param>
        /// <returns></returns>
        public static T GetValue<T>(object obj, string memberName, T defaultValue)
        {
            T val = defaultValue;
            if (obj != null)
            {
                // memberName is a single name on the runtime type; dots are not followed. When
                // several members share the name, a later matching one overwrites an earlier
                // result.
                MemberInfo[] members = obj.GetType().GetMember(memberName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetField | BindingFlags.GetProperty);
                if (members != null)
                {
                    foreach (MemberInfo member in members)
                    {
                        if (member is PropertyInfo)
                        {
                            PropertyInfo prop = (PropertyInfo)member;
                            if (prop.CanRead)
                            {
                                object objValue = prop.GetValue(obj);
                                // The value must already be a T: null, or a boxed int read for T =
                                // long, leaves defaultValue in place. Write-only properties are
                                // skipped.
                                if (objValue is T)
                                {
                                    val = (T)objValue;
                                }
                            }
                        }
                        else if (member is FieldInfo)
                        {
                            object objValue = ((FieldInfo)member).GetValue(obj);
                            if (objValue is T)
                            {
                                val = (T)objValue;
                            }
                        }
                    }
                }
            }
            return val;
        }

        /// <summary>Tries to set the value of the protperty.</summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="obj">The object.</param>
        /// <param name="memberPath">The member path.</param>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        public static bool TrySetProperty<T>(object obj, string memberPath, T value)
        {
            return TrySetValue(obj, memberPath, value, MemberTypes.Property);
        }

        /// <summary>Tries to set the value of the field.</summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="obj">The object.</param>
        /// <param name="memberPath">The member path.</param>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        public static bool TrySetField<T>(object obj, string memberPath, T value)
        {
            return TrySetValue(obj, memberPath, value, MemberTypes.Field);
        }

        /// <summary>Tries to set the value of the property or field.</summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="obj">The object.</param>
        /// <param name="memberPath">The member path.</param>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        public static bool TrySetValue<T>(object obj, string memberPath, T value, MemberTypes memberTypes = MemberTypes.Both)
        {
            bool success = false;
            try
            {
                // A null value is rejected, so this method cannot set a member to null; it returns
                // false instead.
                if (obj != null && !string.IsNullOrEmpty(memberPath) && value != null)
                {
                    Type valueType = value.GetType();
                    Type objType = obj.GetType();

                    if (memberTypes.HasFlag(MemberTypes.Property))
                    {
                        // try to set the property
                        PropertyInfo prop = objType.GetProperty(memberPath, BindingFlags.Instance | BindingFlags.Public | BindingFlags.SetProperty);
                        // The match is on the exact runtime type: a value of a derived type, or a
                        // boxed int for a long property, returns false with no conversion tried.
                        // memberPath is used as one member name; dots are not followed.
                        if (prop != null && prop.PropertyType == valueType)
                        {
                            prop.SetValue(obj, value);
                            success = true;
                        }
                    }

                    // The field is tried only when no property took the value, so a property wins
                    // when both share the name.
                    if (!success && memberTypes.HasFlag(MemberTypes.Field))
                    {
                        // try to set the field
                        FieldInfo field = objType.GetField(memberPath, BindingFlags.Instance | BindingFlags.Public | BindingFlags.SetField);
                        if (field != null && field.FieldType == valueType)
                        {
                            field.SetValue(obj, value);
                            success = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Reflection failures, such as AmbiguousMatchException from a hidden member or an
                // exception thrown by a setter, are traced and reported as false.
                Trace.WriteLine(ex);
            }

            return success;
        }

        /// <summary>Gets the members.</summary>
        /// <param name="obj">The object.</param>
        /// <param name="memberPath">The member path.</param>
        /// <returns></returns>
        public static MemberInfo[] GetMembers(object obj, string memberPath)
        {
            if (memberPath == null || memberPath == string.Empty) { return null; }

            // obj must be non-null whenever the path is non-empty, since its runtime type starts
            // the lookup.
            Type type = obj.GetType();
            string[] memberNames = memberPath.Split('.');
            MemberInfo[] members = new MemberInfo[memberNames.Length];
            for (int i = 0; i < memberNames.Length; i++)
            {
                // Each segment is looked up on the declared type of the previous member: its
                // property type, field type or method return type.
                if (i != 0) { type = GetMemberType(members[i - 1]); }
                members[i] = GetMember(type, memberNames[i]);
            }
            return members;
        }

        /// <summary>Gets the value of the specified member of the specified object.</summary>
        /// <param name="obj">The object.</param>
        /// <param name="member">Type of the member.</param>
        /// <returns></returns>
        private static object GetMemberValue(object obj, MemberInfo member)
        {
            if (member == null) { throw new ArgumentNullException("member"); }
            if (member is PropertyInfo) { return ((PropertyInfo)member).GetValue(obj, null); }
            if (member is FieldInfo) { return ((FieldInfo)member).GetValue(obj); }
            // Only parameterless methods can appear in a path, since no arguments are passed.
            if (member is MethodInfo) { return (((MethodInfo)member).Invoke(obj, null)); }
            throw new InvalidOperationException("Member can only be property, field, or method.");
        }

        /// <summary>Gets the type of the specified member.</summary>
        /// <param name="member">The member.</param>
        /// <returns></returns>
        private static Type GetMemberType(MemberInfo member)
        {
            if (member == null) { throw new ArgumentNullException("member"); }
            if (member is PropertyInfo) { return ((PropertyInfo)member).PropertyType; }
            if (member is FieldInfo) { return ((FieldInfo)member).FieldType; }
            if (member is MethodInfo) { return ((MethodInfo)member).ReturnType; }
            throw new InvalidOperationException("Member can only be property, field, or method.");
        }

        /// <summary>Gets the member of the specified name of the specified type.</summary>
        /// <param name="type">The type.</param>
        /// <param name="member">The member.</param>
        /// <returns></returns>
        private static MemberInfo GetMember(Type type, string member)
        {
            if (type == null) { throw new ArgumentNullException("type"); }

            // GetMember with default binding finds public instance and static members; an
            // overloaded method name yields several matches and is rejected below.
            MemberInfo[] members = type.GetMember(member);
            if (members == null || members.Length == 0) { throw new InvalidOperationException(string.Format("Object does not contain a member '{0}'.", member)); }
            if (members.Length > 1) { throw new InvalidOperationException(string.Format("Object must contain single definition for member '{0}'.", member)); }
            return members[0];
        }

        /// <summary>Gets the read-write fields of the specified type.</summary>
        /// <param name="type">The type.</param>
        /// <returns></returns>
        public static FieldInfo[] GetReadWriteFields(Type type)
        {
            if (type == null) { throw new ArgumentNullException("type"); }
            ArrayList fields = new ArrayList();
            foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public))
            {
                // IsInitOnly drops readonly fields; const fields are static and already excluded
                // by the binding flags.
                if (field.IsInitOnly) { continue; }
                fields.Add(field);
            }
            return (FieldInfo[])fields.ToArray(typeof(FieldInfo));
        }

        /// <summary>Gets the read-write properties of the specified type.</summary>
        /// <param name="type">The type.</param>
        /// <returns></returns>
        public static PropertyInfo[] GetReadWriteProperties(Type type)
        {
            if (type == null) { throw new ArgumentNullException("type"); }
            ArrayList properties = new ArrayList();
            foreach (PropertyInfo property in type.GetProperties(BindingFlags.Instance | BindingFlags.Public))
            {
                if (!property.CanRead) { continue; }
                if (!property.CanWrite) { continue; }
                // Indexers are excluded because the member loops read and write with no index
                // arguments.
                if (IsIndexer(property)) { continue; }
                properties.Add(property);
            }
            return (PropertyInfo[])properties.ToArray(typeof(PropertyInfo));
        }

        /// <summary>Determines whether the specified property is an indexer.</summary>
        /// <param name="property">The property.</param>
        /// <returns></returns>
        public static bool IsIndexer(PropertyInfo property)
        {
            if (property == null) { throw new ArgumentNullException("property"); }
            // A property with one or more index parameters, such as this[int], is an indexer.
            return property.GetIndexParameters().Length > 0;
        }

        /// <summary>Determines whether the specified type has a System.ComponentModel.BrowsableAttribute with the Browsable property set to true.</summary>
        /// <param name="type">The type.</param>
        /// <param name="inherit">If set to <c>true</c> the type is inherited.</param>
        /// <returns></returns>
        public static bool IsBrowseable(Type type, bool inherit)
        {
            BrowsableAttribute attrib = GetAttribute<BrowsableAttribute>(type, inherit);
            // A missing attribute counts as not browsable, so only an explicit [Browsable(true)]
            // returns true.
            return attrib != null && attrib.Browsable;
        }

        /// <summary>Determines whether the specified member has a System.ComponentModel.BrowsableAttribute with the Browsable property set to true.</summary>
        /// <param name="member">The member.</param>
        /// <param name="inherit">If set to <c>true</c> the member is inherited.</param>
        /// <returns></returns>
        public static bool IsBrowseable(MemberInfo member, bool inherit)
        {
            BrowsableAttribute attrib = GetAttribute<BrowsableAttribute>(member, inherit);
            return attrib != null && attrib.Browsable;
        }

        /// <summary>Gets the category of the specified member.</summary>
        /// <param name="member">The member.</param>
        /// <param name="inherit">If set to <c>true</c> the member is inherited.</param>
        /// <returns></returns>
        public static string GetCategory(MemberInfo member, bool inherit)
        {
            CategoryAttribute attrib = GetAttribute<CategoryAttribute>(member, inherit);
            // An absent attribute gives an empty string rather than null.
            if (attrib == null) { return string.Empty; }
            return attrib.Category;
        }

        /// <summary>Gets the description of the specified member.</summary>
        /// <param name="member">The member.</param>
        /// <param name="inherit">If set to <c>true</c> the member is inherited.</param>
        /// <returns></returns>
        public static string GetDescription(MemberInfo member, bool inherit)
        {
            DescriptionAttribute attrib = GetAttribute<DescriptionAttribute>(member, inherit);
            if (attrib == null) { return string.Empty; }
            return attrib.Description;
        }

        /// <summary>Determines whether the specified value equals the default value of the specified type.</summary>
        /// <param name="value">The value.</param>
        /// <param name="type">The type.</param>
        /// <returns>
        ///		<c>true</c> if the value equals the default value of the specified type; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsDefault(object value, Type type)
        {
            if (type == null) { throw new ArgumentNullException("type"); }
            object defValue = GetDefault(type);
            // Goes through Equals, so a mutable type is compared member by member against a
            // freshly created default; for a reference type the default is null, so only a null
            // value matches.
            return Equals(value, defValue, type);
        }

        /// <summary>Gets the default value of the type of the specified value.</summary>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        public static object GetDefault(object value)
        {
            if (value == null) { return null; }
            return GetDefault(value.GetType());
        }

        /// <summary>Gets the default value of the specified type.</summary>
        /// <param name="type">The type.</param>
        /// <returns></returns>
        public static object GetDefault(Type type)
        {
            if (type == null) { throw new ArgumentNullException("type"); }
            // A value type gets a boxed zeroed instance, such as 0 for int or DateTime.MinValue
            // for DateTime.
            if (type.IsValueType) { return Activator.CreateInstance(type); }
            return null;
        }

        /// <summary>Determines whether the type is one of the special collection types that support an Add method with a single parameter.</summary>
        /// <param name="type">The type.</param>
        /// <returns>
        ///		<c>true</c> if the specified type is special collection; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsSpecialCollection(Type type)
        {
            if (type == null) { throw new ArgumentNullException("type"); }
            // A type qualifies only if it is IEnumerable and has a public Add taking one argument:
            // List<T> and HashSet<T> qualify, Dictionary<TKey,TValue> does not because its Add
            // takes two, and arrays do not because IList.Add is implemented explicitly.
            if (!typeof(IEnumerable).IsAssignableFrom(type)) { return false; }

            MethodInfo[] methods = type.GetMethods();
            foreach (MethodInfo method in methods)
            {
                if (method.Name != "Add") { continue; }
                if (method.GetParameters().Length != 1) { continue; }
                return true;
            }
            return false;
        }

        /// <summary>Copies from the source special collection to the specified destination special collection.</summary>
        /// <param name="src">The source.</param>
        /// <param name="dest">The destination.</param>
        public static void CopySpecialCollection(object src, object dest)
        {
            if (src == null) { throw new ArgumentNullException("src"); }
            if (dest == null) { throw new ArgumentNullException("dest"); }

            IEnumerable srcEnumerable = src as IEnumerable;
            if (srcEnumerable == null) { throw new ArgumentException("Source must be enumerable."); }

            Type destType = dest.GetType();
            MethodInfo addMethod = null;
            // When several public Add methods take one parameter, the last one GetMethods returns
            // is kept; reflection does not define that order.
            foreach (MethodInfo method in destType.GetMethods())
            {
                if (method.Name != "Add") { continue; }
                if (method.GetParameters().Length != 1) { continue; }
                addMethod = method;
            }
            if (addMethod == null) { throw new ArgumentException("Destination must have Add method with single parameter."); }

            foreach (object srcItem in srcEnumerable)
            {
                addMethod.Invoke(dest, new object[] { srcItem });
            }
        }

        /// <summary>Gets the type of the elements in the specified special collection type.</summary>
        /// <param name="type">The type.</param>
        /// <returns></returns>
        public static Type GetSpecialCollectionElementType(Type type)
        {
            if (type == null) { throw new ArgumentNullException("type"); }
            foreach (MethodInfo method in type.GetMethods())
            {
                ParameterInfo[] ps = method.GetParameters();
                if (method.Name != "Add" || ps.Length != 1) { continue; }
                // Gives the parameter type of the first single-parameter Add found, such as T for
                // List<T>, or null when the type has none.
                return ps[0].ParameterType;
            }
            return null;
        }

        /// <summary>Determines whether the specified type is one of the special collection types that support array notation.</summary>
        /// <param name="type">The type.</param>
        /// <returns></returns>
        public static bool IsArray(Type type)
        {
            if (type == null) { throw new ArgumentNullException("type"); }
            return type.IsSubclassOf(typeof(Array));
        }

        /// <summary>Copies from the source array to a new array of the specified type.</summary>
        /// <param name="src">The array.</param>
        /// <param name="type">The type of the destination array.</param>
        /// <returns></returns>
        public static Array CopyArray(Array src, Type type)
        {
            if (src == null) { throw new ArgumentNullException("src"); }
            if (type == null) { throw new ArgumentNullException("type"); }

            // The type must be a one-dimensional array type: GetElementType supplies the type used
            // to copy each element, and GetValue and SetValue take one index. For example, an
            // int[] of {1, 2} yields a new int[] of {1, 2}, the ints passed through unchanged
            // since Int32 counts as immutable.
            Type elementType = type.GetElementType();
            Array srcArray = src;
            Array destArray = Array.CreateInstance(elementType, srcArray.Length);
            for (int i = 0; i < srcArray.Length; i++)
            {
                object srcElem = srcArray.GetValue(i);
                srcElem = Copy(srcElem, elementType);
                destArray.SetValue(srcElem, i);
            }
            return destArray;
        }

        /// <summary>Determines whether the specified type contains a settable property, a read-write member, or is a special collection type.</summary>
        /// <param name="type">The type.</param>
        /// <returns>
        ///		<c>true</c> if the specified type is mutable; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsMutable(Type type)
        {
            if (type == null) { throw new ArgumentNullException("type"); }
            // Every T[] type counts as mutable; System.Array itself does not, because IsSubclassOf
            // excludes the type itself.
            if (type.IsSubclassOf(typeof(Array))) { return true; }
            if (IsSpecialCollection(type)) { return true; }
            foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public))
            {
                if (!field.IsInitOnly) { return true; }
            }
            // Settable indexers and write-only properties count here, though
            // GetReadWriteProperties later skips them.
            foreach (PropertyInfo property in type.GetProperties(BindingFlags.Instance | BindingFlags.Public))
            {
                if (!property.CanWrite) { continue;  }
                return true;
            }
            return false;
        }

        /// <summary>Determines whether the objects are equal using a member-by-member comparison.</summary>
        /// <param name="obj1">The obj1.</param>
        /// <param name="obj2">The obj2.</param>
        /// <param name="type">The type.</param>
        /// <returns>
        ///		<c>true</c> if the objects are equal; otherwise, <c>false</c>.
        /// </returns>
        public static bool MemberwiseEquals(object obj1, object obj2, Type type)
        {
            if (type == null) { throw new ArgumentNullException("type"); }

            // Two nulls are equal; a single null is not.
            if (obj1 == null && obj2 == null) { return true; }
            if (obj1 == null || obj2 == null) { return false; }

            // array
            if (IsArray(type))
            {
                Type elementType = type.GetElementType();
                Array array1 = (Array)obj1;
                Array array2 = (Array)obj2;
                if (array1.Length != array2.Length) { return false; }
                for (int i = 0; i < array1.Length; i++)
                {
                    object elem1 = array1.GetValue(i);
                    object elem2 = array2.GetValue(i);
                    // Elements are compared with the declared element type, so for object[] each
                    // element goes to object.Equals.
                    if (!Equals(elem1, elem2, elementType)) { return false; }
                }
            }

            // special collection
            if (IsSpecialCollection(type))
            {
                Type itemType = GetSpecialCollectionElementType(type);
                IEnumerable list1 = (IEnumerable)obj1;
                IEnumerable list2 = (IEnumerable)obj2;
                IEnumerator iterator1 = null;
                IEnumerator iterator2 = null;
                try
                {
                    iterator1 = list1.GetEnumerator();
                    iterator2 = list2.GetEnumerator();
                    while (true)
                    {
                        // Both enumerators advance before any check, so a length difference shows
                        // up as exactly one of them finishing first.
                        bool hasNext1 = iterator1.MoveNext();
                        bool hasNext2 = iterator2.MoveNext();
                        if (!hasNext1 && !hasNext2) { break; }
                        if (!hasNext1 || !hasNext2) { return false; }
                        if (!Equals(iterator1.Current, iterator2.Current, itemType)) { return false; }
                    }
                }
                finally
                {
                    // Both enumerators go to DisposeUtility.DisposeQuietly on every exit,
                    // including the early false returns; either may still be null if GetEnumerator
                    // threw.
                    DisposeUtility.DisposeQuietly(iterator1);
                    DisposeUtility.DisposeQuietly(iterator2);
                }
                return true;
            }

            // fields
            foreach (FieldInfo field in GetReadWriteFields(type))
            {
                object val1 = field.GetValue(obj1);
                object val2 = field.GetValue(obj2);
                if (!Equals(val1, val2, field.FieldType)) { return false; }
            }

            // properties
            foreach (PropertyInfo property in GetReadWriteProperties(type))
            {
                object val1 = property.GetValue(obj1, null);
                object val2 = property.GetValue(obj2, null);
                if (!Equals(val1, val2, property.PropertyType)) { return false; }
            }

            return true;
        }

        /// <summary>Determines whether the objects are equal using the Equals methods of the objects or a member-by-member comparison depending on whether the type is mutable.</summary>
        /// <param name="obj1">The obj1.</param>
        /// <param name="obj2">The obj2.</param>
        /// <param name="type">The type.</param>
        /// <returns>
        ///		<c>true</c> if the objects are equal; otherwise, <c>false</c>.
        /// </returns>
        public static bool Equals(object obj1, object obj2, Type type)
        {
            // Mutability is worked out again by reflection for every value compared. Strings are
            // IEnumerable but have no single-parameter Add and no settable public member, so they
            // count as immutable and are compared with object.Equals.
            return Equals(obj1, obj2, type, IsMutable(type));
        }

        /// <summary>Determines whether the objects are equal using the Equals methods of the objects or a member-by-member comparison depending on whether the type is mutable.</summary>
        /// <param name="obj1">The obj1.</param>
        /// <param name="obj2">The obj2.</param>
        /// <param name="type">The type.</param>
        /// <param name="isMutable">if set to <c>true</c> [is mutable].</param>
        /// <returns>
        ///		<c>true</c> if the objects are equal; otherwise, <c>false</c>.
        /// </returns>
        public static bool Equals(object obj1, object obj2, Type type, bool isMutable)
        {
            if (type == null) { throw new ArgumentNullException("type"); }

            if (isMutable)
            {
                return MemberwiseEquals(obj1, obj2, type);
            }
            // Written as object.Equals because the inherited static Equals(object, object) shares
            // the name; this uses the type's own Equals override or reference equality.
            return object.Equals(obj1, obj2);
        }

        /// <summary>Gets a deep copy of the object using a member-by-member copy.</summary>
        /// <param name="obj">The object.</param>
        /// <param name="type">The type.</param>
        /// <returns></returns>
        public static object MemberwiseCopy(object obj, Type type)
        {
            if (type == null) { throw new ArgumentNullException("type"); }
            if (obj == null) { return null; }

            // array
            if (IsArray(type)) { return CopyArray((Array)obj, type); }

            // special collection
            object copiedObject = Activator.CreateInstance(type);
            if (IsSpecialCollection(type))
            {
                // Items are added as they are: the collection is new, but its items are the same
                // references as in the source, not copies.
                CopySpecialCollection(obj, copiedObject);
            }

            // fields
            foreach (FieldInfo field in GetReadWriteFields(type))
            {
                object val = field.GetValue(obj);
                val = Copy(val, field.FieldType);
                field.SetValue(copiedObject, val);
            }

            // properties
            foreach (PropertyInfo property in GetReadWriteProperties(type))
            {
                object val = property.GetValue(obj, null);
                val = Copy(val, property.PropertyType);
                property.SetValue(copiedObject, val, null);
            }

            return copiedObject;
        }

        /// <summary>Gets a deep copy of the object using the Copy method of the object (if the object has one) or a member-by-member copy.</summary>
        /// <param name="obj">The object.</param>
        /// <param name="type">The type.</param>
        /// <returns></returns>
        public static object Copy(object obj, Type type)
        {
            return Copy(obj, type, IsMutable(type));
        }

        /// <summary>Gets a deep copy of the object using the Copy method of the object (if the object has one) or a member-by-member copy.</summary>
        /// <param name="obj">The object.</param>
        /// <param name="type">The type of the object.</param>
        /// <returns></returns>
        public static object Copy(object obj, Type type, bool isMutable)
        {
            if (type == null) { throw new ArgumentNullException("type"); }
            if (isMutable) { return MemberwiseCopy(obj, type); }
            // Immutable values come back as the same reference; a string member of the copy shares
            // the source's string instance.
            return obj;
        }

        /// <summary>Gets the loose type name of the specified type.</summary>
        /// <param name="type">The type.</param>
        /// <returns></returns>
        public static string GetLooseTypeName(Type type)
        {
            if (type == null) { throw new ArgumentException("The type parameter passed to ReflectionUtility.GetLooseTypeName cannot be null", "type"); }
            AssemblyName name = type.Assembly.GetName();
            // Gives "FullName, SimpleAssemblyName" with no version, culture or key, such as
            // "System.Uri, System" for Uri, so Type.GetType resolves it against whichever version
            // loads.
            return string.Format("{0}, {1}", type.FullName, name.Name);
        }

        /// <summary>Determines whether the specified member has an attribute of the specified type.</summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="member">The member.</param>
        /// <returns></returns>
        public static bool HasAttribute<T>(MemberInfo member) where T : Attribute
        {
            // inherit is false, so only attributes declared directly on this member count.
            return GetAttributes<T>(member, false).Count > 0;
        }

        /// <summary>Gets the attributes of the specified type.</summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="member">The member.</param>
        /// <param name="inherit">if set to <c>true</c> the attributes are taken from inherited members.</param>
        /// <returns></returns>
        public static T GetAttribute<T>(MemberInfo member, bool inherit) where T : Attribute
        {
            List<T> attribs = GetAttributes<T>(member, inherit);
            if (attribs.Count <= 0) { return null; }
            return attribs[0];
        }

        /// <summary>Gets the attribute of the specified type.</summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="type">The type.</param>
        /// <param name="inherit">if set to <c>true</c> [inherit].</param>
        /// <returns></returns>
        public static T GetAttribute<T>(Type type, bool inherit) where T: Attribute
        {
            T attrib = null;
            // GetCustomAttributes with typeof(T) also returns attributes derived from T; when
            // several apply, the first one returned is used.
            object[] attributes = type.GetCustomAttributes(typeof(T), inherit);
            if (attributes != null && attributes.Length > 0)
            {
                attrib = attributes[0] as T;
            }
            return attrib;
        }

        /// <summary>Gets the attributes of the specified type.</summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="member">The member.</param>
        /// <param name="inherit">if set to <c>true</c> the attributes are taken from inherited members.</param>
        /// <returns></returns>
        public static List<T> GetAttributes<T>(MemberInfo member, bool inherit) where T : Attribute
        {
            List<T> filteredAttribs = new List<T>();
            // Matching uses "is T", so attributes derived from T are included. For PropertyInfo
            // and EventInfo the framework ignores inherit in this call.
            object[] attribs = member.GetCustomAttributes(inherit);
            foreach (object o in attribs)
            {
                if (o is T)
                {
                    filteredAttribs.Add((T)o);
                }
            }
            return filteredAttribs;
        }

        /// <summary>Gets the properties of the specified type that have an attribute of the specified type.</summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="type">The type.</param>
        /// <returns></returns>
        public static List<System.Reflection.PropertyInfo> GetPropertiesWithAttribute<T>(Type type) where T : Attribute
        {
            return GetPropertiesWithAttribute<T>(type, BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetProperty | BindingFlags.SetProperty, true);
        }

        /// <summary>Gets the properties of the specified type that have an attribute of the specified type.</summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="type">The type.</param>
        /// <returns></returns>
        public static List<System.Reflection.PropertyInfo> GetPropertiesWithAttribute<T>(Type type, bool inherit) where T : Attribute
        {
            return GetPropertiesWithAttribute<T>(type, BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetProperty | BindingFlags.SetProperty, inherit);
        }

        /// <summary>Gets the properties of the specified type that have an attribute of the specified type.</summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="type">The type.</param>
        /// <param name="flags">The flags.</param>
        /// <returns></returns>
        public static List<System.Reflection.PropertyInfo> GetPropertiesWithAttribute<T>(Type type, BindingFlags flags, bool inherit) where T : Attribute
        {
            return type.GetProperties(flags).Where((prop) => GetAttribute<T>(prop, inherit) != null).ToList();
        }

        /// <summary>Gets the property of the specified type by name and having an attribute of the specified type.</summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="type">The type.</param>
        /// <param name="name">The name.</param>
        /// <returns></returns>
        public static System.Reflection.PropertyInfo GetPropertyWithAttribute<T>(Type type, string name) where T : Attribute
        {
            // GetProperty by name throws AmbiguousMatchException when more than one public
            // instance property has that name, such as one hidden with new.
            System.Reflection.PropertyInfo prop = type.GetProperty(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetProperty | BindingFlags.SetProperty);
            if (prop != null && GetAttribute<T>(prop, true) != null) { return prop; }
            return null;
        }

        /// <summary>Gets the fields of the specified type that have an attribute of the specified type.</summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="type">The type.</param>
        /// <returns></returns>
        public static List<FieldInfo> GetFieldsWithAttribute<T>(Type type) where T : Attribute
        {
            return GetFieldsWithAttribute<T>(type, BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetField | BindingFlags.SetField, true);
        }

        /// <summary>Gets the fields of the specified type that have an attribute of the specified type.</summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="type">The type.</param>
        /// <returns></returns>
        public static List<FieldInfo> GetFieldsWithAttribute<T>(Type type, bool inherit) where T : Attribute
        {
            return GetFieldsWithAttribute<T>(type, BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetField | BindingFlags.SetField, inherit);
        }

        /// <summary>Gets the fields of the specified type that have an attribute of the specified type.</summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="type">The type.</param>
        /// <param name="flags">The flags.</param>
        /// <returns></returns>
        public static List<FieldInfo> GetFieldsWithAttribute<T>(Type type, BindingFlags flags, bool inherit) where T : Attribute
        {
            return type.GetFields(flags).Where((field) => GetAttribute<T>(field, inherit) != null).ToList();
        }

        /// <summary>Determines whether the specified type has a parameterless constructor.</summary>
        /// <param name="type">The type.</param>
        /// <returns>
        ///		<c>true</c> if the specified type has a parameterless constructor; otherwise, <c>false</c>.
        /// </returns>
        public static bool HasParameterlessConstructor(Type type)
        {
            return null != GetParameterlessConstructor(type);
        }

        /// <summary>Gets the parameterless constructor of the type, or null if the type does not have one.</summary>
        /// <param name="type">The type.</param>
        /// <returns></returns>
        public static ConstructorInfo GetParameterlessConstructor(Type type)
        {
            // Only public constructors are searched. Structs report none, since their implicit
            // parameterless constructor is not returned by GetConstructors, though Activator can
            // still create them.
            foreach (ConstructorInfo ctor in type.GetConstructors())
            {
                if (ctor.GetParameters().Length == 0) { return ctor; }
            }
            return null;
        }

        /// <summary>Determines whether the specified type has a static initializer.</summary>
        /// <param name="type">The type.</param>
        /// <returns>
        ///		<c>true</c> if the type has a static initializer; otherwise, <c>false</c>.
        /// </returns>
        public static bool HasStaticInitializer(Type type)
        {
            return null != GetStaticInitializer(type);
        }

        /// <summary>Gets the public static property or parameterless static method that returns a value of the specified type, or null if there is none.</summary>
        /// <param name="type">The type.</param>
        /// <returns></returns>
        public static MemberInfo GetStaticInitializer(Type type)
        {
            // Properties are checked before methods, and the type must match exactly, not a base
            // or derived type; a static Instance property returning the type itself is found here.
            foreach (PropertyInfo property in type.GetProperties(BindingFlags.Static | BindingFlags.Public))
            {
                if (property.PropertyType == type) { return property; }
            }
            foreach (MethodInfo method in type.GetMethods(BindingFlags.Static | BindingFlags.Public))
            {
                if (method.ReturnType != type) { continue; }
                if (method.GetParameters().Length != 0) { continue; }
                return method;
            }
            return null;
        }

        /// <summary>Extracts the name of the property from an expression of the form () => this.PropertyName. The expression can also be of the form () => PropertyName, () => self.PropertyName or () => PropertyName.</summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="property">The property.</param>
        /// <returns></returns>
        public static string ExtractPropertyName<T>(Expression<Func<T>> property)
        {
            if (property == null) { throw new ArgumentNullException("property"); }

            // T should be the property's own type: with Func<object>, a value-type property is
            // wrapped in a conversion node and the body is no longer a MemberExpression. For
            // example, () => this.Name gives "Name".
            MemberExpression me = property.Body as MemberExpression;
            if (me == null) { throw new ArgumentException(LanguageResources.PROPERTY_NOT_MEMBERACCESS_EXPRESSION, "property"); }

            PropertyInfo pi = me.Member as PropertyInfo;
            if (pi == null) { throw new ArgumentException(LanguageResources.PROPERTY_NOT_PROPERTY, "property"); }

            // GetGetMethod(true) also finds a non-public getter, so static properties are rejected
            // whatever the accessor's visibility.
            if (pi.GetGetMethod(true).IsStatic) { throw new ArgumentException(LanguageResources.PROPERTY_STATIC_EXPRESSION, "property"); }

            return me.Member.Name;
        }

        /// <summary>Coerces the val to the given type, or returns the default value of the given type in case of errors.</summary>
        /// <param name="type">The type.</param>
        /// <param name="val">The val.</param>
        /// <param name="defaultVal">The default value.</param>
        public static object TryCoerce(Type type, string val, object defaultVal)
        {
            // Any exception from Coerce is replaced by defaultVal.
            object v = null;
            try
            {
                v = Coerce(type, val);
            }
            catch
            {
                v = defaultVal;
            }
            return v;
        }

        /// <summary>Coerces the val to the given type.</summary>
        /// <param name="type">The type.</param>
        /// <param name="val">The val.</param>
        public static object Coerce(Type type, string val)
        {
            // Unparsable text gives the type's default rather than an error: "abc" as int becomes
            // 0, and "256" as byte overflows and becomes 0. Types not listed, including enums and
            // nullables, get the string back unchanged.
            if (type == typeof(bool)) { return CoerceBool(val); }
            if (type == typeof(Byte)) { return CoerceByte(val, default(Byte)); }
            if (type == typeof(SByte)) { return CoerceSByte(val, default(SByte)); }
            if (type == typeof(Int16)) { return CoerceInt16(val, default(Int16)); }
            if (type == typeof(UInt16)) { return CoerceUInt16(val, default(UInt16)); }
            if (type == typeof(Int32)) { return CoerceInt32(val, default(Int32)); }
            if (type == typeof(UInt32)) { return CoerceUInt32(val, default(UInt32)); }
            if (type == typeof(Int64)) { return CoerceInt64(val, default(Int64)); }
            if (type == typeof(UInt64)) { return CoerceUInt64(val, default(UInt64)); }
            if (type == typeof(Single)) { return CoerceSingle(val, default(Single)); }
            if (type == typeof(Double)) { return CoerceDouble(val, default(Double)); }
            if (type == typeof(Decimal)) { return CoerceDecimal(val, default(Decimal)); }
            if (type == typeof(DateTime)) { return CoerceDateTime(val, default(DateTime)); }
            if (type == typeof(TimeSpan)) { return CoerceTimeSpan(val, default(TimeSpan)); }
            if (type == typeof(Guid)) { return CoerceGuid(val, default(Guid)); }
            return val;
        }

        /// <summary>Coerces the val to a bool.</summary>
        /// <param name="val">The val.</param>
        public static bool CoerceBool(string val)
        {
            return CoerceBool(val, false);
        }

        /// <summary>Coerces the val to a bool.</summary>
        /// <param name="val">The val.</param>
        /// <param name="defaultValue">The default value.</param>
        public static bool CoerceBool(string val, bool defaultValue)
        {
            bool value = defaultValue;
            // bool.TryParse accepts only "True" or "False", in any letter case and with
            // surrounding whitespace; "1" or "yes" give defaultValue.
            if (bool.TryParse(val, out value))
            {
                return value;
            }
            return defaultValue;
        }

        /// <summary>Coerces the val to a Byte.</summary>
        /// <param name="val">The val.</param>
        /// <param name="defVal">The default value.</param>
        public static Byte CoerceByte(string val, Byte defVal)
        {
            Byte v = 0;
            if (byte.TryParse(val, out v) == false) { return defVal; }
            return v;
        }

        /// <summary>Coerces the val to a SByte.</summary>
        /// <param name="val">The val.</param>
        /// <param name="defVal">The default value.</param>
        public static SByte CoerceSByte(string val, SByte defVal)
        {
            SByte v = 0;
            if (sbyte.TryParse(val, out v) == false) { return defVal; }
            return v;
        }

        /// <summary>Coerces the val to a Int16.</summary>
        /// <param name="val">The val.</param>
        /// <param name="defVal">The default value.</param>
        public static Int16 CoerceInt16(string val, Int16 defVal)
        {
            Int16 v = 0;
            if (Int16.TryParse(val, out v) == false) { return defVal; }
            return v;
        }

        /// <summary>Coerces the val to a UInt16.</summary>
        /// <param name="val">The val.</param>
        /// <param name="defVal">The default value.</param>
        public static UInt16 CoerceUInt16(string val, UInt16 defVal)
        {
            UInt16 v = 0;
            if (UInt16.TryParse(val, out v) == false) { return defVal; }
            return v;
        }

        /// <summary>Coerces the val to a Int32.</summary>
        /// <param name="val">The val.</param>
        /// <param name="defVal">The default value.</param>
        public static Int32 CoerceInt32(string val, Int32 defVal)
        {
            Int32 v = 0;
            // Parsed with the current culture and integer style only, so "1,000" or "1e3" fail and
            // return defVal.
            if (Int32.TryParse(val, out v) == false) { return defVal; }
            return v;
        }

        /// <summary>Coerces the val to a UInt32.</summary>
        /// <param name="val">The val.</param>
        /// <param name="defVal">The default value.</param>
        public static UInt32 CoerceUInt32(string val, UInt32 defVal)
        {
            UInt32 v = 0;
            if (UInt32.TryParse(val, out v) == false) { return defVal; }
            return v;
        }

        /// <summary>Coerces the val to a Int64.</summary>
        /// <param name="val">The val.</param>
        /// <param name="defVal">The default value.</param>
        public static Int64 CoerceInt64(string val, Int64 defVal)
        {
            Int64 v = 0;
            if (Int64.TryParse(val, out v) == false) { return defVal; }
            return v;
        }

        /// <summary>Coerces the val to a UInt64.</summary>
        /// <param name="val">The val.</param>
        /// <param name="defVal">The default value.</param>
        public static UInt64 CoerceUInt64(string val, UInt64 defVal)
        {
            UInt64 v = 0;
            if (UInt64.TryParse(val, out v) == false) { return defVal; }
            return v;
        }

        /// <summary>Coerces the val to a Single.</summary>
        /// <param name="val">The val.</param>
        /// <param name="defVal">The default value.</param>
        public static Single CoerceSingle(string val, Single defVal)
        {
            Single v = 0;
            if (Single.TryParse(val, out v) == false) { return defVal; }
            return v;
        }

        /// <summary>Coerces the val to a Double.</summary>
        /// <param name="val">The val.</param>
        /// <param name="defVal">The default value.</param>
        public static Double CoerceDouble(string val, Double defVal)
        {
            Double v = 0;
            // Read with the current culture's decimal and group separators, so the same text can
            // give different numbers on machines with different cultures.
            if (Double.TryParse(val, out v) == false) { return defVal; }
            return v;
        }

        /// <summary>Coerces the val to a Decimal.</summary>
        /// <param name="val">The val.</param>
        /// <param name="defVal">The default value.</param>
        public static Decimal CoerceDecimal(string val, Decimal defVal) 
        { 
            Decimal v = 0; 
            if (Decimal.TryParse(val, out v) == false) { return defVal; }
            return v; 
        }

        /// <summary>Coerces the val to a DateTime.</summary>
        /// <param name="val">The val.</param>
        /// <param name="defVal">The default value.</param>
        public static DateTime CoerceDateTime(string val, DateTime defVal) 
        { 
            DateTime v = default(DateTime); 
            // Parsed with the current culture; Kind is Unspecified unless the text carries an
            // offset or time zone designator.
            if (DateTime.TryParse(val, out v) == false) { return defVal; }
            return v; 
        }

        /// <summary>Coerces the val to a TimeSpan.</summary>
        /// <param name="val">The val.</param>
        /// <param name="defVal">The default value.</param>
        public static TimeSpan CoerceTimeSpan(string val, TimeSpan defVal) 
        { 
            TimeSpan v = new TimeSpan(); 
            // A bare number is read as days: "90" gives 90 days, and "1.02:03:04" gives 1 day, 2
            // hours, 3 minutes and 4 seconds.
            if (TimeSpan.TryParse(val, out v) == false) { return defVal; }
            return v; 
        }

        /// <summary>Coerces the val to a Guid.</summary>
        /// <param name="val">The val.</param>
        /// <param name="defVal">The default value.</param>
        public static Guid CoerceGuid(string val, Guid defVal) 
        { 
            Guid v = Guid.Empty; 
            // Guid.TryParse accepts the usual Guid layouts, with or without hyphens, braces or
            // parentheses.
            if (Guid.TryParse(val, out v) == false) { return defVal; }
            return v; 
        }

        /// <summary>Determines whether the specified type is a Flags enumeration.</summary>
        /// <param name="type">The type.</param>
        /// <returns>
        ///		<c>true</c> if the specified type is flags; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsFlags(Type type)
        {
            if (type.IsEnum)
            {
                // Only a [Flags] declared on the enum itself counts; non-enum types always return
                // false.
                object[] customAttributes = type.GetCustomAttributes(typeof(FlagsAttribute), false);
                return customAttributes != null && customAttributes.Length > 0;
            }
            return false;
        }

        /// <summary>Creates an instance of a type of name and returns it as an object of the specified base type.</summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="typeName">Name of the type.</param>
        /// <returns></returns>
        public static T CreateInstance<T>(string typeName) where T : class
        {
            // Type.GetType with a name that is not assembly-qualified searches only mscorlib and
            // the assembly that makes the call, which is this utility's assembly, not the
            // caller's. Types from other assemblies need the ", AssemblyName" suffix, as built by
            // GetLooseTypeName. An unresolved name gives null, and so a null result.
            return CreateInstance<T>(Type.GetType(typeName));
        }

        /// <summary>Creates an instance of the specified type and returns it as an object of the specified base type.</summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="type">The type object.</param>
        /// <returns></returns>
        public static T CreateInstance<T>(Type type) where T : class
        {
            T obj = default(T);
            // For a non-null type the instance is always constructed before the "as" check; if it
            // is not a T, null is returned. A type without a public parameterless constructor
            // makes Activator throw MissingMethodException.
            if (type != null) { obj = Activator.CreateInstance(type) as T; }
            return obj;
        }
    }
}
