/*
 * Serves localized texts: a caller asks for a phrase by language, section and numeric id, and
 * passes the text to use when no translation is stored. Initialize records the installation path
 * and the language list, then returns a ResourcePathInitializer whose AddResourcePath calls append
 * folders or assembly resource prefixes to one shared list. The first lookup for a language reads
 * Language_<two-letter code>.xml from every registered source, in order, into a LanguagePhraseMap
 * keyed by SECTION$ID, with one slot per listed language. PrepareText turns |…| tokens into {0},
 * {1} placeholders or HTML tags, both for loaded texts and for fallback texts, which are cached on
 * first use. Map creation, loading and text lookups take one shared lock.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;

namespace PellaLor.Common.Resources.Text
{
    /// <summary>
    /// Static, so the language list, the source list, the installation path and the text cache are
    /// shared by every caller in the application domain.
    /// </summary>
    public static class TextResource
    {
        /// <summary>
        /// Windows locale identifiers by language and region; GetLanguageNameTranslated shows each
        /// value in decimal beside its case. Past the Spanish block the members follow no numeric
        /// order. LCID_ENGB has the same value as English_United_Kingdom, so the two can't be told
        /// apart once cast to int.
        /// </summary>
        public enum LCIDEnum
        {
            Arabic_Saudi_Arabia = 0x401,
            Bulgarian_Bulgaria = 0x402,
            Catalan_Catalan = 0x403,
            Chinese_Taiwan = 0x404,
            Czech_Czech_Republic = 0x405,
            Danish_Denmark = 0x406,
            German_Germany = 0x407,
            Greek_Greece = 0x408,
            English_United_States = 0x409,
            Finnish_Finland = 0x40B,
            French_France = 0x40C,
            Hebrew_Israel = 0x40D,
            Hungarian_Hungary = 0x40E,
            Icelandic_Iceland = 0x40F,
            Italian_Italy = 0x410,
            Japanese_Japan = 0x411,
            Korean_Korea = 0x412,
            Dutch_Netherlands = 0x413,
            Norwegian_Norway = 0x414,
            Polish_Poland = 0x415,
            Portuguese_Brazil = 0x416,
            Romanian_Romania = 0x418,
            Russian_Russia = 0x419,
            Croatian_Croatia = 0x41A,
            Slovak_Slovakia = 0x41B,
            Albanian_Albania = 0x41C,
            Swedish_Sweden = 0x41D,
            Thai_Thailand = 0x41E,
            Turkish_Turkey = 0x41F,
            Urdu_Islamic_Republic_of_Pakistan = 0x420,
            Indonesian_Indonesia = 0x421,
            Ukrainian_Ukraine = 0x422,
            Belarusian_Belarus = 0x423,
            Slovenian_Slovenia = 0x424,
            Estonian_Estonia = 0x425,
            Latvian_Latvia = 0x426,
            Lithuanian_Lithuania = 0x427,
            Persian_Iran = 0x429,
            Vietnamese_Vietnam = 0x42A,
            Armenian_Armenia = 0x42B,
            Azeri_Latin_Azerbaijan = 0x42C,
            Basque_Basque = 0x42D,
            Macedonian_Former_Yugoslav_Republic_of_Macedonia = 0x42F,
            Afrikaans_South_Africa = 0x436,
            Georgian_Georgia = 0x437,
            Faroese_Faroe_Islands = 0x438,
            Hindi_India = 0x439,
            Malay_Malaysia = 0x43E,
            Kazakh_Kazakhstan = 0x43F,
            Kyrgyz_Kyrgyzstan = 0x440,
            Kiswahili_Kenya = 0x441,
            Uzbek_Latin_Uzbekistan = 0x443,
            Tatar_Russia = 0x444,
            Punjabi_India = 0x446,
            Gujarati_India = 0x447,
            Tamil_India = 0x449,
            Telugu_India = 0x44A,
            Kannada_India = 0x44B,
            Marathi_India = 0x44E,
            Sanskrit_India = 0x44F,
            Mongolian_Cyrillic_Mongolia = 0x450,
            Galician_Galician = 0x456,
            Konkani_India = 0x457,
            Syriac_Syria = 0x45A,
            Divehi_Maldives = 0x465,
            Arabic_Iraq = 0x801,
            Chinese_Peoples_Republic_of_China = 0x804,
            German_Switzerland = 0x807,
            English_United_Kingdom = 0x809,
            /// <summary>
            /// Second name for 0x809 (2057); ENGLISH_LCID and DEFAULT_LANGUAGE are built from
            /// English_United_Kingdom, which is the same value.
            /// </summary>
            LCID_ENGB = English_United_Kingdom,
            Spanish_Mexico = 0x80A,
            French_Belgium = 0x80C,
            Italian_Switzerland = 0x810,
            Dutch_Belgium = 0x813,
            Norwegian_Nynorsk_Norway = 0x814,
            Portuguese_Portugal = 0x816,
            Serbian_Latin_Serbia = 0x81A,
            Swedish_Finland = 0x81D,
            Azeri_Cyrillic_Azerbaijan = 0x82C,
            Malay_Brunei_Darussalam = 0x83E,
            Uzbek_Cyrillic_Uzbekistan = 0x843,
            Arabic_Egypt = 0xC01,
            Chinese_Hong_Kong = 0xC04,
            German_Austria = 0xC07,
            English_Australia = 0xC09,
            Spanish_Spain = 0xC0A,
            French_Canada = 0xC0C,
            Serbian_Cyrillic_Serbia = 0xC1A,
            Arabic_Libya = 0x1001,
            Chinese_Singapore = 0x1004,
            German_Luxembourg = 0x1007,
            English_Canada = 0x1009,
            Spanish_Guatemala = 0x100A,
            French_Switzerland = 0x100C,
            Arabic_Algeria = 0x1401,
            Chinese_Macao = 0x1404,
            German_Liechtenstein = 0x1407,
            English_New_Zealand = 0x1409,
            Spanish_Costa_Rica = 0x140A,
            French_Luxembourg = 0x140C,
            Arabic_Morocco = 0x1801,
            English_Ireland = 0x1809,
            Spanish_Panama = 0x180A,
            French_Principality_of_Monaco = 0x180C,
            Arabic_Tunisia = 0x1C01,
            English_South_Africa = 0x1C09,
            Spanish_Dominican_Republic = 0x1C0A,
            Arabic_Oman = 0x2001,
            English_Jamaica = 0x2009,
            Spanish_Venezuela = 0x200A,
            Arabic_Yemen = 0x2401,
            English_Caribbean = 0x2409,
            Spanish_Colombia = 0x240A,
            Arabic_Syria = 0x2801,
            English_Belize = 0x2809,
            Spanish_Peru = 0x280A,
            Arabic_Jordan = 0x2C01,
            English_Trinidad_and_Tobago = 0x2C09,
            Spanish_Argentina = 0x2C0A,
            Arabic_Lebanon = 0x3001,
            English_Zimbabwe = 0x3009,
            Spanish_Ecuador = 0x300A,
            Arabic_Kuwait = 0x3401,
            English_Republic_of_the_Philippines = 0x3409,
            Spanish_Chile = 0x340A,
            Arabic_UAE = 0x3801,
            Spanish_Uruguay = 0x380A,
            Arabic_Bahrain = 0x3C01,
            Spanish_Paraguay = 0x3C0A,
            Arabic_Qatar = 0x4001,
            Spanish_Bolivia = 0x400A,
            Spanish_El_Salvador = 0x440A,
            Spanish_Honduras = 0x480A,
            Spanish_Nicaragua = 0x4C0A,
            Spanish_Puerto_Rico = 0x500A,
            Sami_Southern_Norway = 0x183B,
            Sami_Lule_Norway = 0x103B,
            Bosnian_Cyrillic_Bosnia_and_Herzegovina = 0x201A,
            Romansh_Switzerland = 0x417,
            Maori_New_Zealand = 0x481,
            Mohawk_Canada = 0x47C,
            Mapudungun_Chile = 0x47A,
            Irish_Ireland = 0x83C,
            Sami_Northern_Sweden = 0x83B,
            Sami_Inari_Finland = 0x243B,
            Serbian_Latin_Bosnia_and_Herzegovina = 0x181A,
            Quechua_Peru = 0xC6B,
            Luxembourgish_Luxembourg = 0x46E,
            Sesotho_sa_Leboa_South_Africa = 0x46C,
            Quechua_Bolivia = 0x46B,
            Sami_Skolt_Finland = 0x203B,
            Sami_Southern_Sweden = 0x1C3B,
            Croatian_Bosnia_and_Herzegovina = 0x101A,
            Filipino_Philippines = 0x464,
            Pashto_Afghanistan = 0x463,
            Frisian_Netherlands = 0x462,
            Nepali_Nepal = 0x461,
            Sami_Lule_Sweden = 0x143B,
            Welsh_United_Kingdom = 0x452,
            Sami_Northern_Finland = 0xC3B,
            Serbian_Cyrillic_Bosnia_and_Herzegovina = 0x1C1A,
            Quechua_Ecuador = 0x86B,
            Sami_Northern_Norway = 0x43B,
            Maltese_Malta = 0x43A,
            Bosnian_Bosnia_and_Herzegovina = 0x141A,
            Zulu_South_Africa = 0x435,
            Xhosa_South_Africa = 0x434,
            Setswana_South_Africa = 0x432,
            Inuktitut_Latin_Canada = 0x85D,
            Amharic_Ethiopia = 0x45E,
            Mongolian_Mongolian = 0x850,
            Tibetan_Bhutan = 0x851,
            Tibetan_Peoples_Republic_of_China = 0x451
        }

        /// <summary>
        /// One registered source of language files: either a folder under the installation path or
        /// a prefix for assembly resource names, with Type choosing which. LoadLanguageResource
        /// decides by comparing Type with FileResource.
        /// </summary>
        public struct TextResourceItem
        {
            public enum TextResourceTypeEnum
            {
                /// <summary>
                /// Any Type other than FileResource, this one included, makes LoadLanguageResource
                /// ask ResourceExtractor for Path + "." + the file name; for example, Path "A.B"
                /// with German gives "A.B.Language_de.xml".
                /// </summary>
                AssemblyResource = 0,
                /// <summary>
                /// Base, Direct, Server and Directory below share this value, so they compare equal
                /// to FileResource and behave exactly like it.
                /// </summary>
                FileResource = 1,
                /// <summary>
                /// The product bootstrappers register their folders under these names: common and
                /// product texts (Base), and a product's own per-partner folder (Direct, Server).
                /// All are folders under the installation path, read as file resources.
                /// </summary>
                Base = FileResource,
                Direct = FileResource,
                Server = FileResource,
                /// <summary>
                /// The SMTP edition's text folder (SMTPTextResource): a folder under the installation path.
                /// </summary>
                Directory = FileResource
            }

            public readonly TextResourceTypeEnum Type;
            /// <summary>
            /// For file sources, a folder relative to the installation path; a rooted path replaces
            /// the installation path under Path.Combine. For assembly sources, the resource name
            /// prefix.
            /// </summary>
            public readonly string Path;

            /// <summary>
            /// Nothing is checked here. A null path on a file source makes Path.Combine throw
            /// inside LoadLanguageResource, where the exception is swallowed and that source yields
            /// no texts.
            /// </summary>
            public TextResourceItem(string path, TextResourceTypeEnum type)
            {
                Type = type;
                Path = path;
            }
        }

        /// <summary>
        /// Sources in registration order. LoadLanguageResource reads them in this order, and the
        /// first text stored for a key wins, so earlier sources take precedence. Nothing removes
        /// entries, so every Initialize and AddResourcePath call appends to the list.
        /// </summary>
        private static readonly List<TextResourceItem> _resourcePathList = new List<TextResourceItem>();
        /// <summary>
        /// Guards creation of _phraseMap, the loading of a language, and each read or write of the
        /// text map inside GetInstanceText.
        /// </summary>
        private static readonly object SyncObject = new object();
        /// <summary>
        /// Built lazily on the first lookup. It is volatile so that the unlocked null check in
        /// LoadLanguageResource sees a map that is fully constructed.
        /// </summary>
        private static volatile LanguagePhraseMap _phraseMap = null;
        /// <summary>
        /// English only by default. The map takes its language count and slot order from this array
        /// when it is first built, so a list passed to Initialize after that has no effect on it.
        /// </summary>
        private static int[] _availableLanguages = new[] { ENGLISH_LCID };
        /// <summary>
        /// Set by Initialize and combined with each file source's Path. While it is null,
        /// Path.Combine throws inside the swallowed load, so file sources give no texts.
        /// </summary>
        private static string _installationPath;
        /// <summary>
        /// 2057 (0x809). It is the fallback for unknown cultures and unknown codes. When it is in
        /// the list, its texts come only from callers' fallback strings.
        /// </summary>
        private const int ENGLISH_LCID = (int)LCIDEnum.English_United_Kingdom;
        /// <summary>
        /// Public alias of ENGLISH_LCID; the phrase map puts this language first and treats it as
        /// already loaded.
        /// </summary>
        public const int DEFAULT_LANGUAGE = ENGLISH_LCID;

        /// <summary>
        /// Sets the shared installation path and, when given, the language list; optionally
        /// registers a common folder; returns the builder for further sources. Call it before the
        /// first lookup: the map is built once from the language list at that moment, and a
        /// language already loaded won't reread sources added later. The map reads
        /// availableLanguages[0] when it is built, so the list needs at least one entry.
        /// </summary>
        public static ResourcePathInitializer Initialize(
            string installationPath,
            int[] availableLanguages = null,
            string commonResourcePath = null
        )
        {
            // A null argument keeps the previous list, which is the English-only default on the
            // first call.
            if(availableLanguages != null)
                _availableLanguages = availableLanguages;

            // The builder holds no state of its own; each AddResourcePath call writes straight
            // into the shared list.
            var p = new ResourcePathInitializer();
            // A null or empty common path registers nothing. Otherwise it becomes a file source
            // ahead of those chained on the returned builder, but after any registered by an
            // earlier Initialize.
            if(!string.IsNullOrEmpty(commonResourcePath))
                p.AddResourcePath(new TextResourceItem(commonResourcePath, TextResourceItem.TextResourceTypeEnum.FileResource));

            // Only read when a language is loaded, so setting it after the common path is added
            // makes no difference.
            _installationPath = installationPath;

            return p;
        }

        /// <summary>
        /// Fluent builder returned by Initialize. Its constructor is internal, so code outside the
        /// assembly can get one only from Initialize. Each method returns the same instance for
        /// chaining, e.g. Initialize(dir).AddResourcePath("Texts",
        /// Base).AddResourcePath("Prod.Res", AssemblyResource).
        /// </summary>
        public sealed class ResourcePathInitializer
        {
            internal ResourcePathInitializer()
            {}

            public ResourcePathInitializer AddResourcePath(TextResourceItem resourceItem)
            {
                // There is no duplicate check. A source registered twice has its file read twice,
                // but because AddText keeps the first text stored, the repeat changes nothing.
                _resourcePathList.Add(resourceItem);
                return this;
            }

            /// <summary>
            /// Shorthand that builds the TextResourceItem for the first overload.
            /// </summary>
            public ResourcePathInitializer AddResourcePath(string path, TextResourceItem.TextResourceTypeEnum type)
            {
                return AddResourcePath(new TextResourceItem(path, type));
            }
        }

        /// <summary>
        /// Returns the live array, not a copy. When its first entry is 2057, the phrase map keeps
        /// this same array as its slot order.
        /// </summary>
        public static int[] AvailableLanguages
        {
            get { return _availableLanguages; }
        }

        public static string ISO639_1_LanguageCode(LCIDEnum languageID)
        {
            return ISO639_1_LanguageCode((int)languageID);
        }

        /// <summary>
        /// Gives the two-letter ISO 639-1 code of the culture with this LCID; for example, 1031
        /// gives "de" and 2057 gives "en". LoadLanguageResource builds its file name from this, so
        /// regional variants of one language, such as 1031 and 3079, read the same Language_de.xml.
        /// </summary>
        public static string ISO639_1_LanguageCode(int languageID)
        {
            try
            {
                // CultureInfo throws for an LCID this system doesn't know; the catch takes any
                // exception.
                return new CultureInfo(languageID).TwoLetterISOLanguageName;
            }
            catch(Exception)
            {
                // Falls back to English, so an unknown LCID ends up loading Language_en.xml.
                return new CultureInfo(ENGLISH_LCID).TwoLetterISOLanguageName;
            }
        }

        /// <summary>
        /// The reverse of ISO639_1_LanguageCode. It lower-cases the code and returns the LCID of
        /// the first specific culture, in the order the framework lists them, whose two-letter name
        /// matches; which regional LCID that is depends on that order, not on LCIDEnum. A code with
        /// no match gives 2057, and a null code throws.
        /// </summary>
        public static int GetLanguageID(string twoLetterISOLanguageName)
        {
            twoLetterISOLanguageName = twoLetterISOLanguageName.ToLowerInvariant();
            foreach(var culture in CultureInfo.GetCultures(CultureTypes.SpecificCultures))
            {
                // Ordinal comparison against the framework's lower-case two-letter name, which is
                // why the input was lower-cased first.
                if(culture.TwoLetterISOLanguageName == twoLetterISOLanguageName)
                    return culture.LCID;
            }

            return ENGLISH_LCID;
        }

        /// <summary>
        /// Picks a CommonPhrases phrase number for the locale lcid and returns that phrase in
        /// language languageID. Regional variants of one language share a number: every Arabic_
        /// member passes 76, every English_ member 84 and every Spanish_ member 141, and the Sami,
        /// Serbian, Bosnian and Quechua variants each share one too. Values without a case,
        /// including integers cast to LCIDEnum that name no member, fall to default and get 84, the
        /// same as English.
        /// </summary>
        public static string GetLanguageNameTranslated(int languageID, LCIDEnum lcid)
        {
            // The trailing comments give each member's value in decimal. The cases follow no
            // numeric order, and LCID_ENGB needs no case of its own because it equals
            // English_United_Kingdom.
            switch(lcid)
            {
                case LCIDEnum.Arabic_Saudi_Arabia:                             // 1025
                    return CommonPhrases.GetText(languageID, 76);
                case LCIDEnum.Bulgarian_Bulgaria:                              // 1026
                    return CommonPhrases.GetText(languageID, 77);
                case LCIDEnum.Catalan_Catalan:                                 // 1027
                    return CommonPhrases.GetText(languageID, 78);
                case LCIDEnum.Chinese_Taiwan:                                  // 1028
                    return CommonPhrases.GetText(languageID, 79);
                case LCIDEnum.Czech_Czech_Republic:                            // 1029
                    return CommonPhrases.GetText(languageID, 80);
                case LCIDEnum.Danish_Denmark:                                  // 1030
                    return CommonPhrases.GetText(languageID, 81);
                case LCIDEnum.German_Germany:                                  // 1031
                    return CommonPhrases.GetText(languageID, 82);
                case LCIDEnum.Greek_Greece:                                    // 1032
                    return CommonPhrases.GetText(languageID, 83);
                case LCIDEnum.English_United_States:                           // 1033
                    return CommonPhrases.GetText(languageID, 84);
                case LCIDEnum.Finnish_Finland:                                 // 1035
                    return CommonPhrases.GetText(languageID, 85);
                case LCIDEnum.French_France:                                   // 1036
                    return CommonPhrases.GetText(languageID, 86);
                case LCIDEnum.Hebrew_Israel:                                   // 1037
                    return CommonPhrases.GetText(languageID, 87);
                case LCIDEnum.Hungarian_Hungary:                               // 1038
                    return CommonPhrases.GetText(languageID, 88);
                case LCIDEnum.Icelandic_Iceland:                               // 1039
                    return CommonPhrases.GetText(languageID, 89);
                case LCIDEnum.Italian_Italy:                                   // 1040
                    return CommonPhrases.GetText(languageID, 90);
                case LCIDEnum.Japanese_Japan:                                  // 1041
                    return CommonPhrases.GetText(languageID, 91);
                case LCIDEnum.Korean_Korea:                                    // 1042
                    return CommonPhrases.GetText(languageID, 92);
                case LCIDEnum.Dutch_Netherlands:                               // 1043
                    return CommonPhrases.GetText(languageID, 93);
                case LCIDEnum.Norwegian_Norway:                                // 1044
                    return CommonPhrases.GetText(languageID, 94);
                case LCIDEnum.Polish_Poland:                                   // 1045
                    return CommonPhrases.GetText(languageID, 95);
                case LCIDEnum.Portuguese_Brazil:                               // 1046
                    return CommonPhrases.GetText(languageID, 96);
                case LCIDEnum.Romanian_Romania:                                // 1048
                    return CommonPhrases.GetText(languageID, 97);
                case LCIDEnum.Russian_Russia:                                  // 1049
                    return CommonPhrases.GetText(languageID, 98);
                case LCIDEnum.Croatian_Croatia:                                // 1050
                    return CommonPhrases.GetText(languageID, 99);
                case LCIDEnum.Slovak_Slovakia:                                 // 1051
                    return CommonPhrases.GetText(languageID, 100);
                case LCIDEnum.Albanian_Albania:                                // 1052
                    return CommonPhrases.GetText(languageID, 101);
                case LCIDEnum.Swedish_Sweden:                                  // 1053
                    return CommonPhrases.GetText(languageID, 102);
                case LCIDEnum.Thai_Thailand:                                   // 1054
                    return CommonPhrases.GetText(languageID, 103);
                case LCIDEnum.Turkish_Turkey:                                  // 1055
                    return CommonPhrases.GetText(languageID, 104);
                case LCIDEnum.Urdu_Islamic_Republic_of_Pakistan:               // 1056
                    return CommonPhrases.GetText(languageID, 105);
                case LCIDEnum.Indonesian_Indonesia:                            // 1057
                    return CommonPhrases.GetText(languageID, 106);
                case LCIDEnum.Ukrainian_Ukraine:                               // 1058
                    return CommonPhrases.GetText(languageID, 107);
                case LCIDEnum.Belarusian_Belarus:                              // 1059
                    return CommonPhrases.GetText(languageID, 108);
                case LCIDEnum.Slovenian_Slovenia:                              // 1060
                    return CommonPhrases.GetText(languageID, 109);
                case LCIDEnum.Estonian_Estonia:                                // 1061
                    return CommonPhrases.GetText(languageID, 110);
                case LCIDEnum.Latvian_Latvia:                                  // 1062
                    return CommonPhrases.GetText(languageID, 111);
                case LCIDEnum.Lithuanian_Lithuania:                            // 1063
                    return CommonPhrases.GetText(languageID, 112);
                case LCIDEnum.Persian_Iran:                                    // 1065
                    return CommonPhrases.GetText(languageID, 113);
                case LCIDEnum.Vietnamese_Vietnam:                              // 1066
                    return CommonPhrases.GetText(languageID, 114);
                case LCIDEnum.Armenian_Armenia:                                // 1067
                    return CommonPhrases.GetText(languageID, 115);
                case LCIDEnum.Azeri_Latin_Azerbaijan:                          // 1068
                    return CommonPhrases.GetText(languageID, 116);
                case LCIDEnum.Basque_Basque:                                   // 1069
                    return CommonPhrases.GetText(languageID, 117);
                case LCIDEnum.Macedonian_Former_Yugoslav_Republic_of_Macedonia: // 1071
                    return CommonPhrases.GetText(languageID, 118);
                case LCIDEnum.Afrikaans_South_Africa:                          // 1078
                    return CommonPhrases.GetText(languageID, 119);
                case LCIDEnum.Georgian_Georgia:                                // 1079
                    return CommonPhrases.GetText(languageID, 120);
                case LCIDEnum.Faroese_Faroe_Islands:                           // 1080
                    return CommonPhrases.GetText(languageID, 121);
                case LCIDEnum.Hindi_India:                                     // 1081
                    return CommonPhrases.GetText(languageID, 122);
                case LCIDEnum.Malay_Malaysia:                                  // 1086
                    return CommonPhrases.GetText(languageID, 123);
                case LCIDEnum.Kazakh_Kazakhstan:                               // 1087
                    return CommonPhrases.GetText(languageID, 124);
                case LCIDEnum.Kyrgyz_Kyrgyzstan:                               // 1088
                    return CommonPhrases.GetText(languageID, 125);
                case LCIDEnum.Kiswahili_Kenya:                                 // 1089
                    return CommonPhrases.GetText(languageID, 126);
                case LCIDEnum.Uzbek_Latin_Uzbekistan:                          // 1091
                    return CommonPhrases.GetText(languageID, 127);
                case LCIDEnum.Tatar_Russia:                                    // 1092
                    return CommonPhrases.GetText(languageID, 128);
                case LCIDEnum.Punjabi_India:                                   // 1094
                    return CommonPhrases.GetText(languageID, 129);
                case LCIDEnum.Gujarati_India:                                  // 1095
                    return CommonPhrases.GetText(languageID, 130);
                case LCIDEnum.Tamil_India:                                     // 1097
                    return CommonPhrases.GetText(languageID, 131);
                case LCIDEnum.Telugu_India:                                    // 1098
                    return CommonPhrases.GetText(languageID, 132);
                case LCIDEnum.Kannada_India:                                   // 1099
                    return CommonPhrases.GetText(languageID, 133);
                case LCIDEnum.Marathi_India:                                   // 1102
                    return CommonPhrases.GetText(languageID, 134);
                case LCIDEnum.Sanskrit_India:                                  // 1103
                    return CommonPhrases.GetText(languageID, 135);
                case LCIDEnum.Mongolian_Cyrillic_Mongolia:                     // 1104
                    return CommonPhrases.GetText(languageID, 136);
                // Both Tibetan members use 188, and Welsh uses 157, which lies outside the 76–140
                // run of the earlier cases.
                case LCIDEnum.Tibetan_Peoples_Republic_of_China:               // 1105
                    return CommonPhrases.GetText(languageID, 188);
                case LCIDEnum.Welsh_United_Kingdom:                            // 1106
                    return CommonPhrases.GetText(languageID, 157);
                case LCIDEnum.Galician_Galician:                               // 1110
                    return CommonPhrases.GetText(languageID, 137);
                case LCIDEnum.Konkani_India:                                   // 1111
                    return CommonPhrases.GetText(languageID, 138);
                case LCIDEnum.Syriac_Syria:                                    // 1114
                    return CommonPhrases.GetText(languageID, 139);
                case LCIDEnum.Divehi_Maldives:                                 // 1125
                    return CommonPhrases.GetText(languageID, 140);
                case LCIDEnum.Arabic_Iraq:                                     // 2049
                    return CommonPhrases.GetText(languageID, 76);
                case LCIDEnum.Chinese_Peoples_Republic_of_China:               // 2052
                    return CommonPhrases.GetText(languageID, 79);
                case LCIDEnum.German_Switzerland:                              // 2055
                    return CommonPhrases.GetText(languageID, 82);
                case LCIDEnum.English_United_Kingdom:                          // 2057
                    return CommonPhrases.GetText(languageID, 84);
                case LCIDEnum.Spanish_Mexico:                                 // 2058
                    return CommonPhrases.GetText(languageID, 141);
                case LCIDEnum.French_Belgium:                                  // 2060
                    return CommonPhrases.GetText(languageID, 86);
                case LCIDEnum.Italian_Switzerland:                             // 2064
                    return CommonPhrases.GetText(languageID, 90);
                case LCIDEnum.Dutch_Belgium:                                   // 2067
                    return CommonPhrases.GetText(languageID, 93);
                case LCIDEnum.Norwegian_Nynorsk_Norway:                        // 2068
                    return CommonPhrases.GetText(languageID, 94);
                case LCIDEnum.Portuguese_Portugal:                             // 2070
                    return CommonPhrases.GetText(languageID, 96);
                case LCIDEnum.Serbian_Latin_Serbia:                           // 2074
                    return CommonPhrases.GetText(languageID, 142);
                case LCIDEnum.Swedish_Finland:                                 // 2077
                    return CommonPhrases.GetText(languageID, 102);
                case LCIDEnum.Azeri_Cyrillic_Azerbaijan:                       // 2092
                    return CommonPhrases.GetText(languageID, 116);
                case LCIDEnum.Malay_Brunei_Darussalam:                         // 2110
                    return CommonPhrases.GetText(languageID, 123);
                case LCIDEnum.Uzbek_Cyrillic_Uzbekistan:                       // 2115
                    return CommonPhrases.GetText(languageID, 127);
                case LCIDEnum.Mongolian_Mongolian:                             // 2128
                    return CommonPhrases.GetText(languageID, 136);
                case LCIDEnum.Tibetan_Bhutan:                                  // 2129
                    return CommonPhrases.GetText(languageID, 188);
                case LCIDEnum.Arabic_Egypt:                                    // 3073
                    return CommonPhrases.GetText(languageID, 76);
                case LCIDEnum.Chinese_Hong_Kong:                               // 3076
                    return CommonPhrases.GetText(languageID, 79);
                case LCIDEnum.German_Austria:                                  // 3079
                    return CommonPhrases.GetText(languageID, 82);
                case LCIDEnum.English_Australia:                               // 3081
                    return CommonPhrases.GetText(languageID, 84);
                case LCIDEnum.Spanish_Spain:                                  // 3082
                    return CommonPhrases.GetText(languageID, 141);
                case LCIDEnum.French_Canada:                                   // 3084
                    return CommonPhrases.GetText(languageID, 86);
                case LCIDEnum.Serbian_Cyrillic_Serbia:                        // 3098
                    return CommonPhrases.GetText(languageID, 142);
                case LCIDEnum.Arabic_Libya:                                    // 4097
                    return CommonPhrases.GetText(languageID, 76);
                case LCIDEnum.Chinese_Singapore:                               // 4100
                    return CommonPhrases.GetText(languageID, 79);
                case LCIDEnum.German_Luxembourg:                               // 4103
                    return CommonPhrases.GetText(languageID, 82);
                case LCIDEnum.English_Canada:                                  // 4105
                    return CommonPhrases.GetText(languageID, 84);
                case LCIDEnum.Spanish_Guatemala:                              // 4106
                    return CommonPhrases.GetText(languageID, 141);
                case LCIDEnum.French_Switzerland:                              // 4108
                    return CommonPhrases.GetText(languageID, 86);
                case LCIDEnum.Arabic_Algeria:                                  // 5121
                    return CommonPhrases.GetText(languageID, 76);
                case LCIDEnum.Chinese_Macao:                                   // 5124
                    return CommonPhrases.GetText(languageID, 79);
                case LCIDEnum.German_Liechtenstein:                            // 5127
                    return CommonPhrases.GetText(languageID, 82);
                case LCIDEnum.English_New_Zealand:                             // 5129
                    return CommonPhrases.GetText(languageID, 84);
                case LCIDEnum.Spanish_Costa_Rica:                             // 5130
                    return CommonPhrases.GetText(languageID, 141);
                case LCIDEnum.French_Luxembourg:                               // 5132
                    return CommonPhrases.GetText(languageID, 86);
                case LCIDEnum.Arabic_Morocco:                                  // 6145
                    return CommonPhrases.GetText(languageID, 76);
                case LCIDEnum.English_Ireland:                                 // 6153
                    return CommonPhrases.GetText(languageID, 84);
                case LCIDEnum.Spanish_Panama:                                 // 6154
                    return CommonPhrases.GetText(languageID, 141);
                case LCIDEnum.French_Principality_of_Monaco:                   // 6156
                    return CommonPhrases.GetText(languageID, 86);
                case LCIDEnum.Arabic_Tunisia:                                  // 7169
                    return CommonPhrases.GetText(languageID, 76);
                case LCIDEnum.English_South_Africa:                            // 7177
                    return CommonPhrases.GetText(languageID, 84);
                case LCIDEnum.Spanish_Dominican_Republic:                     // 7178
                    return CommonPhrases.GetText(languageID, 141);
                case LCIDEnum.Arabic_Oman:                                     // 8193
                    return CommonPhrases.GetText(languageID, 76);
                case LCIDEnum.English_Jamaica:                                 // 8201
                    return CommonPhrases.GetText(languageID, 84);
                case LCIDEnum.Spanish_Venezuela:                              // 8202
                    return CommonPhrases.GetText(languageID, 141);
                case LCIDEnum.Arabic_Yemen:                                    // 9217
                    return CommonPhrases.GetText(languageID, 76);
                case LCIDEnum.English_Caribbean:                               // 9225
                    return CommonPhrases.GetText(languageID, 84);
                case LCIDEnum.Spanish_Colombia:                               // 9226
                    return CommonPhrases.GetText(languageID, 141);
                case LCIDEnum.Arabic_Syria:                                    // 10241
                    return CommonPhrases.GetText(languageID, 76);
                case LCIDEnum.English_Belize:                                  // 10249
                    return CommonPhrases.GetText(languageID, 84);
                case LCIDEnum.Spanish_Peru:                                   // 10250
                    return CommonPhrases.GetText(languageID, 141);
                case LCIDEnum.Arabic_Jordan:                                   // 11265
                    return CommonPhrases.GetText(languageID, 76);
                case LCIDEnum.English_Trinidad_and_Tobago:                     // 11273
                    return CommonPhrases.GetText(languageID, 84);
                case LCIDEnum.Spanish_Argentina:                              // 11274
                    return CommonPhrases.GetText(languageID, 141);
                case LCIDEnum.Arabic_Lebanon:                                  // 12289
                    return CommonPhrases.GetText(languageID, 76);
                case LCIDEnum.English_Zimbabwe:                                // 12297
                    return CommonPhrases.GetText(languageID, 84);
                case LCIDEnum.Spanish_Ecuador:                                // 12298
                    return CommonPhrases.GetText(languageID, 141);
                case LCIDEnum.Arabic_Kuwait:                                   // 13313
                    return CommonPhrases.GetText(languageID, 76);
                case LCIDEnum.English_Republic_of_the_Philippines:             // 13321
                    return CommonPhrases.GetText(languageID, 84);
                case LCIDEnum.Spanish_Chile:                                  // 13322
                    return CommonPhrases.GetText(languageID, 141);
                case LCIDEnum.Arabic_UAE:                                      // 14337
                    return CommonPhrases.GetText(languageID, 76);
                case LCIDEnum.Spanish_Uruguay:                                // 14346
                    return CommonPhrases.GetText(languageID, 141);
                case LCIDEnum.Arabic_Bahrain:                                  // 15361
                    return CommonPhrases.GetText(languageID, 76);
                case LCIDEnum.Spanish_Paraguay:                               // 15370
                    return CommonPhrases.GetText(languageID, 141);
                case LCIDEnum.Arabic_Qatar:                                    // 16385
                    return CommonPhrases.GetText(languageID, 76);
                case LCIDEnum.Spanish_Bolivia:                                // 16394
                    return CommonPhrases.GetText(languageID, 141);
                case LCIDEnum.Spanish_El_Salvador:                            // 17418
                    return CommonPhrases.GetText(languageID, 141);
                case LCIDEnum.Spanish_Honduras:                               // 18442
                    return CommonPhrases.GetText(languageID, 141);
                case LCIDEnum.Spanish_Nicaragua:                              // 19466
                    return CommonPhrases.GetText(languageID, 141);
                case LCIDEnum.Spanish_Puerto_Rico:                            // 20490
                    return CommonPhrases.GetText(languageID, 141);
                case LCIDEnum.Sami_Southern_Norway:                            // 6203
                    return CommonPhrases.GetText(languageID, 143);
                case LCIDEnum.Sami_Lule_Norway:                                // 4155
                    return CommonPhrases.GetText(languageID, 143);
                case LCIDEnum.Bosnian_Cyrillic_Bosnia_and_Herzegovina:          // 8218
                    return CommonPhrases.GetText(languageID, 144);
                case LCIDEnum.Romansh_Switzerland:                             // 1047
                    return CommonPhrases.GetText(languageID, 145);
                case LCIDEnum.Maori_New_Zealand:                               // 1153
                    return CommonPhrases.GetText(languageID, 146);
                case LCIDEnum.Mohawk_Canada:                                   // 1148
                    return CommonPhrases.GetText(languageID, 147);
                case LCIDEnum.Mapudungun_Chile:                                // 1146
                    return CommonPhrases.GetText(languageID, 148);
                case LCIDEnum.Irish_Ireland:                                   // 2108
                    return CommonPhrases.GetText(languageID, 149);
                case LCIDEnum.Sami_Northern_Sweden:                            // 2107
                    return CommonPhrases.GetText(languageID, 143);
                case LCIDEnum.Sami_Inari_Finland:                              // 9275
                    return CommonPhrases.GetText(languageID, 143);
                case LCIDEnum.Serbian_Latin_Bosnia_and_Herzegovina:           // 6170
                    return CommonPhrases.GetText(languageID, 142);
                case LCIDEnum.Quechua_Peru:                                   // 3179
                    return CommonPhrases.GetText(languageID, 150);
                case LCIDEnum.Luxembourgish_Luxembourg:                        // 1134
                    return CommonPhrases.GetText(languageID, 151);
                case LCIDEnum.Sesotho_sa_Leboa_South_Africa:                   // 1132
                    return CommonPhrases.GetText(languageID, 152);
                case LCIDEnum.Quechua_Bolivia:                                // 1131
                    return CommonPhrases.GetText(languageID, 150);
                case LCIDEnum.Sami_Skolt_Finland:                              // 8251
                    return CommonPhrases.GetText(languageID, 143);
                case LCIDEnum.Sami_Southern_Sweden:                            // 7227
                    return CommonPhrases.GetText(languageID, 143);
                // Shares 99 with Croatian_Croatia.
                case LCIDEnum.Croatian_Bosnia_and_Herzegovina:                // 4122
                    return CommonPhrases.GetText(languageID, 99);
                case LCIDEnum.Filipino_Philippines:                            // 1124
                    return CommonPhrases.GetText(languageID, 153);
                case LCIDEnum.Pashto_Afghanistan:                              // 1123
                    return CommonPhrases.GetText(languageID, 154);
                case LCIDEnum.Frisian_Netherlands:                             // 1122
                    return CommonPhrases.GetText(languageID, 155);
                case LCIDEnum.Nepali_Nepal:                                    // 1121
                    return CommonPhrases.GetText(languageID, 156);
                case LCIDEnum.Sami_Lule_Sweden:                                // 5179
                    return CommonPhrases.GetText(languageID, 143);
                case LCIDEnum.Sami_Northern_Finland:                           // 3131
                    return CommonPhrases.GetText(languageID, 143);
                case LCIDEnum.Serbian_Cyrillic_Bosnia_and_Herzegovina:        // 7194
                    return CommonPhrases.GetText(languageID, 142);
                case LCIDEnum.Quechua_Ecuador:                                // 2155
                    return CommonPhrases.GetText(languageID, 150);
                case LCIDEnum.Sami_Northern_Norway:                             // 1083
                    return CommonPhrases.GetText(languageID, 143);
                case LCIDEnum.Maltese_Malta:                                    // 1082
                    return CommonPhrases.GetText(languageID, 158);
                case LCIDEnum.Bosnian_Bosnia_and_Herzegovina:                 // 5146
                    return CommonPhrases.GetText(languageID, 144);
                case LCIDEnum.Zulu_South_Africa:                                // 1077
                    return CommonPhrases.GetText(languageID, 159);
                case LCIDEnum.Xhosa_South_Africa:                               // 1076
                    return CommonPhrases.GetText(languageID, 160);
                case LCIDEnum.Setswana_South_Africa:                            // 1074
                    return CommonPhrases.GetText(languageID, 161);
                case LCIDEnum.Inuktitut_Latin_Canada:                          // 2141
                    return CommonPhrases.GetText(languageID, 162);
                case LCIDEnum.Amharic_Ethiopia:                                 // 1118
                    return CommonPhrases.GetText(languageID, 187);
                default:
                    return CommonPhrases.GetText(languageID, 84);
            }
        }

        /// <summary>
        /// Plain form: every token becomes a placeholder and \n becomes Environment.NewLine.
        /// LoadLanguageResource uses this form for every text it reads from a file.
        /// </summary>
        public static string PrepareText(string text)
        {
            return PrepareText(text, false);
        }

        /// <summary>
        /// Turns raw phrase text into a String.Format template. Text between a pair of '|' is a
        /// token: at the closing '|' it becomes {0}, {1}, … in order of appearance, and its content
        /// is dropped. With formatAsHtml, the token is first matched case-insensitively against BR,
        /// ITALIC, /ITALIC, BOLD, /BOLD, P and /P; a match becomes an HTML tag and uses no number.
        /// For example, "|bold|Hi|/bold| |name|" gives "&lt;b&gt;Hi&lt;/b&gt; {0}" as HTML and
        /// "{0}Hi{1} {2}" otherwise. A null text throws.
        /// </summary>
        public static string PrepareText(string text, bool formatAsHtml)
        {
            var l = text.Length;
            // Only a starting size; the builder grows as needed.
            var sb = new StringBuilder(l * 2);
            // Token characters are collected only in HTML mode. Otherwise formatB stays null, and
            // the branches below skip token content.
            var formatB = formatAsHtml ? new StringBuilder(32) : null;

            // switchOn is true between an opening '|' and its closing one; index is the next
            // placeholder number.
            var switchOn = false;
            var index = 0;
            for(var i = 0; i != l; i++)
            {
                char c = text[i];
                // A '|' can't be escaped. Each one toggles the token state, so a literal pipe
                // never reaches the output.
                if(c == '|')
                {
                    // Only the closing '|' emits output; the opening one just toggles the state
                    // below.
                    if(switchOn)
                    {
                        // In plain mode every token is a placeholder, so isFormatTag starts out
                        // false.
                        var isFormatTag = formatAsHtml;
                        if(formatAsHtml)
                        {
                            switch(formatB.ToString().ToUpperInvariant())
                            {
                                case "BR":
                                    sb.Append("<br/>");
                                    break;

                                case "ITALIC":
                                    sb.Append("<i>");
                                    break;

                                case "/ITALIC":
                                    sb.Append("</i>");
                                    break;

                                case "BOLD":
                                    sb.Append("<b>");
                                    break;

                                case "/BOLD":
                                    sb.Append("</b>");
                                    break;

                                case "P":
                                    sb.Append("<p>");
                                    break;

                                case "/P":
                                    sb.Append("</p>");
                                    break;

                                default:
                                    isFormatTag = false;
                                    break;
                            }

                            // Cleared for the next token, whether or not it matched a tag.
                            formatB.Length = 0;
                        }

                        // Numbers are written with the invariant culture, so the digits inside the
                        // braces are plain ASCII.
                        if(!isFormatTag)
                            sb.Append('{').Append((index++).ToString(CultureInfo.InvariantCulture)).Append('}');
                    }

                    switchOn = !switchOn;
                }
                else if(switchOn && formatAsHtml != false)
                {
                    // Inside a token in HTML mode, the characters are collected for the tag match
                    // at the closing '|'. In plain mode neither this branch nor the next one runs,
                    // so token content is dropped.
                    formatB.Append(c);
                }
                else if(!switchOn)
                {
                    // Outside tokens, a backslash followed by n means a line break:
                    // Environment.NewLine in plain mode, and nothing at all in HTML mode, where
                    // |BR| serves instead. The i + 1 check stops a trailing backslash from reading
                    // past the end; such a backslash is copied as is. Backslashes inside tokens
                    // aren't treated this way.
                    if(i + 1 != l && c == '\\' && text[i + 1] == 'n')
                    {
                        if(!formatAsHtml)
                            sb.Append(Environment.NewLine);
                        // Skips the 'n' so that it isn't copied.
                        i++;
                    }
                    else
                        sb.Append(c);
                }
            }

            // A final token with no closing '|' is dropped and gets no placeholder. The result is
            // interned, so equal prepared texts share one instance from the runtime's intern pool.
            return string.Intern(sb.ToString());
        }

        /// <summary>
        /// HTMLFormatText with the product's name as the solution name (the SMTP site's about page).
        /// </summary>
        public static string HTMLFormatText(string text)
        {
            // WhitelabelConfiguration.ProductName is read again on every call.
            return HTMLFormatText(text, WhitelabelConfiguration.ProductName);
        }

        /// <summary>
        /// Works like PrepareText in HTML mode, with three differences: |SOLUTIONNAME| in any case
        /// inserts solutionName, tokens that match no tag are dropped rather than becoming
        /// placeholders, and \n sequences are copied unchanged. For example, "Welcome to
        /// |SolutionName||BR|" with "X" gives "Welcome to X&lt;br/&gt;". The result is neither
        /// interned nor cached, and a null text throws.
        /// </summary>
        public static string HTMLFormatText(
            string text,
            string solutionName
        )
        {
            var l = text.Length;
            var sb = new StringBuilder(l);
            var formatB = new StringBuilder(32);

            var switchOn = false;
            for(var i = 0; i != l; i++)
            {
                char c = text[i];
                if(c == '|')
                {
                    if(switchOn)
                    {
                        // There is no default case, so an unknown token adds nothing to the
                        // output.
                        switch(formatB.ToString().ToUpperInvariant())
                        {
                            case "BR":
                                sb.Append("<br/>");
                                break;

                            case "ITALIC":
                                sb.Append("<i>");
                                break;

                            case "/ITALIC":
                                sb.Append("</i>");
                                break;

                            case "BOLD":
                                sb.Append("<b>");
                                break;

                            case "/BOLD":
                                sb.Append("</b>");
                                break;

                            case "SOLUTIONNAME":
                                // A null solutionName appends nothing.
                                sb.Append(solutionName);
                                break;

                            case "P":
                                sb.Append("<p>");
                                break;

                            case "/P":
                                sb.Append("</p>");
                                break;
                        }

                        formatB.Length = 0;
                    }

                    switchOn = !switchOn;
                }
                else if(switchOn)
                    formatB.Append(c);
                else
                    sb.Append(c);
            }

            // A final token with no closing '|' is dropped.
            return sb.ToString();
        }

        /// <summary>
        /// Cache of prepared texts. Each key maps to an array with one slot per listed language,
        /// where slot i belongs to _languages[i], and each language has a flag telling whether its
        /// files were read. Every method finds the slot by a linear scan; lookups and adds use only
        /// the first match. A language not in the list has no slot: lookups fail, adds are ignored,
        /// and it never counts as initialized.
        /// </summary>
        private sealed class LanguagePhraseMap
        {
            private readonly int _languageCount;
            /// <summary>
            /// Its order fixes the slot index in every text array and never changes after
            /// construction.
            /// </summary>
            private readonly int[] _languages;
            /// <summary>
            /// The key is SECTION$ID in upper case. A null entry in the array means that language
            /// has no text yet.
            /// </summary>
            private readonly Dictionary<string, string[]> _textMap;
            private readonly bool[] _languageInitialized;

            /// <summary>
            /// Moves the default language to the front and sorts the rest in ascending order,
            /// unless the list already starts with it; in that case the caller's array is kept as
            /// it is, unsorted and shared. For example, {1031, 2057, 1036} becomes {2057, 1031,
            /// 1036}. availableLanguages[0] is read, so the list needs at least one entry.
            /// </summary>
            internal LanguagePhraseMap(int[] availableLanguages)
            {
                _languageCount = availableLanguages.Length;
                _languageInitialized = new bool[_languageCount];
                _textMap = new Dictionary<string, string[]>(); // The capacity is increased as needed by adding elements

                if(availableLanguages[0] == DEFAULT_LANGUAGE)
                    _languages = availableLanguages;
                else
                {
                    _languages = new int[_languageCount];
                    for(var j = 0; j != _languageCount; j++)
                        _languages[j] = availableLanguages[j];

                    // The comparer returns 0 when both are 2057, puts the default before anything
                    // else, and otherwise uses numeric order. The sort works on a copy, so the
                    // caller's array is untouched.
                    Array.Sort(_languages, (l1, l2) => l1 == DEFAULT_LANGUAGE && l2 == DEFAULT_LANGUAGE ? 0 : l1 == DEFAULT_LANGUAGE && l2 != DEFAULT_LANGUAGE ? -1 : l1 != DEFAULT_LANGUAGE && l2 == DEFAULT_LANGUAGE ? 1 : l1.CompareTo(l2));
                }

                // The default language starts out initialized, so its files are never loaded; its
                // texts are the callers' fallback strings cached by GetInstanceText.
                for(var j = 0; j != _languageCount; j++)
                    _languageInitialized[j] = _languages[j] == DEFAULT_LANGUAGE; // English LCID
            }

            /// <summary>
            /// Returns false both for a listed language not yet loaded and for any language not in
            /// the list.
            /// </summary>
            internal bool IsLanguageInitialized(int languageID)
            {
                for(var i = 0; i != _languageCount; i++)
                {
                    if(_languages[i] == languageID)
                        return _languageInitialized[i];
                }

                return false;
            }

            /// <summary>
            /// Sets every matching slot; it has no effect for a language not in the list.
            /// </summary>
            internal void SetLanguageInitialized(int languageID)
            {
                for(var i = 0; i != _languageCount; i++)
                {
                    if(_languages[i] == languageID)
                        _languageInitialized[i] = true;
                }
            }

            /// <summary>
            /// Returns false when the language isn't listed, when the key is absent, or when the
            /// key exists but this language's slot is still null because only other languages
            /// stored it.
            /// </summary>
            internal bool TryGetText(int languageID, string key, out string text)
            {
                for(var i = 0; i != _languageCount; i++)
                {
                    if(_languages[i] != languageID)
                        continue;

                    string[] ml;
                    // An absent key is absent for every language, so the scan stops.
                    if(!_textMap.TryGetValue(key, out ml))
                        break;

                    text = ml[i];
                    return text != null;
                }

                text = null;
                return false;
            }

            /// <summary>
            /// Stores text only into an empty slot. A new key gets a fresh array with only this
            /// language filled. An existing key gets its null slot filled, and a slot already set
            /// is left alone. So the first text stored for a key and language wins: earlier sources
            /// first, then earlier strings within one file. Languages not in the list are ignored.
            /// </summary>
            internal void AddText(int languageID, string key, string text)
            {
                for(var i = 0; i != _languageCount; i++)
                {
                    if(_languages[i] != languageID)
                        continue;

                    string[] ml;
                    if(!_textMap.TryGetValue(key, out ml))
                    {
                        ml = new string[_languageCount];
                        ml[i] = text;
                        _textMap.Add(key, ml);
                        break;
                    }
                    else
                    {
                        if(ml[i] != null)
                            break; // Could already added by another thread
                        ml[i] = text;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Builds the map on first use. Then, once per listed language, it reads
        /// Language_&lt;code&gt;.xml from each registered source in order and stores the texts.
        /// Both steps check without the lock, then check again under SyncObject, so two threads
        /// can't build two maps or load one language twice. The language is marked initialized
        /// after every source has been tried, even if none had a file or all failed, so nothing is
        /// retried later.
        /// </summary>
        private static void LoadLanguageResource(int languageID)
        {
            if(_phraseMap == null)
            {
                lock(SyncObject)
                {
                    if(_phraseMap == null)
                        _phraseMap = new LanguagePhraseMap(_availableLanguages);
                }
            }

            if(!_phraseMap.IsLanguageInitialized(languageID))
            {
                lock(SyncObject)
                {
                    if(!_phraseMap.IsLanguageInitialized(languageID))
                    {
                        // For example, 1036 gives "Language_fr.xml". An LCID that CultureInfo
                        // rejects gives the English file name, but the texts are still stored
                        // under languageID.
                        var resourceName = "Language_" + ISO639_1_LanguageCode(languageID) + ".xml";

                        foreach(var textResourceItem in _resourcePathList)
                        {
                            // Only tabs and spaces are trimmed from each text; line breaks around
                            // it stay.
                            var delimiters = new[] { '\t', ' ' };
                            Stream stream = null;
                            var doc = new XmlDocument();
                            // With a null resolver, external references in the file's DOCTYPE
                            // aren't fetched.
                            doc.XmlResolver = null;
                            var key = string.Empty;
                            try
                            {
                                // The file path is the installation path, then the source's Path,
                                // then the file name; a missing file leaves stream null. Any other
                                // Type asks ResourceExtractor for the source Path, a dot, then the
                                // file name.
                                if(textResourceItem.Type == TextResourceItem.TextResourceTypeEnum.FileResource)
                                {
                                    var fileName = Path.Combine(Path.Combine(_installationPath, textResourceItem.Path), resourceName);

                                    if(File.Exists(fileName))
                                        stream = new FileStream(fileName, FileMode.Open, FileAccess.Read);
                                }
                                else
                                    stream = ResourceExtractor.GetAssemblyResourceStream(textResourceItem.Path + "." + resourceName);

                                // A null stream means this source contributes nothing for this
                                // language.
                                if(stream != null)
                                {
                                    // doc.Load and everything after it run inside the try. Any
                                    // exception, from bad XML to a missing attribute, is swallowed
                                    // by the empty catch below, and the loop goes on to the next
                                    // source.
                                    doc.Load(stream);

                                    // Expected layout: a root application element whose group
                                    // children each carry an id attribute and hold string
                                    // elements, which also carry an id attribute. Other elements
                                    // are ignored.
                                    foreach(XmlNode section in doc.SelectNodes("/application/group"))
                                    {
                                        foreach(XmlNode node in section.SelectNodes("string"))
                                        {
                                            // The key is the group id, '$', then the string id,
                                            // upper-cased invariantly; for example, group "Common"
                                            // and string "12" give "COMMON$12", the same form
                                            // GetInstanceText builds from section and id. A
                                            // missing id attribute throws here, which ends this
                                            // file's loop but keeps the texts already added.
                                            key = (section.Attributes["id"].Value + "$" + node.Attributes["id"].Value).ToUpperInvariant();

                                            // Stored in plain PrepareText form, never as HTML,
                                            // whatever a caller later asks for.
                                            _phraseMap.AddText(languageID, key, PrepareText(node.InnerText.Trim(delimiters)));
                                        }
                                    }
                                }
                            }
                            catch
                            {
                            }
                            finally
                            {
                                // The stream is released whether loading succeeded or failed.
                                if(stream != null)
                                {
                                    stream.Close();
                                    stream.Dispose();
                                    stream = null;
                                }
                            }
                        }

                        // Set after the loop, so a language counts as initialized only once every
                        // source has been tried.
                        _phraseMap.SetLanguageInitialized(languageID);
                    }
                }
            }
        }

        /// <summary>
        /// Uses a comma as the default separator.
        /// </summary>
        public static string[] GetMultipleEntryText(int languageID, string section, int id, string text)
        {
            return GetMultipleEntryText(languageID, section, id, text, new[] { ',' });
        }

        /// <summary>
        /// Splits the stored text, or the prepared fallback, into trimmed entries; the string
        /// overload describes how empty parts are handled.
        /// </summary>
        public static string[] GetMultipleEntryText(int languageID, string section, int id, string text, char[] splitter)
        {
            return GetMultipleEntryText(GetText(languageID, section, id, text), splitter);
        }

        /// <summary>
        /// Splits on any splitter character, drops zero-length parts, then trims each part.
        /// Trimming happens after the split, so a part made only of spaces survives as "": "a, b,,
        /// ,c" gives ["a", "b", "", "c"]. An empty text gives an empty array, and a null text
        /// throws.
        /// </summary>
        public static string[] GetMultipleEntryText(string text, char[] splitter)
        {
            var resultArray = text.Split(splitter, StringSplitOptions.RemoveEmptyEntries);
            for(int i = 0, c = resultArray.Length; i != c; i++)
                resultArray[i] = resultArray[i].Trim();
            return resultArray;
        }

        /// <summary>
        /// Plain lookup. text is the fallback used, after PrepareText, when no stored text exists;
        /// the result in either case is a String.Format template.
        /// </summary>
        public static string GetText(int languageID, string section, int id, string text)
        {
            return GetText(languageID, section, id, text, false);
        }

        /// <summary>
        /// formatAsHtml shapes only a fallback text being stored for the first time; texts loaded
        /// from files are always in plain form.
        /// </summary>
        public static string GetText(int languageID, string section, int id, string text, bool formatAsHtml)
        {
            return GetInstanceText(languageID, section, id, text, formatAsHtml);
        }

        /// <summary>
        /// Applies the same comma split and trim as GetMultipleEntryText to GetPartnerText's
        /// result, so whitespace-only parts stay as empty strings.
        /// </summary>
        public static string[] GetPartnerMultipleEntryText(
            int partnerID,
            int languageID,
            string section,
            int id,
            string text
        )
        {
            var resultArray =
                GetPartnerText(partnerID, languageID, section, id, text).Split(
                    new[] { ',' },
                    StringSplitOptions.RemoveEmptyEntries
                );
            for(int i = 0, c = resultArray.Length; i != c; i++)
                resultArray[i] = resultArray[i].Trim();
            return resultArray;
        }

        /// <summary>
        /// Returns what GetText gives for the same language, section, id and fallback.
        /// </summary>
        public static string GetPartnerText(
            int partnerID,
            int languageID,
            string section,
            int id,
            string text
        )
        {
            return GetText(languageID, section, id, text);
        }

        /// <summary>
        /// LoadLanguageResource does its own locking and repeat checks, so calling it for a
        /// language already loaded costs only those checks.
        /// </summary>
        private static void EnsureLanguageInitialization(int languageID)
        {
            LoadLanguageResource(languageID);
        }

        /// <summary>
        /// Loads the language if needed and builds the key from section and id. It returns the
        /// stored text if there is one; otherwise it prepares the caller's fallback, stores it
        /// under that key for the language, and returns it. Later calls with the same key and
        /// language get the stored text, whatever fallback or formatAsHtml they pass. For a
        /// language not in the list nothing is stored, so each call prepares the fallback again.
        /// </summary>
        private static string GetInstanceText(int languageID, string section, int id, string text, bool formatAsHtml)
        {
            // Once the map exists, the default language skips loading, since its files are never
            // read; other languages are sent to load until they are flagged initialized.
            if(_phraseMap == null || (languageID != DEFAULT_LANGUAGE && !_phraseMap.IsLanguageInitialized(languageID)))
                EnsureLanguageInitialization(languageID);

            // The section is upper-cased to match file keys, which are upper-cased whole; for
            // example, ("Common", 12) gives "COMMON$12". The id is written with invariant digits.
            var key = section.ToUpperInvariant() + "$" + id.ToString(CultureInfo.InvariantCulture);
            string resultText;
            lock(SyncObject)
            {
                if(_phraseMap.TryGetText(languageID, key, out resultText))
                    return resultText;
            }

            // The map is read and written only under the lock; the second lookup covers a thread
            // that added the same key between the first lookup and taking the lock again.
            lock(SyncObject)
            {
                // Check once again into another thread was so fast in this using Lock
                if(_phraseMap.TryGetText(languageID, key, out resultText))
                    return resultText;

                // A null fallback throws here, and only when no stored text exists.
                resultText = PrepareText(text, formatAsHtml);
                // AddText never overwrites a slot, and no other thread can store this key between
                // the check above and here, because both run under the same lock.
                _phraseMap.AddText(languageID, key, resultText);

                return resultText;
            }
        }
    }
}
