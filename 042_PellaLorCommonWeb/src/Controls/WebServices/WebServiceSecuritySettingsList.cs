/*
 * Settings list that adds the shared secure word and a by-name lookup to FastSerializableList, and
 * carries the word through the same custom serialization as the entries.
 */
using System;
using System.Runtime.Serialization;
using PellaLor.Common.IO.Serialization;

namespace PellaLor.Common.Web.Controls.WebServices {
	[Serializable]
	public sealed class WebServiceSecuritySettingsList : FastSerializableList<WebServiceSecuritySettings> {        
        private string _secureWord;

		public WebServiceSecuritySettingsList() { }

        internal WebServiceSecuritySettingsList(SerializationInfo info, StreamingContext context) : base(info, context) { }

        public string SecureWord {
            get { return _secureWord; }
            // Trims its input, so a null value throws; the facade passes an empty string when the
            // file has no word.
            set { _secureWord = value.Trim(); }
        }

        public WebServiceSecuritySettings this[string name] {
            get {
                foreach (WebServiceSecuritySettings ss in this) {
                    // Linear search comparing each lowercased stored name with the argument as
                    // given, so only a lowercase argument can match; returns the first match or
                    // null.
                    if (ss.Name.ToLowerInvariant() == name) {
                        return ss;
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// Serialization errors are written to the debug output and then rethrown to the caller.
        /// </summary>
        public override void SerializeObjectData(SerializationWriter writer) {
            try {
                base.SerializeObjectData(writer);

                writer.Write(_secureWord);
            } catch (Exception ex) {
                System.Diagnostics.Debug.WriteLine(ex.Message);
                throw;
            }
        }
        public override void DeserializeObjectData(SerializationReader reader) {
            try {
                base.DeserializeObjectData(reader);
                // Read back in the order SerializeObjectData wrote it: entries first, then the
                // word.
                _secureWord = reader.ReadString();
            } catch (Exception ex) {
                System.Diagnostics.Debug.WriteLine(ex.Message);
                throw;
            }
        }
	}
}
