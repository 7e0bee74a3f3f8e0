using System;
using System.Collections;
using System.Collections.Specialized;
using System.Text;
using System.Web.UI.WebControls;


using PellaLor.Enterprise.Resources;
using PellaLor.Common.Resources;

namespace PellaLor.Enterprise.Web.Text
{
    /// <summary>
    /// Static store of translated texts shared by every caller. Keys have the form
    /// "lcid$section$id", for example "1031$Login$3". Texts are loaded once per process and are
    /// never reloaded.
    /// </summary>
    public class TextResourceBase
    {

        #region Declarations

        /// <summary>
        /// path of the resourcefiles. Default path is:
        /// <example>
        /// <code>
        /// PellaLor.Enterprise.Resources.Web.Text_xx.txt
        /// </code>
        /// </example>
        /// </summary>
        protected static string _resourcePath = "PellaLor.Enterprise.Resources.Web.";

        /// <summary>
        /// boolean for testing if the resources are already initialized
        /// </summary>
        protected static bool _initialized = false;

        /// <summary>
        /// containing the text
        /// </summary>
        protected static StringDictionary _text = new StringDictionary();

        /// <summary>
        /// containing the available languageIDs
        /// </summary>
        public static readonly int[] AVAILABLE_LANGUAGES;

        /// <summary>
        /// containing the available languageNames
        /// </summary>
        public static readonly string[] AVAILABLE_LANGUAGENAMES;

        /// <summary>
        /// containing the available languageISOCodes (TwoLetterISO)
        /// </summary>
        public static readonly string[] AVAILABLE_ISOLANGUAGES;


        /// <summary>
        /// array filled with the currently available languages, 
        /// referenced by their localeIDs
        /// <remarks>
        /// Each time a new translation is added to the /lib/Web/Text/*.txt files, 
        /// the language has to be added here.
        /// The new localeID has also to be added to the AVAILABLE_LANGUAGES[] constant or 
        /// default language is used. The ISOLanguageName also has to be set.
        /// </remarks>
        /// </summary>	 
        static TextResourceBase()
        {
            // Each row is lcid, lowercase name, lowercase ISO code. The lookup methods compare
            // against lowercased input, so new names and codes must be lowercase. The row order
            // sets the order in which resource files are loaded.
            object[,] languageData = {
                 // lcid, 		Name,				ISO
           		{2057,			"english",			"en" 				},
                {1031,			"german",			"de"				},
				{1043,			"dutch",			"nl"				},
				{1030,			"danish",			"da"				},
				{ 3082,			"spanish",			"es" 				},
				{ 1036,			"french",			"fr"				},
				{ 1032,			"greek",			"el"				},
				{ 1040,			"italian",			"it"				},
				{ 1053,			"swedish",			"sv"				},
				{ 1041,			"japanese",			"ja"				},
				{ 1045,			"polish",			"pl"				},
				{ 1029,			"czech",			"cs"				},
				{ 1035,			"finnish",			"fi"				},
				{ 2052,			"simplified chinese",		"zh"			},
				{ 1028,			"traditional chinese",		"tw"				},
				{ 1049,			"russian",			"ru"				},
				{ 1044,			"norwegian",			"no"				}
				};

            // The three public arrays are parallel: index i in each one describes the same
            // language.
            int count = languageData.GetLength(0);
            AVAILABLE_LANGUAGES = new int[count];
            AVAILABLE_LANGUAGENAMES = new string[count];
            AVAILABLE_ISOLANGUAGES = new string[count];

            // Convert to language arrays (possible values for supported languages)
            for (int i = 0; i != count; i++)
            {
                AVAILABLE_LANGUAGES[i] = Convert.ToInt32(languageData[i, 0]);
                AVAILABLE_LANGUAGENAMES[i] = Convert.ToString(languageData[i, 1]);
                AVAILABLE_ISOLANGUAGES[i] = Convert.ToString(languageData[i, 2]);
            }
        }
        #endregion

        #region Properties
        /// <summary>
        /// This setter only has an effect before the first load. After _initialized is set,
        /// changing the path is ignored.
        /// </summary>
        public static string ResourcePath
        {
            set
            {
                _resourcePath = value;
            }
        }


        /// <summary>
        /// Must match a row in languageData. The name and ISO lookups recurse with this value, so
        /// an unlisted default would recurse forever.
        /// </summary>
        public static int DEFAULT_LANGUAGE
        {
            get
            {
                return 2057;
            }
        }
        #endregion

        protected TextResourceBase()
        {
        }

        #region Language converters
        /// <summary>
        /// Returns localeID for the languageName string
        /// </summary>
        /// <param name="twoLetterISOLanguageName">
        /// string containing the ISOName of the language
        /// </param>
        /// <returns>
        /// returns the localeID for the languename string or
        /// default language if the language wasn't found.
        /// </returns>
        public static int GetLanguageID(string twoLetterISOLanguageName)
        {
            // Convert to lowercase
            twoLetterISOLanguageName = twoLetterISOLanguageName.ToLower();
            // The argument must not be null, because ToLower above throws on null. "DE" matches
            // "de", but "de-DE" falls back to the default.
            for (int i = 0, count = AVAILABLE_ISOLANGUAGES.Length; i != count; i++)
            {
                if (AVAILABLE_ISOLANGUAGES[i] == twoLetterISOLanguageName)
                {
                    return AVAILABLE_LANGUAGES[i];
                }
            }
            // Unknown codes map to English rather than failing, so a bad code is invisible to the
            // caller.
            return DEFAULT_LANGUAGE;
        }

        /// <summary>
        /// Returns localeID for the languageName string
        /// </summary>
        /// <param name="languageName">string containing the name of the language</param>
        /// <returns>
        /// returns the localeID for the languename string or
        /// default language if the language wasn't found.
        /// </returns>
        public static int GetLanguageIDFromName(string languageName)
        {
            // Convert to lowercase
            languageName = languageName.ToLower();
            for (int i = 0, count = AVAILABLE_LANGUAGENAMES.Length; i != count; i++)
            {
                if (AVAILABLE_LANGUAGENAMES[i] == languageName)
                {
                    return AVAILABLE_LANGUAGES[i];
                }
            }
            return DEFAULT_LANGUAGE;
        }

        /// <summary>
        /// Returns a name for the LCID
        /// </summary>
        /// <param name="lcid">integer with the lcid</param>
        /// <returns>
        /// string with a name of the lcid or 
        /// default language if the language wasn't found.
        /// </returns>
        public static string GetLanguageNameFromID(int lcid)
        {
            for (int i = 0, count = AVAILABLE_LANGUAGES.Length; i != count; i++)
            {
                if (AVAILABLE_LANGUAGES[i] == lcid)
                {
                    return AVAILABLE_LANGUAGENAMES[i];
                }
            }
            // A single recursion step. It ends because DEFAULT_LANGUAGE is always found in the
            // table.
            return GetLanguageNameFromID(DEFAULT_LANGUAGE);
        }

        /// <summary>
        /// Returns a two letter ISO language name for the LCID
        /// </summary>
        /// <param name="lcid">integer with the lcid</param>
        /// <returns>
        /// string with a name of the lcid or 
        /// default language if the language wasn't found.
        /// </returns>
        public static string GetTwoLetterISOLanguageNameFromID(int lcid)
        {
            for (int i = 0, count = AVAILABLE_LANGUAGES.Length; i != count; i++)
            {
                if (AVAILABLE_LANGUAGES[i] == lcid)
                {
                    return AVAILABLE_ISOLANGUAGES[i];
                }
            }
            return GetTwoLetterISOLanguageNameFromID(DEFAULT_LANGUAGE);
        }
        #endregion

        #region Handling of all text objects

        /// <summary>
        /// Existing keys win, so this can only add texts and never override loaded ones. If it is
        /// called before the first load, file entries with the same key later overwrite these.
        /// </summary>
        public static void Load(StringDictionary text)
        {
            foreach (string key in text.Keys)
            {
                if (!_text.ContainsKey(key))
                {
                    _text[key] = text[key];
                }
            }
        }

        /// <summary> 
        /// Returns all texts in the TextResourceBase
        /// </summary>
        /// <returns>the text dictionary</returns>
        public static StringDictionary GetAllText()
        {
            // Returns the live shared dictionary, not a copy, so changes through it affect every
            // caller.
            return _text;
        }


        /// <summary>
        /// Exports the default language.
        /// </summary>
        public static string Save()
        {
            return Save(2057);
        }
        /// <summary>
        /// Rebuilds the file format from the dictionary for one language, so the output can be
        /// loaded again as a Text_xx.txt file.
        /// </summary>
        public static string Save(int langID)
        {
            // Make sure that everything has been loaded
            LoadLanguageResources();

            // Sections with is sorted array containing the ids and values
            Hashtable sections = new Hashtable();

            foreach (string key in _text.Keys)
            {
                // Find the segments of the key
                int start = 0;
                // Every key must contain two '$' separators with a numeric lcid and id. Keys added
                // through Load in another shape make Substring or ToInt32 throw.
                int end = key.IndexOf('$');

                // Extract LangID and validate it
                string keyLangID = key.Substring(start, end);
                if (Convert.ToInt32(keyLangID) != langID)
                {
                    continue;
                }

                // Extract section name
                start = end + 1;
                end = key.IndexOf('$', start);
                string section = key.Substring(start, end - start);

                // Extract id
                int id = Convert.ToInt32(key.Substring(end + 1)); ;

                // Items are indexed by numeric id. Gaps are filled with null and skipped on
                // output, so ids come out in ascending order.
                ArrayList items = null;

                // Get the section from the table
                if (!sections.ContainsKey(section))
                {
                    // Create section if it doesn't exist
                    sections.Add(section, items = new ArrayList());
                }
                else
                {
                    items = sections[section] as ArrayList;
                }

                // Populate the array
                for (int i = items.Count; i <= id; i++)
                {
                    items.Add(null);
                }
                // The stored text was already passed through PrepareText, so "|...|" placeholders
                // are exported as "{n}", not in their original form.
                items[id] = _text[key];
            }

            // Write out each section
            StringBuilder sb = new StringBuilder();
            // Hashtable order is unspecified, so the section order may differ between runs.
            foreach (string section in sections.Keys)
            {
                // Insert section header
                sb.AppendFormat("{0}{0}[{1}]{0}{0}", System.Environment.NewLine, section);

                ArrayList items = sections[section] as ArrayList;
                for (int id = 0; id < items.Count; id++)
                {
                    if (items[id] != null)
                    {
                        // Insert ids and value
                        sb.AppendFormat("{0}\t= {1}{2}", id, Convert.ToString(items[id]).Replace(System.Environment.NewLine, "\\n"), System.Environment.NewLine);
                    }
                }
            }

            // Interning keeps the whole export alive for the life of the process.
            return string.Intern(sb.ToString());
        }
        #endregion

        #region Common methods and functions

        /// <summary>
        /// Localizes a string, formats it in accordance with
        /// the customized directives etc.
        /// </summary>
        /// <param name="text">string with the text to localize</param>
        /// <returns>string with the localized text</returns>
        /// <remarks>
        /// This shouldn't be used outside this class.
        /// GetText is meant to be used.
        /// </remarks>
        protected static string PrepareText(string text)
        {
            // Text between a pair of '|' is dropped and replaced by "{0}", "{1}" and so on in
            // order, so it can be passed to string.Format. For example, "Hi |name|, |n| new" gives
            // "Hi {0}, {1} new". A literal "\n" outside the markers becomes a newline. An unpaired
            // '|' drops the rest of the text.
            int count = text.Length;
            StringBuilder sb = new StringBuilder(count);
            bool inari = false;
            int marker = 0;
            for (int i = 0; i < count; i++)
            {
                if (text[i] == '|')
                {
                    if (inari)
                    {
                        sb.Append('{');
                        sb.Append(Convert.ToString(marker++));
                        sb.Append('}');
                    }

                    inari = !inari;
                }
                else if (!inari)
                {
                    if (i + 1 != count && text[i] == '\\' && text[i + 1] == 'n')
                    {
                        sb.Append(System.Environment.NewLine);
                        i++;
                    }
                    else
                    {
                        sb.Append(text[i]);
                    }
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Empty or null input gives an empty array. Otherwise there is always one more part than
        /// there are separators, and a trailing separator yields a final empty string.
        /// </summary>
        protected static string[] Split(string data, string separator)
        {
            if (data == null || data.Length == 0)
            {
                return new string[0];
            }

            ArrayList parts = new ArrayList();
            int len = separator.Length;
            int startPos = 0;
            int foundPos = 0;

            while ((foundPos = data.IndexOf(separator, startPos)) != -1)
            {
                parts.Add(data.Substring(startPos, foundPos - startPos));
                startPos = foundPos + len;
            }
            parts.Add(data.Substring(startPos));

            return parts.ToArray(typeof(string)) as string[];
        }
        #endregion

        /// <summary> 
        /// Loads language resources from the resource files
        /// </summary> 
        protected static void LoadLanguageResources()
        {
            // The flag is checked again under the lock, so concurrent first calls load the files
            // only once.
            lock (typeof(TextResourceBase))
            {
                if (!_initialized)
                {
                    foreach (int lcid in AVAILABLE_LANGUAGES)
                    {
                        string resource = null;
                        // Languages without an embedded file are skipped silently, and their
                        // lookups fall back to the default text passed to GetText.
                        if (!ResourceExtractor.ExtractAssemblyResource(_resourcePath + "Text_" + lcid + ".txt", out resource))
                        {
                            continue;
                        }

                        // Only CRLF line endings are split. A file with LF-only endings becomes
                        // one long line.
                        string[] lines = Split(resource, "\r\n");
                        string section = null;

                        foreach (string line in lines)
                        {
                            string trimmedLine = line.Trim();
                            if (trimmedLine.Length == 0 || trimmedLine[0] == '#')
                            {
                                continue;
                            }

                            if (trimmedLine[0] == '[')
                            {
                                // Assumes the line ends with ']' and drops the last character
                                // whatever it is.
                                section = trimmedLine.Substring(1, trimmedLine.Length - 2);
                            }
                            else
                            {
                                // Setup trimming char array
                                char[] trimchr = new char[] { '\t', ' ' };

                                // Extract id
                                int equalsIndex = trimmedLine.IndexOf('=');
                                // Lines without '=' make Substring throw, and the load is left
                                // unfinished. Entries before the first header get an empty
                                // section.
                                string key = string.Format("{0}${1}${2}", lcid, section, trimmedLine.Substring(0, equalsIndex).Trim(trimchr));

                                // A later line with the same key overwrites an earlier one.
                                _text[string.Intern(key)] = string.Intern(PrepareText(trimmedLine.Substring(equalsIndex + 1).Trim(trimchr)));
                            }
                        }
                    }
                    _initialized = true;
                }
            }
        }

        /// <summary>
        /// Returns a single text in localized form
        /// </summary>
        /// <param name="langID">int containing the languageID</param>
        /// <param name="section">string containing the section</param>
        /// <param name="id">int containing the id of the requested value</param>
        /// <param name="text">default text</param>
        /// <returns>string containing the localized text</returns>
        public static string GetText(int langID, string section, int id, string text)
        {
            // Unlocked fast path. LoadLanguageResources checks the flag again under its lock.
            if (!_initialized)
            {
                LoadLanguageResources();
            }

            string key = string.Format("{0}${1}${2}", langID, section, id);
            // The default text goes through the same placeholder handling as file texts, so both
            // return the same format.
            return (!_text.ContainsKey(key)) ? PrepareText(text) : _text[key];
        }

        public static string[] GetMultipleEntryText(int languageID, string section, int id, string text)
        {
            return GetMultipleEntryText(languageID, section, id, text, new char[] { ',' });
        }

        /// <summary>
        /// Each entry is trimmed, so "a, b ,c" gives "a", "b", "c".
        /// </summary>
        public static string[] GetMultipleEntryText(int languageID, string section, int id, string text, char[] splitter)
        {
            string[] retStr = GetText(languageID, section, id, text).Split(splitter);

            for (int i = 0, count = retStr.Length; i != count; i++)
            {
                retStr[i] = retStr[i].Trim();
            }

            return retStr;
        }
    }
}
