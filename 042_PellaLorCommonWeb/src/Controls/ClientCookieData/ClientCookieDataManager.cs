using System;
using System.Collections.Generic;
using PellaLor.Common.Datatypes;
using PellaLor.Common.IO.Serialization.JSON;
using System.Text;
using System.Web;
using System.Globalization;

namespace PellaLor.Common.Web.Controls.ClientCookieData {
	/// <summary>
	/// Encapsulating access the cookie storage.
	/// </summary>
	public sealed class ClientCookieDataManager {
		/// <summary>
		/// The cookie name of the non-persistent data
		/// </summary>
		public static readonly string CLIENT_DATA_COOKIE_NAME = InitializeSessionCookieName();

		/// <summary>
		/// The cookie name of the persistent data
		/// </summary>
		public static readonly string CLIENT_PERSISTENT_DATA_COOKIE_NAME = InitializePersistentCookieName();

		/// <summary>
		/// Trough the HttpContext instance one can access the HttpRequest and HttpResponse.
		/// </summary>
		private readonly HttpContext _context;

		/// <summary>
		/// Contains valies stored in the session.
		/// </summary>
		private readonly Dictionary<String, String> _sessionMap;

		/// <summary>
		/// Contains values stored from a for longer period context.
		/// </summary>
		private readonly Dictionary<String, String> _persisitentMap;

		/// <summary>
		/// Initializes a new instance of the <see cref="ClientCookieDataManager"/> class.
		/// </summary>
		/// <param name="context">The HttpContext instance to access request and response.</param>
		public ClientCookieDataManager(HttpContext context) {
			// Both maps are filled from the request cookies once, here; later writes change only
			// these maps and the response cookies, so reads in the same request see the new
			// values.
			_context = context;
			_sessionMap = GetCookieData(context.Request, CLIENT_DATA_COOKIE_NAME);
			_persisitentMap = GetCookieData(context.Request, CLIENT_PERSISTENT_DATA_COOKIE_NAME);
		}

		///<summary>
		///Clears the session part data only.
		///</summary>
		public void ClearSession() {
			// Skipping an empty map avoids adding an expiring session cookie to the response when
			// nothing was stored.
			if (_sessionMap.Count != 0) {
				_sessionMap.Clear();
				WriteCookie(false);
			}
		}

		/// <summary>
		/// Removes the serializable data.
		/// </summary>
		/// <typeparam name="T">The type of the object.</typeparam>
		/// <param name="value">The value.</param>
		public void RemoveSerializableData<T>(T value) where T : IClientCookieSerializableData, new() {
			if (value != null) {
				value.Remove(this);
			}
		}

		/// <summary>
		/// Gets the serializable data.
		/// </summary>
		/// <typeparam name="T">The type of the object.</typeparam>
		/// <param name="defaultValue">The default value.</param>
		/// <returns>If the object could not be deserialized, the default value is returned.</returns>
		public T GetSerializableData<T>(T defaultValue = default(T)) where T : IClientCookieSerializableData, new() {
			// The instance decides for itself whether the stored keys form a valid object; a false
			// result returns the caller's default, which is null for reference types unless given.
			var instance = new T();

			return instance.TryDeserialize(this) ? instance : defaultValue;
		}

		/// <summary>
		/// Tries the get the serializable data.
		/// </summary>
		/// <typeparam name="T">The type of the object.</typeparam>
		/// <param name="value">The object to receive the deserialized values.</param>
		/// <returns>If successfully deserialized the result is true.</returns>
		public bool TryGetSerializableData<T>(out T value) where T : IClientCookieSerializableData, new() {
			value = new T();

			if (value.TryDeserialize(this)) {
				return true;
			}

			// The partly filled instance is dropped so callers never see half-read data on
			// failure.
			value = default(T);
			return false;
		}

		/// <summary>
		/// Gets the string.
		/// </summary>
		/// <param name="key">The key.</param>
		/// <param name="defaultValue">The default value.</param>
		/// <returns>Null or the received value.</returns>
		public String GetString(String key, String defaultValue = null, TriState persistent = TriState.UseDefault) {
			String value;
			return TryGetString(key, out value, persistent) ? value : defaultValue;
		}

		/// <summary>
		/// Tries the get string.
		/// </summary>
		/// <param name="key">The key.</param>
		/// <param name="value">The value.</param>
		/// <returns>if a value is available, the result is true.</returns>
		public bool TryGetString(String key, out String value, TriState persistent = TriState.UseDefault) {
			switch (persistent) {
				case TriState.UseDefault:
					// The session map wins over the persistent one when a key exists in both.
					return _sessionMap.TryGetValue(key, out value) ||
						_persisitentMap.TryGetValue(key, out value);
				case TriState.False:
					return _sessionMap.TryGetValue(key, out value);
				case TriState.True:
					return _persisitentMap.TryGetValue(key, out value);
			}

			// Reached only for a TriState value outside the three handled cases.
			value = null;
			return false;
		}

		/// <summary>
		/// Gets the GUID.
		/// </summary>
		/// <param name="key">The key.</param>
		/// <returns>The value for the given key or a empty GUID.</returns>
		public Guid GetGuid(String key, TriState persistent = TriState.UseDefault) {
			return GetGuid(key, Guid.Empty, persistent);
		}

		/// <summary>
		/// Gets the GUID.
		/// </summary>
		/// <param name="key">The key.</param>
		/// <param name="defaultValue">The default value.</param>
		/// <returns>Tha value for the key or the given default value.</returns>
		public Guid GetGuid(String key, Guid defaultValue, TriState persistent = TriState.UseDefault) {
			Guid value;
			return (TryGetGuid(key, out value, persistent)) ? value : defaultValue;
		}

		/// <summary>
		/// Tries the get GUID.
		/// </summary>
		/// <param name="key">The key to be retrieved.</param>
		/// <param name="guid">The GUID output parameter.</param>
		/// <returns>if a valid GUID exists under the given key, the result is true.</returns>
		public bool TryGetGuid(String key, out Guid guid, TriState persistent = TriState.UseDefault) {
			String value;
			if (TryGetString(key, out value, persistent)) {
				// Values are stored as Base64 of the 16 GUID bytes, as WriteGuid writes them; a
				// value that is not valid Base64 or not 16 bytes throws here instead of returning
				// false.
				guid = new Guid(Convert.FromBase64String(value));
				return true;
			}

			guid = Guid.Empty;
			return false;
		}

		/// <summary>
		/// Gets the date time.
		/// </summary>
		/// <param name="key">The key.</param>
		/// <param name="persistent">If set to <c>true</c> [persistent].</param>
		/// <returns>The value of the represented as date or DateTime.MinValue if no value found for the given key.</returns>
		public DateTime GetDateTime(String key, TriState persistent = TriState.UseDefault) {
			return GetDateTime(key, DateTime.MinValue, persistent);
		}

		/// <summary>
		/// Gets the date time.
		/// </summary>
		/// <param name="key">The key.</param>
		/// <param name="defaultValue">The default value.</param>
		/// <param name="persistent">If set to <c>true</c> [persistent].</param>
		/// <returns>The value of the represented as date or the given default value if no value found for the given key.</returns>
		public DateTime GetDateTime(String key, DateTime defaultValue, TriState persistent = TriState.UseDefault) {
			DateTime value;
			return TryGetDateTime(key, out value, persistent) ? value : defaultValue;
		}

		/// <summary>
		/// Tries the get date time.
		/// </summary>
		/// <param name="key">The key.</param>
		/// <param name="value">The value.</param>
		/// <param name="persistent">If set to <c>true</c> [persistent].</param>
		/// <returns>True if the value is available; otherwise False.</returns>
		public bool TryGetDateTime(String key, out DateTime value, TriState persistent = TriState.UseDefault) {
			Int64 dateValue;
			if (TryGetInt64(key, out dateValue, persistent)) {
				// The stored number is a UTC file time, as written by WriteDateTime, so the result
				// has DateTimeKind.Utc.
				value = DateTime.FromFileTimeUtc(dateValue);
				return true;
			}

			value = DateTime.MinValue;
			return false;
		}

		/// <summary>
		/// Gets the int64.
		/// </summary>
		/// <param name="key">The key.</param>
		/// <param name="defaultValue">The default value.</param>
		/// <param name="persistent">If set to <c>true</c> [persistent].</param>
		/// <returns>The decoded value or if nothing found, the default value.</returns>
		public Int64 GetInt64(String key, Int64 defaultValue = Int64.MinValue, TriState persistent = TriState.UseDefault) {
			Int64 value;
			return TryGetInt64(key, out value, persistent) ? value : defaultValue;
		}

		/// <summary>
		/// Tries the get int64.
		/// </summary>
		/// <param name="key">The key.</param>
		/// <param name="value">The value.</param>
		/// <param name="persistent">If set to <c>true</c> [persistent].</param>
		/// <returns>True if the value is available; otherwise False.</returns>
		public bool TryGetInt64(String key, out Int64 value, TriState persistent = TriState.UseDefault) {
			String strValue;
			if (TryGetString(key, out strValue, persistent)) {
				// A stored text that is not a number throws a FormatException or OverflowException
				// rather than returning false.
				value = Convert.ToInt64(strValue);
				return true;
			}

			// Int64.MinValue matches the default of GetInt64, so a missing key and the default
			// look alike.
			value = Int64.MinValue;
			return false;
		}

		/// <summary>
		/// Gets the int32.
		/// </summary>
		/// <param name="key">The key.</param>
		/// <param name="defaultValue">The default value.</param>
		/// <param name="persistent">If set to <c>true</c> [persistent].</param>
		/// <returns>The decoded value or if nothing found, the default value.</returns>
		public Int32 GetInt32(String key, Int32 defaultValue = Int32.MinValue, TriState persistent = TriState.UseDefault) {
			Int32 value;
			return TryGetInt32(key, out value, persistent) ? value : defaultValue;
		}

		/// <summary>
		/// Tries the get int32.
		/// </summary>
		/// <param name="key">The key.</param>
		/// <param name="value">The value.</param>
		/// <param name="persistent">If set to <c>true</c> [persistent].</param>
		/// <returns>True if the value is available; otherwise False.</returns>
		public bool TryGetInt32(String key, out Int32 value, TriState persistent = TriState.UseDefault) {
			String strValue;
			if (TryGetString(key, out strValue, persistent)) {
				value = Convert.ToInt32(strValue);
				return true;
			}

			value = Int32.MinValue;
			return false;
		}

		/// <summary>
		/// Gets the boolean.
		/// </summary>
		/// <param name="key">The key.</param>
		/// <param name="defaultValue">The default value.</param>
		/// <param name="persistent">If set to <c>true</c> [persistent].</param>
		/// <returns>The decoded value or if nothing found, the default value.</returns>
		public Boolean GetBoolean(String key, Boolean defaultValue = false, TriState persistent = TriState.UseDefault) {
			Boolean value;
			return TryGetBoolean(key, out value, persistent) ? value : defaultValue;
		}

		/// <summary>
		/// Tries the get boolean.
		/// </summary>
		/// <param name="key">The key.</param>
		/// <param name="value">The value.</param>
		/// <param name="persistent">If set to <c>true</c> [persistent].</param>
		/// <returns>True if the value is available; otherwise False.</returns>
		public bool TryGetBoolean(String key, out Boolean value, TriState persistent = TriState.UseDefault) {
			Int32 intValue;
			if (TryGetInt32(key, out intValue, persistent)) {
				// Only 1 counts as true; any other stored number reads as false but still returns
				// true as present.
				value = (intValue == 1);
				return true;
			}

			value = false;
			return false;
		}

		/// <summary>
		/// Writes the serializable data
		/// </summary>
		/// <typeparam name="T">The type parameter</typeparam>
		/// <param name="data">The data object</param>
		public void WriteSerializableData<T>(T data) where T : IClientCookieSerializableData, new() {
			data.Serialize(this);
		}

		/// <summary>
		/// Writes the string.
		/// </summary>
		/// <param name="key">The key.</param>
		/// <param name="value">The value.</param>
		/// <param name="persistent">if set to <c>true</c> the value is persisted beyond the actual session.</param>
		/// <remarks>If a value was plased as session and most now first as partly persisent, it is updated in the field as partly persisted one.</remarks>
		public void WriteString(String key, String value, Boolean persistent = false) {
			// A null value removes the key from both maps instead of storing it.
			if (value != null) {
				String currentValue;
				if (persistent) {
					// A key must live in one map only, so moving it to persistent removes the
					// session copy first.
					if (_sessionMap.TryGetValue(key, out currentValue)) {
						RemoveValue(key, false);
					}

					if (_persisitentMap.TryGetValue(key, out currentValue)) {
						// The cookie is rewritten only when the value actually changes, to avoid
						// resending it on every call.
						if (currentValue != value) {
							_persisitentMap[key] = value;
							WriteCookie(true);
						}
					} else {
						_persisitentMap.Add(key, value);
						WriteCookie(true);
					}
				} else {
					// A key already persistent stays persistent even when written with persistent
					// false; only its value is updated.
					if (_persisitentMap.TryGetValue(key, out currentValue)) {
						if (currentValue != value) {
							if (_sessionMap.ContainsKey(key)) {
								RemoveValue(key, false);
							}

							_persisitentMap[key] = value;
							WriteCookie(true);
						}
					} else if (_sessionMap.TryGetValue(key, out currentValue)) {
						if (currentValue != value) {
							_sessionMap[key] = value;
							WriteCookie(false);
						}
					} else {
						_sessionMap.Add(key, value);
						WriteCookie(false);
					}
				}
			} else {
				RemoveValue(key);
			}
		}

		/// <summary>
		/// Writes the date time
		/// </summary>
		/// <param name="key">The key.</param>
		/// <param name="value">The value.</param>
		/// <param name="persistent">if set to <c>true</c> the value is persisted beyond the actual session.</param>
		/// <remarks>If a value was placed as session and most now first as partly persisent, it is updated in the field as partly persisted one.</remarks>
		public void WriteDateTime(String key, DateTime value, Boolean persistent = false) {
			// Example: 1601-01-01 UTC is stored as "0"; each unit is 100 ns since then. Values
			// before 1601 throw.
			WriteInt64(key, value.ToFileTimeUtc(), persistent);
		}

		/// <summary>
		/// Writes the int64.
		/// </summary>
		/// <param name="key">The key.</param>
		/// <param name="value">The value.</param>
		/// <param name="persistent">if set to <c>true</c> the value is persisted beyond the actual session.</param>
		/// <remarks>If a value was placed as session and most now first as partly persisent, it is updated in the field as partly persisted one.</remarks>
		public void WriteInt64(String key, Int64 value, Boolean persistent = false) {
			WriteString(key, value.ToString(CultureInfo.InvariantCulture), persistent);
		}

		/// <summary>
		/// Writes the int.
		/// </summary>
		/// <param name="key">The key.</param>
		/// <param name="value">The value.</param>
		/// <param name="persisistent">if set to <c>true</c> [persisistent].</param>
		/// <remarks>If a value was placed as session and most now first as partly persisent, it is updated in the field as partly persisted one.</remarks>
		public void WriteInt32(String key, Int32 value, Boolean persisistent = false) {
			WriteString(key, value.ToString(CultureInfo.InvariantCulture), persisistent);
		}

		/// <summary>
		/// Writes the boolean.
		/// </summary>
		/// <param name="key">The key.</param>
		/// <param name="value">if set to <c>true</c> [value].</param>
		/// <param name="persistent">if set to <c>true</c> the value is persisted beyond the actual session.</param>
		/// <remarks>If a value was placed as session and most now first as partly persisent, it is updated in the field as partly persisted one.</remarks>
		public void WriteBoolean(String key, Boolean value, Boolean persisistent = false) {
			// False is never stored; it removes the key from both maps, so a read of it falls back
			// to the default of false.
			if (value) {
				WriteInt32(key, 1, persisistent);
			} else {
				RemoveValue(key);
			}
		}

		/// <summary>
		/// Writes the GUID.
		/// </summary>
		/// <param name="key">The key.</param>
		/// <param name="value">The value.</param>
		/// <param name="persistent">if set to <c>true</c> the value is persisted beyond the actual session.</param>
		/// <remarks>If a value was placed as session and most now first as partly persisent, it is updated in the field as partly persisted one.</remarks>
		public void WriteGuid(String key, Guid value, Boolean persistent = false) {
			// Guid.Empty is never stored; it removes the key, and reading a missing key yields
			// Guid.Empty again.
			if (value != Guid.Empty) {
				String encodedValue = Convert.ToBase64String(value.ToByteArray());
				WriteString(key, encodedValue, persistent);
			} else {
				RemoveValue(key);
			}
		}

		/// <summary>
		/// Removes the value.
		/// </summary>
		/// <param name="key">The key.</param>
		/// <remarks>removes a value from both storages.</remarks>
		public void RemoveValue(String key) {
			RemoveValue(key, false);
			RemoveValue(key, true);
		}

		/// <summary>
		/// Removes the value.
		/// </summary>
		/// <param name="key">The key.</param>
		/// <param name="persistent">if set to <c>true</c> [persistent].</param>
		public void RemoveValue(String key, Boolean persistent) {
			if (persistent) {
				// The cookie is rewritten only when a key was really removed.
				if (_persisitentMap.Remove(key)) {
					WriteCookie(true);
				}
			} else {
				if (_sessionMap.Remove(key)) {
					WriteCookie(false);
				}
			}
		}

		/// <summary>
		/// Gets the data map.
		/// </summary>
		/// <param name="persistent">if set to <c>true</c> [persistent].</param>
		/// <returns>the selected dataMap</returns>
		private Dictionary<String, String> GetDataMap(Boolean persistent) {
			return (persistent) ? _persisitentMap : _sessionMap;
		}

		/// <summary>
		/// Writes the cookie.
		/// </summary>
		/// <param name="persistent">if set to <c>true</c> [persistent].</param>
		private void WriteCookie(Boolean persistent) {
			Dictionary<String, String> map = GetDataMap(persistent);
			String cookieName = (persistent) ? CLIENT_PERSISTENT_DATA_COOKIE_NAME : CLIENT_DATA_COOKIE_NAME;
			// Reuses a cookie already added to this response so several writes in one request end
			// in one cookie.
			HttpCookie cookie = _context.Response.Cookies[cookieName];
			var mapHasEntries = (map.Count != 0);

			// No new cookie is created just to delete data that had no cookie in this response.
			if ((cookie == null) && mapHasEntries) {
				cookie = new HttpCookie(cookieName);
				_context.Response.Cookies.Add(cookie);
			}


			if (cookie != null) {
				if (mapHasEntries) {
					// The map is JSON-serialized, turned to ASCII bytes and Base64-encoded so the
					// cookie value holds no separators; non-ASCII characters do not survive the
					// ASCII step.
					String value = Convert.ToBase64String(Encoding.ASCII.GetBytes(JSONSerializerConfiguration.Serialize(map, true, 2057)));
					cookie.Value = value;

					// Each persistent write extends the expiry to 30 days from now; the session
					// cookie has no expiry and ends with the browser session.
					if (persistent) {
						cookie.Expires = DateTime.Now.AddDays(30.0);
					}
				} else {
					// Set cookie to expire because no value is available.
					cookie.Expires = DateTime.Now.AddDays(-1.0);
				}
			}
		}

		/// <summary>
		/// Gets the cookie data.
		/// </summary>
		/// <param name="request">The request.</param>
		/// <param name="cookieName">Name of the cookie.</param>
		/// <returns>A dictionary with the receiving cookie data</returns>
		private static Dictionary<String, String> GetCookieData(HttpRequest request, String cookieName) {
			HttpCookie cookie = request.Cookies[cookieName];
			if (cookie != null) {
				String value = cookie.Value;
				if (!String.IsNullOrEmpty(value)) {
					// Reverses WriteCookie: URL-decode, then Base64, then ASCII, then JSON.
					// Malformed values throw instead of giving an empty map.
					value = Encoding.ASCII.GetString(Convert.FromBase64String(HttpUtility.UrlDecode(value).Replace(' ', '+')));
					return JSONSerializerConfiguration.Deserialize<Dictionary<String, String>>(value, true);
				}
			}

			// A missing or empty cookie yields an empty map, so lookups simply fail.
			return new Dictionary<String, String>();
		}

		/// <summary>
		/// Initializes the session cookie name.
		/// </summary>
		/// <returns></returns>
		private static String InitializeSessionCookieName() {
			// Cookie names derive from the product short name, so different products do not share
			// cookies; "da" for session and "dap" for persistent must stay distinct.
			return WhitelabelConfiguration.ProductShortName + "da";
		}

		/// <summary>
		/// Initializes the persistent cookie name.
		/// </summary>
		/// <returns></returns>
		private static String InitializePersistentCookieName() {
			return WhitelabelConfiguration.ProductShortName + "dap";
		}
	}
}
