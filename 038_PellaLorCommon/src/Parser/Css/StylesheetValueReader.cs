using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;

namespace PellaLor.Common.Parser.Css
{
    /// <summary>
    /// Reads property values of the rules of a CSS style sheet (such as the colours of the web
    /// administration's site style sheet, which the product's mails take over). A rule is found
    /// by one of its selectors, written exactly as in the sheet; of several declarations of a
    /// property the last one counts. A missing sheet, rule or property gives the caller's default.
    /// </summary>
    public sealed class StylesheetValueReader
    {
        private static readonly Regex CommentExpression = new Regex(@"/\*.*?\*/", RegexOptions.Singleline | RegexOptions.Compiled);
        private static readonly Regex RuleExpression = new Regex(@"([^{}]+)\{([^{}]*)\}", RegexOptions.Compiled);
        private static readonly Regex RgbExpression = new Regex(@"^rgba?\(\s*(\d+)\s*,\s*(\d+)\s*,\s*(\d+)", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        private readonly Dictionary<string, Dictionary<string, string>> _rules = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Reads the style sheet at the given path; a sheet that cannot be read holds no rules.
        /// </summary>
        public StylesheetValueReader(string path)
        {
            string css;
            try
            {
                css = File.ReadAllText(path);
            }
            catch (IOException)
            {
                return;
            }
            catch (UnauthorizedAccessException)
            {
                return;
            }

            css = CommentExpression.Replace(css, string.Empty);
            foreach (Match rule in RuleExpression.Matches(css))
            {
                foreach (string selectorText in rule.Groups[1].Value.Split(','))
                {
                    string selector = selectorText.Trim();
                    if (selector.Length == 0)
                        continue;

                    Dictionary<string, string> properties;
                    if (!_rules.TryGetValue(selector, out properties))
                    {
                        properties = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                        _rules.Add(selector, properties);
                    }

                    foreach (string declaration in rule.Groups[2].Value.Split(';'))
                    {
                        int colon = declaration.IndexOf(':');
                        if (colon > 0)
                        {
                            string value = declaration.Substring(colon + 1).Replace("!important", string.Empty).Trim();
                            properties[declaration.Substring(0, colon).Trim()] = value;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets the value of a property of the rule of the selector, or the default.
        /// </summary>
        public string GetValueFromStyleSheet(string selector, string property, string defaultValue)
        {
            Dictionary<string, string> properties;
            string value;
            if (_rules.TryGetValue(selector, out properties) && properties.TryGetValue(property, out value) && value.Length != 0)
                return value;

            return defaultValue;
        }

        /// <summary>
        /// Gets a colour property (#rgb, #rrggbb, rgb(r, g, b) or a colour name) of the rule of the
        /// selector, or the default when it is missing or no colour.
        /// </summary>
        public Color GetColorFromStyleSheet(string selector, string property, Color defaultValue)
        {
            string value = GetValueFromStyleSheet(selector, property, null);
            if (value == null)
                return defaultValue;

            Match rgb = RgbExpression.Match(value);
            if (rgb.Success)
            {
                return Color.FromArgb(
                    Math.Min(255, int.Parse(rgb.Groups[1].Value, CultureInfo.InvariantCulture)),
                    Math.Min(255, int.Parse(rgb.Groups[2].Value, CultureInfo.InvariantCulture)),
                    Math.Min(255, int.Parse(rgb.Groups[3].Value, CultureInfo.InvariantCulture)));
            }

            try
            {
                return ColorTranslator.FromHtml(value);
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }
    }
}
