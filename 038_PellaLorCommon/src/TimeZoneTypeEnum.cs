namespace PellaLor.Common
{
    /// <summary>
    /// The built-in Windows time zones, by the name of their key under the registry's Time Zones key. A
    /// value is also the text ID of the zone's display name in TimeZoneTextResources, so the values run
    /// in step with it; the zones that have no text there follow at the end.
    /// </summary>
    public enum TimeZoneTypeEnum
    {
        /// <summary>
        /// Afghanistan Standard Time
        /// </summary>
        AfghanistanStandardTime = 0,
        /// <summary>
        /// Alaskan Standard Time
        /// </summary>
        AlaskanStandardTime = 1,
        /// <summary>
        /// Arab Standard Time
        /// </summary>
        ArabStandardTime = 2,
        /// <summary>
        /// Arabian Standard Time
        /// </summary>
        ArabianStandardTime = 3,
        /// <summary>
        /// Arabic Standard Time
        /// </summary>
        ArabicStandardTime = 4,
        /// <summary>
        /// Argentina Standard Time
        /// </summary>
        ArgentinaStandardTime = 5,
        /// <summary>
        /// Atlantic Standard Time
        /// </summary>
        AtlanticStandardTime = 6,
        /// <summary>
        /// AUS Central Standard Time
        /// </summary>
        AUSCentralStandardTime = 7,
        /// <summary>
        /// AUS Eastern Standard Time
        /// </summary>
        AUSEasternStandardTime = 8,
        /// <summary>
        /// Azerbaijan Standard Time
        /// </summary>
        AzerbaijanStandardTime = 9,
        /// <summary>
        /// Azores Standard Time
        /// </summary>
        AzoresStandardTime = 10,
        /// <summary>
        /// Canada Central Standard Time
        /// </summary>
        CanadaCentralStandardTime = 11,
        /// <summary>
        /// Cape Verde Standard Time
        /// </summary>
        CapeVerdeStandardTime = 12,
        /// <summary>
        /// Caucasus Standard Time
        /// </summary>
        CaucasusStandardTime = 13,
        /// <summary>
        /// Cen. Australia Standard Time
        /// </summary>
        CenAustraliaStandardTime = 14,
        /// <summary>
        /// Central America Standard Time
        /// </summary>
        CentralAmericaStandardTime = 15,
        /// <summary>
        /// Central Asia Standard Time
        /// </summary>
        CentralAsiaStandardTime = 16,
        /// <summary>
        /// Central Brazilian Standard Time
        /// </summary>
        CentralBrazilianStandardTime = 17,
        /// <summary>
        /// Central Europe Standard Time
        /// </summary>
        CentralEuropeStandardTime = 18,
        /// <summary>
        /// Central European Standard Time
        /// </summary>
        CentralEuropeanStandardTime = 19,
        /// <summary>
        /// Central Pacific Standard Time
        /// </summary>
        CentralPacificStandardTime = 20,
        /// <summary>
        /// Central Standard Time
        /// </summary>
        CentralStandardTime = 21,
        /// <summary>
        /// Central Standard Time (Mexico)
        /// </summary>
        CentralStandardTimeMexico = 22,
        /// <summary>
        /// China Standard Time
        /// </summary>
        ChinaStandardTime = 23,
        /// <summary>
        /// Dateline Standard Time
        /// </summary>
        DatelineStandardTime = 24,
        /// <summary>
        /// E. Africa Standard Time
        /// </summary>
        EastAfricaStandardTime = 25,
        /// <summary>
        /// E. Australia Standard Time
        /// </summary>
        EastAustraliaStandardTime = 26,
        /// <summary>
        /// E. Europe Standard Time
        /// </summary>
        EastEuropeStandardTime = 27,
        /// <summary>
        /// E. South America Standard Time
        /// </summary>
        EastSouthAmericaStandardTime = 28,
        /// <summary>
        /// Eastern Standard Time
        /// </summary>
        EasternStandardTime = 29,
        /// <summary>
        /// Egypt Standard Time
        /// </summary>
        EgyptStandardTime = 30,
        /// <summary>
        /// Ekaterinburg Standard Time
        /// </summary>
        EkaterinburgStandardTime = 31,
        /// <summary>
        /// Fiji Standard Time
        /// </summary>
        FijiStandardTime = 32,
        /// <summary>
        /// FLE Standard Time
        /// </summary>
        FLEStandardTime = 33,
        /// <summary>
        /// Georgian Standard Time
        /// </summary>
        GeorgianStandardTime = 34,
        /// <summary>
        /// GMT Standard Time
        /// </summary>
        GMTStandardTime = 35,
        /// <summary>
        /// Greenland Standard Time
        /// </summary>
        GreenlandStandardTime = 36,
        /// <summary>
        /// Greenwich Standard Time
        /// </summary>
        GreenwichStandardTime = 37,
        /// <summary>
        /// GTB Standard Time
        /// </summary>
        GTBStandardTime = 38,
        /// <summary>
        /// Hawaiian Standard Time
        /// </summary>
        HawaiianStandardTime = 39,
        /// <summary>
        /// India Standard Time
        /// </summary>
        IndiaStandardTime = 40,
        /// <summary>
        /// Iran Standard Time
        /// </summary>
        IranStandardTime = 41,
        /// <summary>
        /// Israel Standard Time
        /// </summary>
        IsraelStandardTime = 42,
        /// <summary>
        /// Jordan Standard Time
        /// </summary>
        JordanStandardTime = 43,
        /// <summary>
        /// Kamchatka Standard Time
        /// </summary>
        KamchatkaStandardTime = 44,
        /// <summary>
        /// Korea Standard Time
        /// </summary>
        KoreaStandardTime = 45,
        /// <summary>
        /// Mauritius Standard Time
        /// </summary>
        MauritiusStandardTime = 46,
        /// <summary>
        /// Mid-Atlantic Standard Time
        /// </summary>
        MidAtlanticStandardTime = 47,
        /// <summary>
        /// Middle East Standard Time
        /// </summary>
        MiddleEastStandardTime = 48,
        /// <summary>
        /// Montevideo Standard Time
        /// </summary>
        MontevideoStandardTime = 49,
        /// <summary>
        /// Morocco Standard Time
        /// </summary>
        MoroccoStandardTime = 50,
        /// <summary>
        /// Mountain Standard Time
        /// </summary>
        MountainStandardTime = 51,
        /// <summary>
        /// Mountain Standard Time (Mexico)
        /// </summary>
        MountainStandardTimeMexico = 52,
        /// <summary>
        /// Myanmar Standard Time
        /// </summary>
        MyanmarStandardTime = 53,
        /// <summary>
        /// N. Central Asia Standard Time
        /// </summary>
        NorthCentralAsiaStandardTime = 54,
        /// <summary>
        /// Namibia Standard Time
        /// </summary>
        NamibiaStandardTime = 55,
        /// <summary>
        /// Nepal Standard Time
        /// </summary>
        NepalStandardTime = 56,
        /// <summary>
        /// New Zealand Standard Time
        /// </summary>
        NewZealandStandardTime = 57,
        /// <summary>
        /// Newfoundland Standard Time
        /// </summary>
        NewfoundlandStandardTime = 58,
        /// <summary>
        /// North Asia East Standard Time
        /// </summary>
        NorthAsiaEastStandardTime = 59,
        /// <summary>
        /// North Asia Standard Time
        /// </summary>
        NorthAsiaStandardTime = 60,
        /// <summary>
        /// Pacific SA Standard Time
        /// </summary>
        PacificSAStandardTime = 61,
        /// <summary>
        /// Pacific Standard Time
        /// </summary>
        PacificStandardTime = 62,
        /// <summary>
        /// Pacific Standard Time (Mexico)
        /// </summary>
        PacificStandardTimeMexico = 63,
        /// <summary>
        /// Pakistan Standard Time
        /// </summary>
        PakistanStandardTime = 64,
        /// <summary>
        /// Paraguay Standard Time
        /// </summary>
        ParaguayStandardTime = 65,
        /// <summary>
        /// Romance Standard Time
        /// </summary>
        RomanceStandardTime = 66,
        /// <summary>
        /// Russian Standard Time
        /// </summary>
        RussianStandardTime = 67,
        /// <summary>
        /// SA Eastern Standard Time
        /// </summary>
        SAEasternStandardTime = 68,
        /// <summary>
        /// SA Pacific Standard Time
        /// </summary>
        SAPacificStandardTime = 69,
        /// <summary>
        /// SA Western Standard Time
        /// </summary>
        SAWesternStandardTime = 70,
        /// <summary>
        /// Samoa Standard Time
        /// </summary>
        SamoaStandardTime = 71,
        /// <summary>
        /// SE Asia Standard Time
        /// </summary>
        SEAsiaStandardTime = 72,
        /// <summary>
        /// Singapore Standard Time
        /// </summary>
        SingaporeStandardTime = 73,
        /// <summary>
        /// South Africa Standard Time
        /// </summary>
        SouthAfricaStandardTime = 74,
        /// <summary>
        /// Sri Lanka Standard Time
        /// </summary>
        SriLankaStandardTime = 75,
        /// <summary>
        /// Taipei Standard Time
        /// </summary>
        TaipeiStandardTime = 76,
        /// <summary>
        /// Tasmania Standard Time
        /// </summary>
        TasmaniaStandardTime = 77,
        /// <summary>
        /// Tokyo Standard Time
        /// </summary>
        TokyoStandardTime = 78,
        /// <summary>
        /// Tonga Standard Time
        /// </summary>
        TongaStandardTime = 79,
        /// <summary>
        /// Ulaanbaatar Standard Time
        /// </summary>
        UlaanbaatarStandardTime = 80,
        /// <summary>
        /// US Eastern Standard Time
        /// </summary>
        USEasternStandardTime = 81,
        /// <summary>
        /// US Mountain Standard Time
        /// </summary>
        USMountainStandardTime = 82,
        /// <summary>
        /// UTC
        /// </summary>
        UTC = 83,
        /// <summary>
        /// Venezuela Standard Time
        /// </summary>
        VenezuelaStandardTime = 84,
        /// <summary>
        /// Vladivostok Standard Time
        /// </summary>
        VladivostokStandardTime = 85,
        /// <summary>
        /// W. Australia Standard Time
        /// </summary>
        WestAustraliaStandardTime = 86,
        /// <summary>
        /// W. Central Africa Standard Time
        /// </summary>
        WestCentralAfricaStandardTime = 87,
        /// <summary>
        /// W. Europe Standard Time
        /// </summary>
        WestEuropeStandardTime = 88,
        /// <summary>
        /// West Asia Standard Time
        /// </summary>
        WestAsiaStandardTime = 89,
        /// <summary>
        /// West Pacific Standard Time
        /// </summary>
        WestPacificStandardTime = 90,
        /// <summary>
        /// Yakutsk Standard Time
        /// </summary>
        YakutskStandardTime = 91,
        /// <summary>
        /// Mexico Standard Time
        /// </summary>
        MexicoStandardTime = 92,
        /// <summary>
        /// Mexico Standard Time 2
        /// </summary>
        MexicoStandardTime2 = 93
    }
}
