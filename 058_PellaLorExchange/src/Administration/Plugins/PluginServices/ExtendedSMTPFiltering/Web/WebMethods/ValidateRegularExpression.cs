/*
 * Declares an empty class whose only member is a parameterless constructor.
 */
namespace PellaLor.Exchange.Administration.Plugins.PluginServices.ExtendedSMTPFiltering.Web.WebMethods
{
    public class ValidateRegularExpression
    {
        public ValidateRegularExpression()
        {
        }
    }
}
