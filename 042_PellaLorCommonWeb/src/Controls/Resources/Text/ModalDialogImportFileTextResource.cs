/*
 * Holds the default English texts of the file import dialog and looks them up by language. Each
 * text id is an index into TEXT, and GetText and GetMultipleEntryText pass that default together
 * with the section name to TextResource, which supplies the translation. The alias constants give
 * the same ids under other names, so they all reach the same entries.
 */
using System;

using PellaLor.Common.Resources.Text;

namespace PellaLor.Common.Web.Controls.Resources.Text
{
    internal static class ModalDialogImportFileTextResource
    {
        internal const string TEXT_SECTION = "CommonModalDialogImportFile";
		
        internal const int TextIDImportFile = 0;
        internal const int TextIDTypeOfSeparator = 1;
        internal const int TextIDSeparatorChoices = 2;
        internal const int TextIDTypeOfImport = 3;
        internal const int TextIDAppendToExistingList = 4;
        internal const int TextIDOverwriteExistingList = 5;
        internal const int TextIDSelectAFileToImport = 6;
        internal const int TextIDPleaseSelectAFileToImport = 7;
        internal const int TextIDFileIsEmptyFaildToImport = 8; 

        // The names the import dialog of the common web controls gives the same texts (by the part of the dialog they fill).
        internal const int COMMON_BUTTON_IMPORT = TextIDImportFile;
        internal const int IMPORT_SEPARATOR_HEADER = TextIDTypeOfSeparator;
        internal const int IMPORT_SEPARATOR = TextIDSeparatorChoices;
        internal const int IMPORT_OVERWRITE_HEADER = TextIDTypeOfImport;
        internal const int IMPORT_OVERWRITE_OPTIONS = TextIDAppendToExistingList;
        internal const int IMPORT_OVERWRITE_DESTRUCTIVE_OPTIONS = TextIDOverwriteExistingList;
        internal const int IMPORT_LOCATION = TextIDSelectAFileToImport;
        internal const int IMPORT_INDPUT_FAIL = TextIDPleaseSelectAFileToImport;
        internal const int IMPORT_EMPTY_FILE = TextIDFileIsEmptyFaildToImport;

        /// <summary>
        /// The same numbers under the names the TinyMCE image upload dialog uses.
        /// </summary>
        internal static class EnumText
        {
            /// <summary>
            /// These nested aliases map only two ids, 0 and 7.
            /// </summary>
            internal const int ImportFile = TextIDImportFile;
            internal const int NoFileSelected = TextIDPleaseSelectAFileToImport;
        }
 
        /// <summary>
        /// Order must match the ids: entry n is the default for id n, e.g. id 7
        /// (IMPORT_INDPUT_FAIL) yields "Please select a file to import".
        /// </summary>
        internal static readonly string[] TEXT = new string[]
        {
            "Import file",                                  // 0
            "Type of separator",                            // 1
            "Newline (CRLF), Semicolon, Comma",             // 2
            "Type of import",                               // 3
            "Append to existing list",                      // 4
            "Overwrite existing list",                      // 5
            "Select a file to import",                      // 6
            "Please select a file to import",               // 7
            "File is empty - failed to import",             // 8
        };
    	   
        /// <summary>
        /// An id outside 0 to 8 throws IndexOutOfRangeException while reading TEXT, before
        /// TextResource is called.
        /// </summary>
        internal static string GetText(int languageID, int textID)
        {
            return TextResource.GetText(languageID, TEXT_SECTION, textID, TEXT[textID]);
        }
        
        /// <summary>
        /// Same lookup as GetText, but for entries that TextResource returns as several strings.
        /// </summary>
        internal static string[] GetMultipleEntryText(int languageID, int textID)
        {
            return TextResource.GetMultipleEntryText(languageID, TEXT_SECTION, textID, TEXT[textID]);
        }
    }
}
