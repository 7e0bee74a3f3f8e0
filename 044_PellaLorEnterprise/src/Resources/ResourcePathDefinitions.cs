/*
 * Holds relative web paths to two stylesheets and one script, each with a ver query string;
 * changing it yields a new URL, bypassing cached copies.
 */
namespace PellaLor.Enterprise.Resources
{
    public static class ResourcePathDefinitions
    {
        public const string Web_Scripts_CSS_Solution = "Web/Scripts/CSS/PellaLor.Solution.css?ver=5.0.7.6";
        public const string Web_Scripts_CSS_Autocomplete = "Web/Scripts/CSS/jquery.autocomplete.css?ver=5.0.7.6";
        public const string Web_Scripts_JavaScript_Solution = "Web/Scripts/JavaScript/PellaLor.Solution.js?ver=5.0.7.6";
    }
}
