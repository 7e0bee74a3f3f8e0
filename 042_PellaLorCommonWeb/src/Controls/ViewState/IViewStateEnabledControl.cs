/*
 * Contract for controls that keep typed values in view state under string names. Each supported
 * type has a getter by name, a getter with a fallback default and a setter; the generic pair
 * covers other types, and ClearViewStateValue removes a name.
 */
using System;

using System.Web.UI.WebControls;

using PellaLor.Common.IO.Serialization;

namespace PellaLor.Common.Web.Controls.ViewState
{
    public interface IViewStateEnabledControl
    {
        Unit GetUnitViewState(string name);
        /// <summary>
        /// Takes the default as an int, unlike the Unit overload below.
        /// </summary>
        Unit GetUnitViewState(string name, int defaultValue);
        Unit GetUnitViewState(string name, Unit defaultValue);
        void SetUnitViewState(string name, Unit value);

        DateTime GetDateTimeViewState(string name);
        DateTime GetDateTimeViewState(string name, DateTime defaultValue);
        void SetDateTimeViewState(string name, DateTime value);

        byte[] GetByteArrayViewState(string name);
        byte[] GetByteArrayViewState(string name, byte[] defaultValue);
        void SetByteArrayViewState(string name, byte[] value);

        /// <summary>
        /// Only types implementing IFastSerializableObject are accepted, which the generic
        /// constraint checks at compile time.
        /// </summary>
        T GetFastSerializableObject<T>(string name) where T: IFastSerializableObject;
        T GetFastSerializableObject<T>(string name, T defaultValue) where T: IFastSerializableObject;
        void SetFastSerializableObject<T>(string name, T value) where T: IFastSerializableObject;

        bool GetBooleanViewState(string name);
        bool GetBooleanViewState(string name, bool defaultValue);
        void SetBooleanViewState(string name, bool value);

        byte GetByteViewState(string name);
        byte GetByteViewState(string name, byte defaultValue);
        void SetByteViewState(string name, byte value);

        int GetInt32ViewState(string name);
        int GetInt32ViewState(string name, int defaultValue);
        void SetInt32ViewState(string name, int value);

        long GetInt64ViewState(string name);
        long GetInt64ViewState(string name, long defaultValue);
        void SetInt64ViewState(string name, long value);

        uint GetUInt32ViewState(string name);
        uint GetUInt32ViewState(string name, uint defaultValue);
        void SetUInt32ViewState(string name, uint value);

        string GetStringViewState(string name);
        string GetStringViewState(string name, string defaultValue);
        void SetStringViewState(string name, string value);

        Guid GetGuidViewState(string name);
        Guid GetGuidViewState(string name, Guid defaultValue);
        void SetGuidViewState(string name, Guid value);

        /// <summary>
        /// Generic fallback for types without a dedicated pair; the caller always states the
        /// default explicitly.
        /// </summary>
        T GetViewStateValue<T>(string name, T defaultValue);

        void SetViewStateValue<T>(string name, T value);

        /// <summary>
        /// Counterpart to the setters: it removes the named entry instead of storing a value.
        /// </summary>
        void ClearViewStateValue(string name);
    }
}
