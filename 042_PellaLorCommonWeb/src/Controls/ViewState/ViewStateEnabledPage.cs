/*
 * Page base class that exposes typed get and set helpers over its own ViewState. Every helper
 * forwards to one ViewStateEnabledControlManager, which is created on first use around this page's
 * ViewState bag, so all helpers share one store. The overloads with a default parameter pass that
 * value to the manager alongside the name. Conversion, storage format and the result when a name
 * is missing are decided by the manager.
 */
using System;
using PellaLor.Common.IO.Serialization;

namespace PellaLor.Common.Web.Controls.ViewState
{
	/// <summary>
	/// Summary description for ViewStateEnabledPage.
	/// </summary>
	public class ViewStateEnabledPage : System.Web.UI.Page, IViewStateEnabledControl
	{
		/// <summary>
		/// Null until the property below is first read.
		/// </summary>
		private ViewStateEnabledControlManager _viewStateManager;

		protected ViewStateEnabledPage()
		{
		}

		protected ViewStateEnabledControlManager ViewStateEnabledControlManager
		{
			// The ??= pattern builds the manager once and hands it the ViewState bag at that
			// moment; later calls reuse the same instance.
			get { return _viewStateManager ?? (_viewStateManager = new ViewStateEnabledControlManager(ViewState)); }
		}
		#region Implementation of ITypedViewState

		/// <summary>
		/// Unit helpers. The int overload passes a plain number as the default and leaves its
		/// conversion to Unit to the manager.
		/// </summary>
		public System.Web.UI.WebControls.Unit GetUnitViewState(string name)
		{
			return ViewStateEnabledControlManager.GetUnitViewState(name);
		}

		public System.Web.UI.WebControls.Unit GetUnitViewState(string name, int defaultValue)
		{
			return ViewStateEnabledControlManager.GetUnitViewState(name, defaultValue);
		}

		public System.Web.UI.WebControls.Unit GetUnitViewState(string name, System.Web.UI.WebControls.Unit defaultValue)
		{
			return ViewStateEnabledControlManager.GetUnitViewState(name, defaultValue);
		}

		public void SetUnitViewState(string name, System.Web.UI.WebControls.Unit value)
		{
			ViewStateEnabledControlManager.SetUnitViewState(name, value);
		}

		/// <summary>
		/// DateTime helpers, forwarded unchanged.
		/// </summary>
		public DateTime GetDateTimeViewState(string name)
		{
			return ViewStateEnabledControlManager.GetDateTimeViewState(name);
		}

		public DateTime GetDateTimeViewState(string name, DateTime defaultValue)
		{
			return ViewStateEnabledControlManager.GetDateTimeViewState(name, defaultValue);
		}

		public void SetDateTimeViewState(string name, DateTime value)
		{
			ViewStateEnabledControlManager.SetDateTimeViewState(name, value);
		}

		/// <summary>
		/// Byte array helpers; the array reference is passed straight through to the manager.
		/// </summary>
		public byte[] GetByteArrayViewState(string name)
		{
			return ViewStateEnabledControlManager.GetByteArrayViewState(name);
		}

		public byte[] GetByteArrayViewState(string name, byte[] defaultValue)
		{
			return ViewStateEnabledControlManager.GetByteArrayViewState(name, defaultValue);
		}

		public void SetByteArrayViewState(string name, byte[] value)
		{
			ViewStateEnabledControlManager.SetByteArrayViewState(name, value);
		}

		/// <summary>
		/// The constraint limits these helpers to IFastSerializableObject types; how they are
		/// serialised into view state is the manager's concern.
		/// </summary>
		public T GetFastSerializableObject<T>(string name)
			where T : IFastSerializableObject
		{
			return ViewStateEnabledControlManager.GetFastSerializableObject<T>(name);
		}

		public T GetFastSerializableObject<T>(string name, T defaultValue)
			where T : IFastSerializableObject
		{
			return ViewStateEnabledControlManager.GetFastSerializableObject(name, defaultValue);
		}

		public void SetFastSerializableObject<T>(string name, T value)
			where T : IFastSerializableObject
		{
			ViewStateEnabledControlManager.SetFastSerializableObject(name, value);
		}

		/// <summary>
		/// Boolean, byte, integer, string and Guid helpers all follow the same get,
		/// get-with-default and set pattern.
		/// </summary>
		public bool GetBooleanViewState(string name)
		{
			return ViewStateEnabledControlManager.GetBooleanViewState(name);
		}

		public bool GetBooleanViewState(string name, bool defaultValue)
		{
			return ViewStateEnabledControlManager.GetBooleanViewState(name, defaultValue);
		}

		public void SetBooleanViewState(string name, bool value)
		{
			ViewStateEnabledControlManager.SetBooleanViewState(name, value);
		}

		public byte GetByteViewState(string name)
		{
			return ViewStateEnabledControlManager.GetByteViewState(name);
		}

		public byte GetByteViewState(string name, byte defaultValue)
		{
			return ViewStateEnabledControlManager.GetByteViewState(name, defaultValue);
		}

		public void SetByteViewState(string name, byte value)
		{
			ViewStateEnabledControlManager.SetByteViewState(name, value);
		}

		public int GetInt32ViewState(string name)
		{
			return ViewStateEnabledControlManager.GetInt32ViewState(name);
		}

		public int GetInt32ViewState(string name, int defaultValue)
		{
			return ViewStateEnabledControlManager.GetInt32ViewState(name, defaultValue);
		}

		public void SetInt32ViewState(string name, int value)
		{
			ViewStateEnabledControlManager.SetInt32ViewState(name, value);
		}

		public long GetInt64ViewState(string name)
		{
			return ViewStateEnabledControlManager.GetInt64ViewState(name);
		}

		public long GetInt64ViewState(string name, long defaultValue)
		{
			return ViewStateEnabledControlManager.GetInt64ViewState(name, defaultValue);
		}

		public void SetInt64ViewState(string name, long value)
		{
			ViewStateEnabledControlManager.SetInt64ViewState(name, value);
		}

		public uint GetUInt32ViewState(string name)
		{
			return ViewStateEnabledControlManager.GetUInt32ViewState(name);
		}

		public uint GetUInt32ViewState(string name, uint defaultValue)
		{
			return ViewStateEnabledControlManager.GetUInt32ViewState(name, defaultValue);
		}

		public void SetUInt32ViewState(string name, uint value)
		{
			ViewStateEnabledControlManager.SetUInt32ViewState(name, value);
		}

		public string GetStringViewState(string name)
		{
			return ViewStateEnabledControlManager.GetStringViewState(name);
		}

		public string GetStringViewState(string name, string defaultValue)
		{
			return ViewStateEnabledControlManager.GetStringViewState(name, defaultValue);
		}

		public void SetStringViewState(string name, string value)
		{
			ViewStateEnabledControlManager.SetStringViewState(name, value);
		}

		public Guid GetGuidViewState(string name)
		{
			return ViewStateEnabledControlManager.GetGuidViewState(name);
		}

		public Guid GetGuidViewState(string name, Guid defaultValue)
		{
			return ViewStateEnabledControlManager.GetGuidViewState(name, defaultValue);
		}

		public void SetGuidViewState(string name, Guid value)
		{
			ViewStateEnabledControlManager.SetGuidViewState(name, value);
		}

		/// <summary>
		/// Generic pair for types that have no dedicated helper; only the overload with a default
		/// is offered.
		/// </summary>
		public T GetViewStateValue<T>(string name, T defaultValue)
		{
			return ViewStateEnabledControlManager.GetViewStateValue<T>(name, defaultValue);
		}

		public void SetViewStateValue<T>(string name, T value)
		{
			ViewStateEnabledControlManager.SetViewStateValue(name, value);
		}

		/// <summary>
		/// Forwards removal of the named entry to the manager.
		/// </summary>
		public void ClearViewStateValue(string name)
		{
			ViewStateEnabledControlManager.ClearViewStateValue(name);
		}

		#endregion
	}
}
