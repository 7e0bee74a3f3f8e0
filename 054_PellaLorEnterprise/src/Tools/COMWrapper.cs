/*
 * Wraps a COM object, created from a ProgID or passed in, and reaches its members by name at run
 * time through Type.InvokeMember on the object's runtime type. Every getter, setter and call uses
 * the same _oCOM and _type pair, so they must be used before Dispose, which releases the COM
 * object and clears both fields.
 */
using System.Reflection;
using System.Reflection.Emit;

namespace PellaLor.Enterprise.Tools {
	/// <summary>This class is responsible for wrapping a COM object and giving late-bound access to its properties and methods.</summary>
	public class COMWrapper : System.IDisposable {
		private object _oCOM;
		private System.Type _type;
		private bool _disposed; 

		// Constructors
		public COMWrapper(object o) {
			_oCOM = o;
			_type = _oCOM.GetType();
		}

		/// <summary>
		/// Resolves the ProgID to a type through the registry and creates a new instance, which
		/// Dispose later releases.
		/// </summary>
		public COMWrapper(string strProgID) {
			_type = System.Type.GetTypeFromProgID(strProgID);
			_oCOM = System.Activator.CreateInstance(_type);
		}

		// Destructor
        ~COMWrapper() {
			// The finalizer passes false, so only _disposed is set; the COM object is released
			// only by an explicit Dispose call.
			Dispose(false);
		}

		// Dispose
		public void Dispose() {
			if (!_disposed) {
				Dispose(true);
				System.GC.SuppressFinalize(this);
			}
		}
	
		// Private Dispose
		private void Dispose(bool disposing) {
			if(disposing) {
				if (_oCOM != null) {
					try {
						System.Runtime.InteropServices.Marshal.ReleaseComObject(_oCOM);
					}
					catch {
					}
					_oCOM = null;
				}
				_type = null;
			}
			_disposed = true;
		}

		// Public Methods
		public object getProperty(string strPropName) {
			// Combining InvokeMethod with GetProperty lets the binder satisfy the name either as a
			// property read or as a parameterless method.
			return _type.InvokeMember(strPropName, BindingFlags.InvokeMethod|BindingFlags.GetProperty, null, _oCOM, new object[] {});
		}

		public object getProperty(string strPropName, string strPropType) {
			return _type.InvokeMember(strPropName, BindingFlags.InvokeMethod|BindingFlags.GetProperty, null, _oCOM, new object[]{strPropType});
		}

		public object getProperty(string strPropName, int iPropType) {
			return _type.InvokeMember(strPropName, BindingFlags.InvokeMethod|BindingFlags.GetProperty, null, _oCOM, new object[]{iPropType});
		}

		public void setProperty(string strPropName, object[] args) {
			_type.InvokeMember(strPropName, BindingFlags.SetProperty, null, _oCOM, args);
		}

		public object callMethod(string strMethodName) {
			return callMethod(strMethodName, new object[] {});
		}

		public object callMethod(string strMethodName, object[] args) {
			return _type.InvokeMember(strMethodName, BindingFlags.InvokeMethod, null, _oCOM, args);
		}

		/// <summary>
		/// Each isOutParams flag marks the argument at the same position as by-reference, so values
		/// written by the COM member come back in args.
		/// </summary>
		public object callMethod(string strMethodName, ref object[] args, bool[] isOutParams) {
			int argCount = isOutParams.Length;
			ParameterModifier[] modifiers = new ParameterModifier[] {new ParameterModifier(argCount)};
			for (int i = 0; i < argCount; i++) {
				modifiers[0][i] = isOutParams[i];
			}

			return _type.InvokeMember(strMethodName, BindingFlags.InvokeMethod, null, _oCOM, args, modifiers, null, null);
		}
	}
}
