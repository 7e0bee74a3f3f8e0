using System;
using System.Reflection;

namespace PellaLor.Common.Reflection
{
	/// <summary>
	/// Base class for all objects that wraps a late binding
	/// object instance.
	/// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class WrappedObject
	{
		/// Internal object
		protected object _wrappedObject;
		/// Internal type
		protected Type _wrappedType;

		/// <summary>
		/// Creates a new instance of the WrappedObject
		/// </summary>
		protected WrappedObject() {
		}

		/// <summary>
		/// Creates a new instance of the WrappedObject
		/// </summary>
		/// <param name="wrappedObject">Object to wrap</param>
		protected WrappedObject(object wrappedObject) {
			// A null argument throws here on GetType.
			_wrappedObject = wrappedObject;
			_wrappedType = _wrappedObject.GetType();
		}

		/// <summary>
		/// Gets the internal object. Made public for RDO compability.
		/// </summary>
		public object InternalObject {
			get { return _wrappedObject; }
		}

		/// <summary>
		/// Gets the internal objects type. Made public for RDO compability.
		/// </summary>
		public Type InternalType {
			get { return _wrappedType; }
		}

        /// <summary>
        /// Matches only a public parameterless method. Returns null if none exists.
        /// </summary>
        protected MethodInfo GetMethodInfo(string methodName)
        {
            return GetMethodInfo(_wrappedType, methodName, Type.EmptyTypes);
        }

        protected MethodInfo GetMethodInfo(string methodName, Type[] parameterTypes)
        {
            return GetMethodInfo(_wrappedType, methodName, parameterTypes);
        }

        /// <summary>
        /// Type.GetMethod needs the parameter types to match a public method's signature exactly.
        /// It returns null when nothing matches.
        /// </summary>
        protected static MethodInfo GetMethodInfo(Type type, string methodName, Type[] parameterTypes)
        {
            return type.GetMethod(methodName, parameterTypes);
        }

        protected object Invoke(MethodInfo mi)
        {
            // An empty argument array is used for parameterless calls.
            return Invoke(mi, new object[] { });
        }

        protected object Invoke(MethodInfo mi, params object[] arguments)
        {
            return mi.Invoke(_wrappedObject, arguments);
        }

        /// <summary>
        /// Throws AmbiguousMatchException if the name matches more than one property, for example
        /// overloaded indexers. The overload that takes types avoids this.
        /// </summary>
        protected PropertyInfo GetPropertyInfo(string fieldName)
        {
            return GetPropertyInfo(_wrappedType, fieldName);
        }

        protected PropertyInfo GetPropertyInfo(string fieldName, Type[] parameterTypes)
        {
            return GetPropertyInfo(_wrappedType, fieldName, parameterTypes);
        }

        protected static PropertyInfo GetPropertyInfo(Type type, string fieldName)
        {
            return type.GetProperty(fieldName);
        }

        protected static PropertyInfo GetPropertyInfo(Type type, string fieldName, Type[] parameterTypes)
        {
            return type.GetProperty(fieldName, parameterTypes);
        }

        public object GetPropertyValue(PropertyInfo pi)
        {
            return GetPropertyValue(_wrappedObject, pi);
        }

        /// <summary>
        /// A null index array means a non-indexed property.
        /// </summary>
        public static object GetPropertyValue(object wrappedObject, PropertyInfo pi)
        {
            return pi.GetValue(wrappedObject, null);
        }

        public void SetPropertyValue(PropertyInfo pi, object value)
        {
            pi.SetValue(_wrappedObject, value, null);
        }

        public object GetPropertyValue(PropertyInfo pi, object index)
        {
            return GetPropertyValue(_wrappedObject, pi, index);
        }

        /// <summary>
        /// Supports only single-argument indexed properties.
        /// </summary>
        public object GetPropertyValue(object wrappedObject, PropertyInfo pi, object index)
        {
            return pi.GetValue(wrappedObject, new object[] { index });
        }
	}
}
