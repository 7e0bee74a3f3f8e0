using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using PellaLor.Common.IO.Serialization;

namespace PellaLor.Common.Web.Controls.ViewState
{
  /// <summary>
  /// This class is a control that enables viewstate handling.
  /// </summary>
  public class ViewStateEnabledControl : Control, IViewStateEnabledControl
  {
    private ViewStateEnabledControlManager _viewStateManager;

    /// <summary>
    /// Protected constructor of the control. This control is not instantiable. 
    /// This conrol only provides viewstate services.
    /// </summary>
    protected ViewStateEnabledControl()
    { }

    /// <summary>
    /// Gets the viewstate enabled control manager
    /// </summary>
    protected ViewStateEnabledControlManager ViewStateEnabledControlManager
    {
      get
      {
        // The manager is created on first use and then reused for the life of the control.
        return _viewStateManager ?? (_viewStateManager = new ViewStateEnabledControlManager(ViewState));
      }
    }

    /// <summary>
    /// This method returns unit view state
    /// </summary>
    /// <param name="name">The name of the view state</param>
    /// <see cref="PellaLor.Common.Web.Controls.ViewState.ViewStateEnabledControl.GetUnitViewState(string)"/>
    public Unit GetUnitViewState(string name)
    {
      return ViewStateEnabledControlManager.GetUnitViewState(name);
    }
    /// <summary>
    /// This method returns unit view state
    /// </summary>
    /// <param name="name">The name of the view state</param>
    /// <param name="defaultValue">The default value</param>
    /// <see cref="PellaLor.Common.Web.Controls.ViewState.ViewStateEnabledControl.GetUnitViewState(string,int)"/>
    public Unit GetUnitViewState(string name, int defaultValue)
    {
      return ViewStateEnabledControlManager.GetUnitViewState(name, defaultValue);
    }
    /// <summary>
    /// This method returns unit view state
    /// </summary>
    /// <param name="name">The name of the view state</param>
    /// <param name="defaultValue">The default value</param>
    /// <see cref="PellaLor.Common.Web.Controls.ViewState.ViewStateEnabledControl.GetUnitViewState(string,Unit)"/>
    public Unit GetUnitViewState(string name, Unit defaultValue)
    {
      return ViewStateEnabledControlManager.GetUnitViewState(name, defaultValue);
    }

    /// <summary>
    /// This method sets unit view state
    /// </summary>
    /// <param name="name">The name of the view state</param>
    /// <param name="value">The value of the view state</param>
    /// <see cref="PellaLor.Common.Web.Controls.ViewState.ViewStateEnabledControl.SetUnitViewState(string,Unit)"/>
    public void SetUnitViewState(string name, Unit value)
    {
      ViewStateEnabledControlManager.SetUnitViewState(name, value);
    }

    /// <summary>
    /// This method returns DateTime view state
    /// </summary>
    /// <param name="name">The name of the view state</param>
    /// <see cref="PellaLor.Common.Web.Controls.ViewState.ViewStateEnabledControl.GetDateTimeViewState(string)"/>
    public DateTime GetDateTimeViewState(string name)
    {
      return ViewStateEnabledControlManager.GetDateTimeViewState(name);
    }
    /// <summary>
    /// This method returns DateTime view state
    /// </summary>
    /// <param name="name">The name of the view state</param>
    /// <param name="defaultValue">The default value</param>
    /// <see cref="PellaLor.Common.Web.Controls.ViewState.ViewStateEnabledControl.GetDateTimeViewState(string,DateTime)"/>
    public DateTime GetDateTimeViewState(string name, DateTime defaultValue)
    {
      return ViewStateEnabledControlManager.GetDateTimeViewState(name, defaultValue);
    }

    /// <summary>
    /// This method sets DateTime view state
    /// </summary>
    /// <param name="name">The name of the view state</param>
    /// <param name="value">The value of the view state</param>
    /// <see cref="PellaLor.Common.Web.Controls.ViewState.ViewStateEnabledControl.SetDateTimeViewState(string,DateTime)"/>
    public void SetDateTimeViewState(string name, DateTime value)
    {
      ViewStateEnabledControlManager.SetDateTimeViewState(name, value);
    }

    /// <summary>
    /// This method returns byte array view state
    /// </summary>
    /// <param name="name">The name of the view state</param>
    /// <see cref="PellaLor.Common.Web.Controls.ViewState.ViewStateEnabledControl.GetByteArrayViewState(string)"/>
    public byte[] GetByteArrayViewState(string name)
    {
      return ViewStateEnabledControlManager.GetByteArrayViewState(name);
    }

    /// <summary>
    /// This method returns byte array view state
    /// </summary>
    /// <param name="name">The name of the view state</param>
    /// <see cref="PellaLor.Common.Web.Controls.ViewState.ViewStateEnabledControl.GetByteArrayViewState(string,byte[])"/>
    public byte[] GetByteArrayViewState(string name, byte[] defaultValue)
    {
      return ViewStateEnabledControlManager.GetByteArrayViewState(name, defaultValue);
    }

    /// <summary>
    /// This method sets byte array view state
    /// </summary>
    /// <param name="name">The name of the view state</param>
    /// <param name="value">The value of the view state</param>
    /// <see cref="PellaLor.Common.Web.Controls.ViewState.ViewStateEnabledControl.SetByteArrayViewState(string,byte[])"/>
    public void SetByteArrayViewState(string name, byte[] value)
    {
      ViewStateEnabledControlManager.SetByteArrayViewState(name, value);
    }

    /// <summary>
    /// This method returns fast serializable object
    /// </summary>
    /// <param name="name">The name of the view state</param>
    /// <see cref="PellaLor.Common.Web.Controls.ViewState.ViewStateEnabledControl.GetFastSerializableObject{T}(string)"/>
    public T GetFastSerializableObject<T>(string name) where T : IFastSerializableObject
    {
      return ViewStateEnabledControlManager.GetFastSerializableObject<T>(name);
    }

    /// <summary>
    /// This method returns fast serializable object
    /// </summary>
    /// <param name="name">The name of the view state</param>
    /// <see cref="PellaLor.Common.Web.Controls.ViewState.ViewStateEnabledControl.GetFastSerializableObject{T}(string,T)"/>
    public T GetFastSerializableObject<T>(string name, T defaultValue) where T : IFastSerializableObject
    {
      return ViewStateEnabledControlManager.GetFastSerializableObject<T>(name, defaultValue);
    }

    /// <summary>
    /// This method sets fast serializable object view state
    /// </summary>
    /// <param name="name">The name of the view state</param>
    /// <param name="value">The value of the view state</param>
    /// <see cref="PellaLor.Common.Web.Controls.ViewState.ViewStateEnabledControl.SetFastSerializableObject{T}(string,T)"/>
    public void SetFastSerializableObject<T>(string name, T value) where T : IFastSerializableObject
    {
      ViewStateEnabledControlManager.SetFastSerializableObject<T>(name, value);
    }

    /// <summary>
    /// This method returns boolean view state
    /// </summary>
    /// <param name="name">The name of the view state</param>
    /// <see cref="PellaLor.Common.Web.Controls.ViewState.ViewStateEnabledControl.GetBooleanViewState(string)"/>
    public bool GetBooleanViewState(string name)
    {
      return ViewStateEnabledControlManager.GetBooleanViewState(name);
    }
    /// <summary>
    /// This method returns boolean view state
    /// </summary>
    /// <param name="name">The name of the view state</param>
    /// <param name="defaultValue">The default value</param>
    /// <see cref="PellaLor.Common.Web.Controls.ViewState.ViewStateEnabledControl.GetBooleanViewState(string,bool)"/>
    public bool GetBooleanViewState(string name, bool defaultValue)
    {
      return ViewStateEnabledControlManager.GetBooleanViewState(name, defaultValue);
    }

    /// <summary>
    /// This method sets boolean view state
    /// </summary>
    /// <param name="name">The name of the view state</param>
    /// <param name="value">The value of the view state</param>
    /// <see cref="PellaLor.Common.Web.Controls.ViewState.ViewStateEnabledControl.SetBooleanViewState(string,bool)"/>
    public void SetBooleanViewState(string name, bool value)
    {
      ViewStateEnabledControlManager.SetBooleanViewState(name, value);
    }

    /// <summary>
    /// This method returns byte view state
    /// </summary>
    /// <param name="name">The name of the view state</param>
    /// <see cref="PellaLor.Common.Web.Controls.ViewState.ViewStateEnabledControl.GetByteViewState(string)"/>
    public byte GetByteViewState(string name)
    {
      return ViewStateEnabledControlManager.GetByteViewState(name);
    }
    /// <summary>
    /// This method returns byte view state
    /// </summary>
    /// <param name="name">The name of the view state</param>
    /// <param name="defaultValue">The default value</param>
    /// <see cref="PellaLor.Common.Web.Controls.ViewState.ViewStateEnabledControl.GetByteViewState(string,byte)"/>
    public byte GetByteViewState(string name, byte defaultValue)
    {
      return ViewStateEnabledControlManager.GetByteViewState(name, defaultValue);
    }

    /// <summary>
    /// This method sets byte view state
    /// </summary>
    /// <param name="name">The name of the view state</param>
    /// <param name="value">The value of the view state</param>
    /// <see cref="PellaLor.Common.Web.Controls.ViewState.ViewStateEnabledControl.SetByteViewState(string,byte)"/>
    public void SetByteViewState(string name, byte value)
    {
      ViewStateEnabledControlManager.SetByteViewState(name, value);
    }
    /// <summary>
    /// This method returns int view state
    /// </summary>
    /// <param name="name">The name of the view state</param>
    /// <see cref="PellaLor.Common.Web.Controls.ViewState.ViewStateEnabledControl.GetInt32ViewState(string)"/>
    public int GetInt32ViewState(string name)
    {
      return ViewStateEnabledControlManager.GetInt32ViewState(name);
    }
    /// <summary>
    /// This method returns int view state
    /// </summary>
    /// <param name="name">The name of the view state</param>
    /// <param name="defaultValue">The default value</param>
    /// <see cref="PellaLor.Common.Web.Controls.ViewState.ViewStateEnabledControl.GetInt32ViewState(string,int)"/>
    public int GetInt32ViewState(string name, int defaultValue)
    {
      return ViewStateEnabledControlManager.GetInt32ViewState(name, defaultValue);
    }

    /// <summary>
    /// This method sets int view state
    /// </summary>
    /// <param name="name">The name of the view state</param>
    /// <param name="value">The value of the view state</param>
    /// <see cref="PellaLor.Common.Web.Controls.ViewState.ViewStateEnabledControl.SetInt32ViewState(string,int)"/>
    public void SetInt32ViewState(string name, int value)
    {
      ViewStateEnabledControlManager.SetInt32ViewState(name, value);
    }

    /// <summary>
    /// This method returns long view state
    /// </summary>
    /// <param name="name">The name of the view state</param>
    /// <see cref="PellaLor.Common.Web.Controls.ViewState.ViewStateEnabledControl.GetInt64ViewState(string)"/>
    public long GetInt64ViewState(string name)
    {
      return ViewStateEnabledControlManager.GetInt64ViewState(name);
    }
    /// <summary>
    /// This method returns long view state
    /// </summary>
    /// <param name="name">The name of the view state</param>
    /// <param name="defaultValue">The default value</param>
    /// <see cref="PellaLor.Common.Web.Controls.ViewState.ViewStateEnabledControl.GetInt64ViewState(string,long)"/>
    public long GetInt64ViewState(string name, long defaultValue)
    {
      return ViewStateEnabledControlManager.GetInt64ViewState(name, defaultValue);
    }

    /// <summary>
    /// This method sets long view state
    /// </summary>
    /// <param name="name">The name of the view state</param>
    /// <param name="value">The value of the view state</param>
    /// <see cref="PellaLor.Common.Web.Controls.ViewState.ViewStateEnabledControl.SetInt64ViewState(string,long)"/>
    public void SetInt64ViewState(string name, long value)
    {
      ViewStateEnabledControlManager.SetInt64ViewState(name, value);
    }
    
    /// <summary>
    /// This method returns uint view state
    /// </summary>
    /// <param name="name">The name of the view state</param>
    /// <see cref="PellaLor.Common.Web.Controls.ViewState.ViewStateEnabledControl.GetUInt32ViewState(string)"/>
    public uint GetUInt32ViewState(string name)
    {
      return ViewStateEnabledControlManager.GetUInt32ViewState(name);
    }
    /// <summary>
    /// This method returns uint view state
    /// </summary>
    /// <param name="name">The name of the view state</param>
    /// <param name="defaultValue">The default value</param>
    /// <see cref="PellaLor.Common.Web.Controls.ViewState.ViewStateEnabledControl.GetUInt32ViewState(string,uint)"/>
    public uint GetUInt32ViewState(string name, uint defaultValue)
    {
      return ViewStateEnabledControlManager.GetUInt32ViewState(name, defaultValue);
    }

    /// <summary>
    /// This method sets uint view state
    /// </summary>
    /// <param name="name">The name of the view state</param>
    /// <param name="value">The value of the view state</param>
    /// <see cref="PellaLor.Common.Web.Controls.ViewState.ViewStateEnabledControl.SetUInt32ViewState(string,uint)"/>
    public void SetUInt32ViewState(string name, uint value)
    {
      ViewStateEnabledControlManager.SetUInt32ViewState(name, value);
    }

    
    /// <summary>
    /// This method returns string view state
    /// </summary>
    /// <param name="name">The name of the view state</param>
    /// <see cref="PellaLor.Common.Web.Controls.ViewState.ViewStateEnabledControl.GetStringViewState(string)"/>
    public string GetStringViewState (string name)
    {
      return ViewStateEnabledControlManager.GetStringViewState(name);
    }
    /// <summary>
    /// This method returns string view state
    /// </summary>
    /// <param name="name">The name of the view state</param>
    /// <param name="defaultValue">The default value</param>
    /// <see cref="PellaLor.Common.Web.Controls.ViewState.ViewStateEnabledControl.GetStringViewState(string,string)"/>
    public string GetStringViewState (string name, string defaultValue)
    {
      return ViewStateEnabledControlManager.GetStringViewState(name, defaultValue);
    }
    
    /// <summary>
    /// This method sets string view state
    /// </summary>
    /// <param name="name">The name of the view state</param>
    /// <param name="value">The value of the view state</param>
    /// <see cref="PellaLor.Common.Web.Controls.ViewState.ViewStateEnabledControl.SetStringViewState(string,string)"/>
    public void SetStringViewState (string name, string value)
    {
      ViewStateEnabledControlManager.SetStringViewState(name, value);
    }

    /// <summary>
    /// This method returns GUID view state
    /// </summary>
    /// <param name="name">The name of the view state</param>
    /// <see cref="PellaLor.Common.Web.Controls.ViewState.ViewStateEnabledControl.GetGuidViewState(string)"/>
    public Guid GetGuidViewState (string name)
    {
      return ViewStateEnabledControlManager.GetGuidViewState(name);
    }
    /// <summary>
    /// This method returns GUID view state
    /// </summary>
    /// <param name="name">The name of the view state</param>
    /// <param name="defaultValue">The default value</param>
    /// <see cref="PellaLor.Common.Web.Controls.ViewState.ViewStateEnabledControl.GetGuidViewState(string,Guid)"/>
    public Guid GetGuidViewState (string name, Guid defaultValue)
    {
      return ViewStateEnabledControlManager.GetGuidViewState(name, defaultValue);
    }
    
    /// <summary>
    /// This method sets GUID view state
    /// </summary>
    /// <param name="name">The name of the view state</param>
    /// <param name="value">The value of the view state</param>
    /// <see cref="PellaLor.Common.Web.Controls.ViewState.ViewStateEnabledControl.SetGuidViewState(string,Guid)"/>
    public void SetGuidViewState (string name, Guid value)
    {
      ViewStateEnabledControlManager.SetGuidViewState(name, value);
    }
    
    /// <summary>
    /// This method returns value view state
    /// </summary>
    /// <param name="name">The name of the view state</param>
    /// <param name="defaultValue">The default value</param>
    /// <see cref="PellaLor.Common.Web.Controls.ViewState.ViewStateEnabledControl.GetViewStateValue{T}(string,T)"/>
    public T GetViewStateValue<T>(string name, T defaultValue)
    {
      // With this generic accessor the caller's defaultValue is returned when the name has no
      // stored value.
      return ViewStateEnabledControlManager.GetViewStateValue<T>(name, defaultValue);
    }

    /// <summary>
    /// This method sets value view state
    /// </summary>
    /// <param name="name">The name of the view state</param>
    /// <param name="value">The value of the view state</param>
    /// <see cref="PellaLor.Common.Web.Controls.ViewState.ViewStateEnabledControl.SetViewStateValue{T}(string,T)"/>
    public void SetViewStateValue<T>(string name, T value)
    {
      ViewStateEnabledControlManager.SetViewStateValue<T>(name, value);
    }

    /// <summary>
    /// This method clears view state
    /// </summary>
    /// <param name="name">The name of the view state</param>
    /// <see cref="PellaLor.Common.Web.Controls.ViewState.ViewStateEnabledControl.ClearViewStateValue(string)"/>
    public void ClearViewStateValue(string name)
    {
      // After a clear, the next read returns the default value again.
      ViewStateEnabledControlManager.ClearViewStateValue(name);
    }
  }
}
