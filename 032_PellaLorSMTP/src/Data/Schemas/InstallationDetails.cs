/*
 * Nested event-argument classes for row changes in the InstallationDetails DataSet.
 * UserDirectoryRowChangeEvent pairs a UserDirectoryRow with the DataRowAction that happened to it.
 * The constructor fixes both values and the class exposes them only through read-only properties,
 * so a handler cannot swap them. PluginMailSinkRowChangeEvent declares no members here. Warning
 * 1591, about public members lacking XML comments, is switched off for the file and restored at
 * its end.
 */
#pragma warning disable 1591

namespace PellaLor.SMTP.Data.Schemas {
    public partial class InstallationDetails : global::System.Data.DataSet {
        
        /// <summary>
        ///Row event argument class
        ///</summary>
        public partial class PluginMailSinkRowChangeEvent : global::System.EventArgs {
        }
        
        /// <summary>
        ///Row event argument class
        ///</summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
        public class UserDirectoryRowChangeEvent : global::System.EventArgs {
            
            /// <summary>
            /// The row the change concerns; the constructor sets it once and Row hands it back
            /// unchanged.
            /// </summary>
            private UserDirectoryRow eventRow;
            
            private global::System.Data.DataRowAction eventAction;

            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
            [global::System.Diagnostics.DebuggerNonUserCode()]
            public UserDirectoryRowChangeEvent(UserDirectoryRow row, global::System.Data.DataRowAction action) {
                // Both values are stored as given with no null check, so a null row only shows up
                // when a handler reads Row.
                this.eventRow = row;
                this.eventAction = action;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCode()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
            public UserDirectoryRow Row {
                get {
                    return this.eventRow;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCode()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
            public global::System.Data.DataRowAction Action {
                get {
                    return this.eventAction;
                }
            }
        }
    }
}

#pragma warning restore 1591
