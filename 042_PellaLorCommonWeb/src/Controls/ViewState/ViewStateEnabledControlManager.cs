/*
 * Wraps a control's StateBag with typed get and set methods keyed by name. Each Get overload
 * without a default passes a type-specific default to one with a default parameter, and most paths
 * end in GetViewStateValue and SetViewStateValue. Those return the default when the entry is
 * missing and otherwise cast the stored object straight to the requested type. DateTime and Guid
 * are stored in converted form, as a long file time and a 16-byte array, so they must be read back
 * through their own methods, not the generic one. The manager keeps no state of its own: every
 * call reads or writes the bag it was built with.
 */
using System;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace PellaLor.Common.Web.Controls.ViewState
{
    /// <summary>
    /// Class managing the retrievals/assignments of ViewState values for control implementing the IViewStateEnabledControl interface.
    /// </summary>
    public sealed class ViewStateEnabledControlManager : IViewStateEnabledControl
    {
        /// <summary>
        /// The control's bag, given at construction and never replaced; every read and write goes
        /// to it.
        /// </summary>
        readonly StateBag _viewState;

        /// <summary>
        /// Creation of a ViewStateEnabledControlManager by the default constructor is not supported.
        /// </summary>
        private ViewStateEnabledControlManager(){}

        /// <summary>
        /// Internal constructor.
        /// </summary>
        /// <param name="viewState">The control's view state collection.</param>
        internal ViewStateEnabledControlManager(StateBag viewState)
        {
            // Only code in this assembly can create a manager. Writes go into the control's own
            // bag, so they appear in its ViewState immediately.
            _viewState = viewState;
        }

        #region [ Access for Unit ]

        /// <summary>
        /// Retrieves a Unit member from the view state
        /// </summary>
        /// <param name="name">The name of the view state member to get.</param>
        /// <returns>The value of the view state member, 0 if not exists.</returns>
        public Unit GetUnitViewState(string name)
        {
            // A missing entry reads as Unit.Pixel(0), via the int overload.
            return this.GetUnitViewState(name, 0);
        }

        /// <summary>
        /// Retrieves a Unit member from the view state
        /// </summary>
        /// <param name="name">The name of the view state item to get.</param>
        /// <param name="defaultValue">The default value to use if the item doesn't exist in view state.</param>
        /// <returns>The value of the view state item, defaultValue if not exists.</returns>
        public Unit GetUnitViewState(string name, int defaultValue)
        {
            // An int default is treated as pixels, e.g. 12 becomes a 12px Unit.
            return this.GetUnitViewState(name, Unit.Pixel(defaultValue));
        }

        /// <summary>
        /// Retrieves a Unit member from the view state
        /// </summary>
        /// <param name="name">The name of the view state member to get.</param>
        /// <param name="defaultValue">The default value to return if the view state member doesn't exist.</param>
        /// <returns>The value of the view state member, defaultValue if not exists.</returns>
        public Unit GetUnitViewState(string name, Unit defaultValue)
        {
            // The stored value must be a boxed Unit; anything else throws InvalidCastException.
            return this.GetViewStateValue<Unit>(name, defaultValue);
        }

        /// <summary>
        /// Assigns a Unit value to the control view state.
        /// </summary>
        /// <param name="name">The name of the view state member to set.</param>
        /// <param name="value">The value to assign the view state member.</param>
        public void SetUnitViewState(string name, Unit value)
        {
            // Stored as a Unit, so GetUnitViewState can cast it straight back.
            this.SetViewStateValue<Unit>(name, value);
        }

        #endregion

        #region [ Access for DateTime ]

        /// <summary>
        /// Retrieves a DateTime member from the view state
        /// </summary>
        /// <param name="name">The name of the view state item to get.</param>
        /// <returns>The value of the view state item, DateTime.MinValue if not exists.</returns>
        public DateTime GetDateTimeViewState(string name)
        {
            // A missing entry reads as DateTime.MinValue.
            return this.GetDateTimeViewState(name, DateTime.MinValue);
        }

        /// <summary>
        /// Retrieves a DateTime member from the view state
        /// </summary>
        /// <param name="name">The name of the view state item to get.</param>
        /// <param name="defaultValue">The default value to use if the item doesn't exist in view state.</param>
        /// <returns>The value of the view state item, defaultValue if not exists.</returns>
        public DateTime GetDateTimeViewState(string name, DateTime defaultValue)
        {
            // Checks presence here because GetInt64ViewState would turn a missing entry into
            // long.MinValue, which FromFileTime rejects.
            if (_viewState[name] == null)
            {
                return defaultValue;
            }

            // FromFileTime returns local time, so the Kind read back is Local whatever Kind was
            // stored.
            return DateTime.FromFileTime(this.GetInt64ViewState(name));
        }

        /// <summary>
        /// Assigns a DateTime value to the control view state.
        /// </summary>
        /// <param name="name">The name of the view state member to set.</param>
        /// <param name="value">The value to assign the view state member.</param>
        public void SetDateTimeViewState(string name, DateTime value)
        {
            // Stored as a long file time. ToFileTime converts to UTC first and throws
            // ArgumentOutOfRangeException for dates before 1601, DateTime.MinValue included.
            this.SetViewStateValue<long>(name, value.ToFileTime());
        }

        #endregion

        #region [ Access for byte[] ]

        /// <summary>
        /// Retrieves a byte[] memberfrom the view state
        /// </summary>
        /// <param name="name">The name of the view state item to get.</param>
        /// <returns>The value of the view state item, null if not exists.</returns>
        public byte[] GetByteArrayViewState(string name)
        {
            // A missing entry reads as null.
            return this.GetByteArrayViewState(name, null);
        }

        /// <summary>
        /// Retrieves a byte[] memberfrom the view state
        /// </summary>
        /// <param name="name">The name of the view state item to get.</param>
        /// <param name="defaultValue">The default value to use if the item doesn't exist in view state.</param>
        /// <returns>The value of the view state item, defaultValue if not exists.</returns>
        public byte[] GetByteArrayViewState(string name, byte[] defaultValue)
        {
            // A stored value that is not a byte array throws InvalidCastException.
            return this.GetViewStateValue<byte[]>(name, defaultValue);
        }

        /// <summary>
        /// Assigns a byte[] value to the control view state.
        /// </summary>
        /// <param name="name">The name of the view state member to set.</param>
        /// <param name="value">The value to assign the view state member.</param>
        public void SetByteArrayViewState(string name, byte[] value)
        {
            // Stored as given; a null value later reads back as the default.
            this.SetViewStateValue<byte[]>(name, value);
        }

        #endregion

        #region [ Access for PellaLor.Common.IO.Serialization.IFastSerializableObject ]

        /// <summary>
        /// Retrieves a PellaLor.Common.IO.Serialization.IFastSerializableObject as a cached value from the control view state.
        /// </summary>
        /// <param name="name">The name of the cache item to get.</param>
        /// <typeparam name="T">The type of the object to retrieve from view state.</typeparam>
        /// <returns>The value of the cache item, default(T) if not exists.</returns>
        public T GetFastSerializableObject<T>(string name) where T : PellaLor.Common.IO.Serialization.IFastSerializableObject
        {
            // default(T) is null when T is a reference type.
            return this.GetFastSerializableObject<T>(name, default(T));
        }

        /// <summary>
        /// Retrieves a PellaLor.Common.IO.Serialization.IFastSerializableObject as a cached value from the control view state.
        /// </summary>
        /// <param name="name">The name of the cache item to get.</param>
        /// <param name="defaultValue">The default value to use if the item doesn't exist in view state.</param>
        /// <typeparam name="T">The type of the object to retrieve from view state.</typeparam>
        /// <returns>The value of the cache item, defaultValue if not exists.</returns>
        public T GetFastSerializableObject<T>(string name, T defaultValue) where T: PellaLor.Common.IO.Serialization.IFastSerializableObject
        {
            // The stored object must be a T or derive from it; otherwise the cast throws
            // InvalidCastException.
            return this.GetViewStateValue<T>(name, defaultValue);
        }

        /// <summary>
        /// Assigns a PellaLor.Common.IO.Serialization.IFastSerializableObject value to the control view state.
        /// </summary>
        /// <param name="name">The name of the view state member to set.</param>
        /// <param name="value">The value to assign the view state member.</param>
        public void SetFastSerializableObject<T>(string name, T value) where T: PellaLor.Common.IO.Serialization.IFastSerializableObject
        {
            // Stored as the object itself, without conversion.
            this.SetViewStateValue<T>(name, value);
        }

        #endregion

        #region [ Access for bool ]

        /// <summary>
        /// Retrieves a bool member from the view state
        /// </summary>
        /// <param name="name">The name of the view state item to get.</param>
        /// <returns>The value of the view state item, false if not exists.</returns>
        public bool GetBooleanViewState(string name)
        {
            // A missing entry reads as false.
            return this.GetBooleanViewState(name, false);
        }

        /// <summary>
        /// Retrieves a bool member from the view state
        /// </summary>
        /// <param name="name">The name of the view state item to get.</param>
        /// <param name="defaultValue">The default value to use if the item doesn't exist in view state.</param>
        /// <returns>The value of the view state item, defaultValue if not exists.</returns>
        public bool GetBooleanViewState(string name, bool defaultValue)
        {
            // Unboxing needs a stored bool; any other type throws InvalidCastException.
            return this.GetViewStateValue<bool>(name, defaultValue);
        }

        /// <summary>
        /// Assigns a bool value to the control view state.
        /// </summary>
        /// <param name="name">The name of the view state member to set.</param>
        /// <param name="value">The value to assign the view state member.</param>
        public void SetBooleanViewState(string name, bool value)
        {
            this.SetViewStateValue<bool>(name, value);
        }

        #endregion

        #region [ Access for byte ]

        /// <summary>
        /// Retrieves a byte member from the view state
        /// </summary>
        /// <param name="name">The name of the view state item to get.</param>
        /// <returns>The value of the view state item, 0 if not exists.</returns>
        public byte GetByteViewState(string name)
        {
            // A missing entry reads as 0.
            return this.GetByteViewState(name, (byte)0);
        }

        /// <summary>
        /// Retrieves a byte member from the view state
        /// </summary>
        /// <param name="name">The name of the view state item to get.</param>
        /// <param name="defaultValue">The default value to use if the item doesn't exist in view state.</param>
        /// <returns>The value of the view state item, defaultValue if not exists.</returns>
        public byte GetByteViewState(string name, byte defaultValue)
        {
            // Unboxing needs an exact byte; an int stored under the same name throws
            // InvalidCastException here.
            return this.GetViewStateValue<byte>(name, defaultValue);
        }

        /// <summary>
        /// Assigns a byte value to the control view state.
        /// </summary>
        /// <param name="name">The name of the view state member to set.</param>
        /// <param name="value">The value to assign the view state member.</param>
        public void SetByteViewState(string name, byte value)
        {
            // Stored as a boxed byte, so it must be read back as a byte, not as an int.
            this.SetViewStateValue<byte>(name, value);
        }

        #endregion

        #region [ Access for int ]

        /// <summary>
        /// Retrieves a int member from the view state
        /// </summary>
        /// <param name="name">The name of the view state item to get.</param>
        /// <returns>The value of the view state item, int.MinValue if not exists.</returns>
        public int GetInt32ViewState(string name)
        {
            // A missing entry reads as int.MinValue, not 0, so an unset name is distinct from a
            // stored zero.
            return this.GetInt32ViewState(name, int.MinValue);
        }

        /// <summary>
        /// Retrieves a int member from the view state
        /// </summary>
        /// <param name="name">The name of the view state item to get.</param>
        /// <param name="defaultValue">The default value to use if the item doesn't exist in view state.</param>
        /// <returns>The value of the view state item, defaultValue if not exists.</returns>
        public int GetInt32ViewState(string name, int defaultValue)
        {
            // Unboxing needs an exact int; a long or byte stored under the same name throws
            // InvalidCastException.
            return this.GetViewStateValue<int>(name, defaultValue);
        }

        /// <summary>
        /// Assigns a int value to the control view state.
        /// </summary>
        /// <param name="name">The name of the view state member to set.</param>
        /// <param name="value">The value to assign the view state member.</param>
        public void SetInt32ViewState(string name, int value)
        {
            this.SetViewStateValue<int>(name, value);
        }

        #endregion

        #region [ Access for long ]

        /// <summary>
        /// Retrieves a long member from the view state
        /// </summary>
        /// <param name="name">The name of the view state item to get.</param>
        /// <returns>The value of the view state item, long.MinValue if not exists.</returns>
        public long GetInt64ViewState(string name)
        {
            // A missing entry reads as long.MinValue.
            return this.GetInt64ViewState(name, long.MinValue);
        }

        /// <summary>
        /// Retrieves a long member from the view state
        /// </summary>
        /// <param name="name">The name of the view state item to get.</param>
        /// <param name="defaultValue">The default value to use if the item doesn't exist in view state.</param>
        /// <returns>The value of the view state item, defaultValue if not exists.</returns>
        public long GetInt64ViewState(string name, long defaultValue)
        {
            // Also backs GetDateTimeViewState, since DateTime values are stored as longs.
            return this.GetViewStateValue<long>(name, defaultValue);
        }

        /// <summary>
        /// Assigns a long value to the control view state.
        /// </summary>
        /// <param name="name">The name of the view state member to set.</param>
        /// <param name="value">The value to assign the view state member.</param>
        public void SetInt64ViewState(string name, long value)
        {
            // Stored as a boxed long; SetDateTimeViewState writes the same representation.
            this.SetViewStateValue<long>(name, value);
        }

        #endregion

        #region [ Access for uint ]

        /// <summary>
        /// Retrieves a uint member from the view state
        /// </summary>
        /// <param name="name">The name of the view state item to get.</param>
        /// <returns>The value of the view state item, 0 if not exists.</returns>
        public uint GetUInt32ViewState(string name)
        {
            // A missing entry reads as 0, unlike the signed int and long overloads.
            return this.GetUInt32ViewState(name, 0);
        }

        /// <summary>
        /// Retrieves a uint member from the view state
        /// </summary>
        /// <param name="name">The name of the view state item to get.</param>
        /// <param name="defaultValue">The default value to use if the item doesn't exist in view state.</param>
        /// <returns>The value of the view state item, defaultValue if not exists.</returns>
        public uint GetUInt32ViewState(string name, uint defaultValue)
        {
            // Unboxing needs an exact uint; a stored int throws InvalidCastException even when the
            // value is non-negative.
            return this.GetViewStateValue<uint>(name, defaultValue);
        }

        /// <summary>
        /// Assigns a uint value to the control view state.
        /// </summary>
        /// <param name="name">The name of the view state member to set.</param>
        /// <param name="value">The value to assign the view state member.</param>
        public void SetUInt32ViewState(string name, uint value)
        {
            this.SetViewStateValue<uint>(name, value);
        }

        #endregion

        #region [ Access for string ]

        /// <summary>
        /// Retrieves a string member from the view state
        /// </summary>
        /// <param name="name">The name of the view state item to get.</param>
        /// <returns>The value of the view state item, null if not exists.</returns>
        public string GetStringViewState(string name)
        {
            // A missing entry reads as null.
            return this.GetStringViewState(name, null);
        }

        /// <summary>
        /// Retrieves a string member from the view state
        /// </summary>
        /// <param name="name">The name of the view state item to get.</param>
        /// <param name="defaultValue">The default value to use if the item doesn't exist in view state.</param>
        /// <returns>The value of the view state item, defaultValue if not exists.</returns>
        public string GetStringViewState(string name, string defaultValue)
        {
            // A value stored as another type throws InvalidCastException rather than being
            // converted with ToString.
            return this.GetViewStateValue<string>(name, defaultValue);
        }

        /// <summary>
        /// Assigns a string value to the control view state.
        /// </summary>
        /// <param name="name">The name of the view state member to set.</param>
        /// <param name="value">The value to assign the view state member.</param>
        public void SetStringViewState(string name, string value)
        {
            this.SetViewStateValue<string>(name, value);
        }

        #endregion

        #region [ Access for Guid ]

        /// <summary>
        /// Retrieves a Guid member from the view state.
        /// </summary>
        /// <param name="name">The name of the view state item to get.</param>
        /// <returns>The value of the view state item, Guid.Empty if not exists.</returns>
        public Guid GetGuidViewState(string name)
        {
            // A missing entry reads as Guid.Empty.
            return this.GetGuidViewState(name, Guid.Empty);
        }

        /// <summary>
        /// Retrieves a Guid member from the view state.
        /// </summary>
        /// <param name="name">The name of the view state item to get.</param>
        /// <param name="defaultValue">The default value to use if the item doesn't exist in view state.</param>
        /// <returns>The value of the view state item, defaultValue if not exists.</returns>
        public Guid GetGuidViewState(string name, Guid defaultValue)
        {
            // as byte[] gives null both for a missing entry and for a value of another type, so
            // both cases return the default instead of throwing.
            byte[] data = _viewState[name] as byte[];

            if (data == null)
            {
                return defaultValue;
            }

            // Guid's byte-array constructor throws ArgumentException unless the array holds
            // exactly 16 bytes.
            return new Guid(data);
        }

        /// <summary>
        /// Assigns a Guid value to the control view state.
        /// </summary>
        /// <param name="name">The name of the view state member to set.</param>
        /// <param name="value">The value to assign the view state member.</param>
        public void SetGuidViewState(string name, Guid value)
        {
            // Stored as the 16-byte array from ToByteArray. Reading this name through
            // GetViewStateValue<Guid> would throw, because the entry holds an array.
            _viewState[name] = value.ToByteArray();
        }

        #endregion

        #region [ Access for generic type ]

        /// <summary>
        /// Retrieves a member of the specified type from the view state
        /// </summary>
        /// <param name="name">The name of the view state member to get.</param>
        /// <param name="defaultValue">The default value to use if the item doesn't exist in view state.</param>
        /// <returns>The value of the view state item, defaultValue if not exists.</returns>
        public T GetViewStateValue<T>(string name, T defaultValue)
        {
            // A missing entry, or one stored as null, reads as defaultValue.
            object data = _viewState[name];

            if (data == null)
            {
                return defaultValue;
            }

            // A plain cast, not a conversion: a boxed value type must match exactly when unboxed,
            // e.g. an int stored and then read as long throws InvalidCastException.
            return (T)data;
        }

        /// <summary>
        /// Assigns a T item to the control view state.
        /// </summary>
        /// <param name="name">The name of the view state item to set.</param>
        /// <param name="value">The value of the view state item to assign.</param>
        public void SetViewStateValue<T>(string name, T value)
        {
            // Overwrites any existing entry under the same name, whatever its earlier type.
            _viewState[name] = value;
        }

        #endregion

        #region [ Delete an item from view state ]

        /// <summary>
        /// Deletes an item from view state.
        /// </summary>
        /// <param name="name">The ViewState item to delete.</param>
        public void ClearViewStateValue(string name)
        {
            // After removal, every getter returns its default for this name.
            _viewState.Remove(name);
        }

        #endregion
    }
}
