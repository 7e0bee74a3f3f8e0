/*
 * Supplies the display text for time zones, such as a list of cities, by numeric text ID and
 * language. GetText checks that the ID falls inside the built-in TEXT array, then passes the
 * language, the section name "TimeZoneTextResources", the ID and that array entry to
 * TextResource.GetText and returns whatever it gives back. An ID is simply a position in TEXT, and
 * the private constants give each position a time-zone name. The class holds no state besides
 * these constants and the read-only array.
 */
namespace PellaLor.Common.Resources.Text
{
    /// <summary>
    /// Each TextID constant must equal the index of its string in TEXT. Both the constants and the
    /// array run from 0 to 91 with no gaps, so there are 92 IDs matching TEXT.Length of 92.
    /// </summary>
    public static class TimeZoneTextResources
    {
        // Time Zone Text IDs
        private const int TextIDAfghanistanStandardTime = 0;
        private const int TextIDAlaskanStandardTime = 1;
        private const int TextIDArabStandardTime = 2;
        private const int TextIDArabianStandardTime = 3;
        private const int TextIDArabicStandardTime = 4;
        private const int TextIDArgentinaStandardTime = 5;
        private const int TextIDAtlanticStandardTime = 6;
        private const int TextIDAUSCentralStandardTime = 7;
        private const int TextIDAUSEasternStandardTime = 8;
        private const int TextIDAzerbaijanStandardTime = 9;
        private const int TextIDAzoresStandardTime = 10;
        private const int TextIDCanadaCentralStandardTime = 11;
        private const int TextIDCapeVerdeStandardTime = 12;
        private const int TextIDCaucasusStandardTime = 13;
        private const int TextIDCenAustraliaStandardTime = 14;
        private const int TextIDCentralAmericaStandardTime = 15;
        private const int TextIDCentralAsiaStandardTime = 16;
        private const int TextIDCentralBrazilianStandardTime = 17;
        private const int TextIDCentralEuropeStandardTime = 18;
        private const int TextIDCentralEuropeanStandardTime = 19;
        private const int TextIDCentralPacificStandardTime = 20;
        private const int TextIDCentralStandardTime = 21;
        private const int TextIDCentralStandardTimeMexico = 22;
        private const int TextIDChinaStandardTime = 23;
        private const int TextIDDatelineStandardTime = 24;
        private const int TextIDEastAfricaStandardTime = 25;
        private const int TextIDEastAustraliaStandardTime = 26;
        private const int TextIDEastEuropeStandardTime = 27;
        private const int TextIDEastSouthAmericaStandardTime = 28;
        private const int TextIDEasternStandardTime = 29;
        private const int TextIDEgyptStandardTime = 30;
        private const int TextIDEkaterinburgStandardTime = 31;
        private const int TextIDFijiStandardTime = 32;
        private const int TextIDFLEStandardTime = 33;
        private const int TextIDGeorgianStandardTime = 34;
        private const int TextIDGMTStandardTime = 35;
        private const int TextIDGreenlandStandardTime = 36;
        private const int TextIDGreenwichStandardTime = 37;
        private const int TextIDGTBStandardTime = 38;
        private const int TextIDHawaiianStandardTime = 39;
        private const int TextIDIndiaStandardTime = 40;
        private const int TextIDIranStandardTime = 41;
        private const int TextIDIsraelStandardTime = 42;
        private const int TextIDJordanStandardTime = 43;
        private const int TextIDKamchatkaStandardTime = 44;
        private const int TextIDKoreaStandardTime = 45;
        private const int TextIDMauritiusStandardTime = 46;
        private const int TextIDMidAtlanticStandardTime = 47;
        private const int TextIDMiddleEastStandardTime = 48;
        private const int TextIDMontevideoStandardTime = 49;
        private const int TextIDMoroccoStandardTime = 50;
        private const int TextIDMountainStandardTime = 51;
        private const int TextIDMountainStandardTimeMexico = 52;
        private const int TextIDMyanmarStandardTime = 53;
        /// <summary>
        /// This constant breaks alphabetical order, since North Central Asia comes before Namibia.
        /// Only the numeric value ties a name to TEXT, so the constant's position among the others
        /// has no effect.
        /// </summary>
        private const int TextIDNorthCentralAsiaStandardTime = 54;
        private const int TextIDNamibiaStandardTime = 55;
        private const int TextIDNepalStandardTime = 56;
        private const int TextIDNewZealandStandardTime = 57;
        private const int TextIDNewfoundlandStandardTime = 58;
        private const int TextIDNorthAsiaEastStandardTime = 59;
        private const int TextIDNorthAsiaStandardTime = 60;
        private const int TextIDPacificSAStandardTime = 61;
        private const int TextIDPacificStandardTime = 62;
        private const int TextIDPacificStandardTimeMexico = 63;
        private const int TextIDPakistanStandardTime = 64;
        private const int TextIDParaguayStandardTime = 65;
        private const int TextIDRomanceStandardTime = 66;
        private const int TextIDRussianStandardTime = 67;
        private const int TextIDSAEasternStandardTime = 68;
        private const int TextIDSAPacificStandardTime = 69;
        private const int TextIDSAWesternStandardTime = 70;
        private const int TextIDSamoaStandardTime = 71;
        private const int TextIDSEAsiaStandardTime = 72;
        private const int TextIDSingaporeStandardTime = 73;
        private const int TextIDSouthAfricaStandardTime = 74;
        private const int TextIDSriLankaStandardTime = 75;
        private const int TextIDTaipeiStandardTime = 76;
        private const int TextIDTasmaniaStandardTime = 77;
        private const int TextIDTokyoStandardTime = 78;
        private const int TextIDTongaStandardTime = 79;
        private const int TextIDUlaanbaatarStandardTime = 80;
        private const int TextIDUSEasternStandardTime = 81;
        private const int TextIDUSMountainStandardTime = 82;
        /// <summary>
        /// Worked example: TextIDUTC is 83, and TEXT[83] is "Coordinated Universal Time". Indices
        /// 81 and 82 hold "Indiana (East)" and "Arizona" for the two US zones listed before it.
        /// </summary>
        private const int TextIDUTC = 83;
        private const int TextIDVenezuelaStandardTime = 84;
        private const int TextIDVladivostokStandardTime = 85;
        private const int TextIDWestAustraliaStandardTime = 86;
        private const int TextIDWestCentralAfricaStandardTime = 87;
        /// <summary>
        /// West Europe (88) maps to the Amsterdam-to-Vienna list and West Asia (89) maps to
        /// Tashkent. Here, too, the assigned numbers decide the mapping rather than the
        /// alphabetical order of the names.
        /// </summary>
        private const int TextIDWestEuropeStandardTime = 88;
        private const int TextIDWestAsiaStandardTime = 89;
        private const int TextIDWestPacificStandardTime = 90;
        private const int TextIDYakutskStandardTime = 91;


        // Section Name
        private const string TEXT_SECTION = "TimeZoneTextResources";

        /// <summary>
        /// Callers pass one of the TextID values, or the same integer, as textID. The method does
        /// no caching or conversion of its own: the returned text comes from TextResource.GetText
        /// for the given language, or is null when the ID lies past the end of the array.
        /// </summary>
        public static string GetText(int languageID, int textID)
        {
            // The check tests only the upper bound. For example, textID 91 passes and reaches
            // "Yakutsk", while 92 fails because TEXT has 92 entries, so the method returns null.
            if (textID < TEXT.Length)
            {
                // The ID is given to TextResource both as a key and as an index into TEXT, so the
                // built-in string that goes with the call is always the one at the same position.
                // The section name groups these IDs apart from other text sections that may reuse
                // the same numbers.
                return TextResource.GetText(languageID, TEXT_SECTION, textID, TEXT[textID]);
            }
            // An ID beyond the table gives null rather than an exception, so callers must handle a
            // null result.
            return null;
        }

        #region TEXT

        /// <summary>
        /// The order of this array defines the IDs. Inserting or removing an entry anywhere but the
        /// end shifts every later string to a different number, which breaks the constants above
        /// and changes what each ID passed to TextResource refers to. New zones are appended with
        /// the next number, 92, together with a matching constant.
        /// </summary>
        private static readonly string[] TEXT =
        {
			"Kabul",
			"Alaska",
			"Kuwait, Riyadh",
			"Abu Dhabi, Muscat",
			"Baghdad",
			"Buenos Aires",
			"Atlantic Time (Canada)",
			"Darwin",
			"Canberra, Melbourne, Sydney",
			"Baku",
			"Azores",
			"Saskatchewan",
			"Cape Verde Is.",
			"Yerevan",
			"Adelaide",
			"Central America",
			"Astana, Dhaka",
			"Manaus",
			"Belgrade, Bratislava, Budapest, Ljubljana, Prague",
			"Sarajevo, Skopje, Warsaw, Zagreb",
			"Magadan, Solomon Is., New Caledonia",
			"Central Time (US & Canada)",
			"Guadalajara, Mexico City, Monterrey",
			"Beijing, Chongqing, Hong Kong, Urumqi",
			"International Date Line West",
			"Nairobi",
			"Brisbane",
			"Minsk",
			"Brasilia",
			"Eastern Time (US & Canada)",
			"Cairo",
			"Ekaterinburg",
			"Fiji, Marshall Is.",
			"Helsinki, Kyiv, Riga, Sofia, Tallinn, Vilnius",
			"Tbilisi",
			"Dublin, Edinburgh, Lisbon, London",
			"Greenland",
			"Monrovia, Reykjavik",
			"Athens, Bucharest, Istanbul",
			"Hawaii",
			"Chennai, Kolkata, Mumbai, New Delhi",
			"Tehran",
			"Jerusalem",
			"Amman",
			"Petropavlovsk-Kamchatsky",
			"Seoul",
			"Port Louis",
			"Mid-Atlantic",
			"Beirut",
			"Montevideo",
			"Casablanca",
			"Mountain Time (US & Canada)",
			"Chihuahua, La Paz, Mazatlan",
			"Yangon (Rangoon)",
			"Novosibirsk",
			"Windhoek",
			"Kathmandu",
			"Auckland, Wellington",
			"Newfoundland",
			"Irkutsk",
			"Krasnoyarsk",
			"Santiago",
			"Pacific Time (US & Canada)",
			"Tijuana, Baja California",
			"Islamabad, Karachi",
			"Asuncion",
			"Brussels, Copenhagen, Madrid, Paris",
			"Moscow, St. Petersburg, Volgograd",
			"Cayenne",
			"Bogota, Lima, Quito",
			"Georgetown, La Paz, San Juan",
			"Midway Island, Samoa",
			"Bangkok, Hanoi, Jakarta",
			"Kuala Lumpur, Singapore",
			"Harare, Pretoria",
			"Sri Jayawardenepura",
			"Taipei",
			"Hobart",
			"Osaka, Sapporo, Tokyo",
			"Nuku'alofa",
			"Ulaanbaatar",
			"Indiana (East)",
			"Arizona",
			"Coordinated Universal Time",
			"Caracas",
			"Vladivostok",
			"Perth",
			"West Central Africa",
			"Amsterdam, Berlin, Bern, Rome, Stockholm, Vienna",
			"Tashkent",
			"Guam, Port Moresby",
			"Yakutsk"
		};

        #endregion
    }
}
