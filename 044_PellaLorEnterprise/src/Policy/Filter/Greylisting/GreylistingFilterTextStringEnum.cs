namespace PellaLor.Enterprise.Policy.Filter.Greylisting
{
    /// <summary>
    /// The names the greylisting filter's web dialog gives the texts of <see cref="GreylistingFilterTextResource"/>
    /// for the settings the filter has: the delays in and out of office hours and the office hours.
    /// </summary>
    internal static class GreylistingFilterTextStringEnum
    {
        internal const int Title = GreylistingFilterTextResource.TextIDModuleFullName;
        internal const int RecipientPlaceholderExplanation = GreylistingFilterTextResource.TextIDAcceptSenderGreylistingTimeDescription;
        internal const int HourTimeValueExplanation = GreylistingFilterTextResource.TextIDOfficeHours;
        internal const int MinuteTimeValueExplanation = GreylistingFilterTextResource.TextIDValidValuesAre0OrAnyPositiveIntegerValue;
        internal const int MinutesLabelText = GreylistingFilterTextResource.TextIDAcceptSenderGreylistingTime;
        internal const int TripletLifeTemplate = GreylistingFilterTextResource.TextIDOfficeHoursGreylistingTime;
        internal const int WhiteListedTripletLifeTemplate = GreylistingFilterTextResource.TextIDNonOfficeHoursGreylistingTime;
    }
}
