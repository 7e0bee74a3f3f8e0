/*
 * Supplies the address count filter's display texts. TEXT holds fallback English strings indexed
 * by the TextID constants 0 to 8. GetText fetches the localized string for an ID from
 * TextResource, then runs it through string.Format with arguments such as TO, CC and HTML
 * fragments. For the header and about texts it also prefixes a bold heading. Two negative IDs are
 * not TEXT indices: they rebuild a composed text and cut off its bold heading, for the web dialog,
 * which supplies its own headings.
 */
using System;
using PellaLor.Common.Resources.Text;

namespace PellaLor.Common.Policy.Filter.AddressCount
{
    internal static class AddressCountFilterTextResource
    {
        /// <summary>
        /// Section name under which TextResource looks up these texts.
        /// </summary>
        internal const string TEXT_SECTION = "CommonMailFilterAddressCount";

        /// <summary>
        /// Entry order must match the TextID constants 0 to 8, because GetText indexes this array
        /// directly as the fallback text.
        /// </summary>
        internal static readonly string[] TEXT =
            {
                // TextIDModuleFullName
                "PellaLor E-mail Address Count Filter",

                // TextIDModuleDescription
                "Ensures the |TO| and |CC| count is below a predefined threshold",

                // TextIDPleaseEnterANumber
                "Please enter a number between |MIN| and |MAX|",     

                // TextIDHeaderDescription
                "Set the threshold for the maximum number of e-mail addresses in the 2 email address fields named |TO| and |CC|.",

                // TextIDMaxNumberOfAddresses
                "Max number of |ADDRESSTYPE| addresses",

                // TextIDAboutDescription
                "The |FILTERNAME| is used to ensure that private information isn't disclosed through an e-mail's address fields.|BR|It is known that some users may mistakenly send out mass e-mails with the recipients e-mail addresses directly visible in either the |TO| field or |CC| field instead of correctly using the |BCC| field.|BR|As a guard against violating company policy and / or state law this filter can be used to ensure that such mass e-mails is blocked while still allowing for normal e-mail correspondance.|BR||FILTERTHRESHOLD|Specifies the max number of addresses allowed in the 2 types of address fields.",

                // TextIDFilterThreshold
                "Filter threshold",

                // TextIDExpandAndIncludeDistributionGroups
                "Expand and include distribution groups in count",

                // TextIDAboutExpandAndIncludeDistributionGroups
                "If |EXPANDDISTRIBUTIONGROUPS| checkbox is marked then any distribution group addresses in either of the 2 types of address fields will be expanded and be included in the count."
            };

        //-------------------------------
        internal const int TextIDModuleFullName = 0;
        internal const int TextIDModuleDescription = 1;
        internal const int TextIDPleaseEnterANumber = 2;
        internal const int TextIDHeaderDescription = 3;
        internal const int TextIDMaxNumberOfAddresses = 4;
        internal const int TextIDAboutDescription = 5;
        internal const int TextIDFilterThreshold = 6;
        internal const int TextIDExpandAndIncludeDistributionGroups = 7;
        internal const int TextIDAboutExpandAndIncludeDistributionGroups = 8;

        /// <summary>
        /// Negative so they can never collide with TEXT indices; GetText handles them before the
        /// array is ever indexed.
        /// </summary>
        internal const int TextIDFilterThresholdDescription = Int32.MinValue;
        internal const int TextIDAboutDescriptionModern = Int32.MinValue + 1;

        /// <summary>
        /// The names the filter's administration control gives the texts above.
        /// </summary>
        internal enum TextMessageEnum
        {
            ModuleFullName = TextIDModuleFullName,
            ModuleDescription = TextIDModuleDescription,
            ErrorValueEntered = TextIDPleaseEnterANumber,
            ConfigurationIntroduction = TextIDHeaderDescription,
            ConfigurationItemLabel = TextIDMaxNumberOfAddresses,
            ConfigurationItemLabelExpandDistributionGroups = TextIDExpandAndIncludeDistributionGroups,
            About = TextIDAboutDescription,
            AboutExpandDistributionGroup = TextIDAboutExpandAndIncludeDistributionGroups
        }

        /// <summary>
        /// The header, about and expand-groups cases call GetText recursively with other IDs; the
        /// two negative IDs call it again with IDs that are themselves composed here.
        /// </summary>
        internal static string GetText(int languageID, int textID)
        {
            string textValue;

            switch (textID)
            {
                case TextIDFilterThresholdDescription:
                    // The composed header always has <br/> right after its bold heading, so the
                    // cut after the first match (5 is the length of "<br/>") leaves only the
                    // description.
                    textValue = GetText(languageID, TextIDHeaderDescription);
                    int indexOfBlockTagStart = textValue.IndexOf("<br/>", StringComparison.CurrentCultureIgnoreCase);
                    textValue = textValue.Substring(indexOfBlockTagStart + 5);
                    break;

                case TextIDAboutDescriptionModern:
                    textValue = GetText(languageID, TextIDAboutDescription);
                    // The composed about text begins with the bold module name followed by
                    // "</b><br/><br/>"; cutting after its first occurrence drops that heading and
                    // keeps the body.
                    int indexOfBlockTag = textValue.IndexOf(@"</b><br/><br/>", StringComparison.CurrentCultureIgnoreCase);
                    return textValue.Substring(indexOfBlockTag + @"</b><br/><br/>".Length);

                default:
                    // TEXT[textID] is evaluated first as the fallback, so an ID outside 0 to 8
                    // throws IndexOutOfRangeException here.
                    textValue = TextResource.GetText(languageID, TEXT_SECTION, textID, TEXT[textID]);

                    switch (textID)
                    {
                        // Returned unformatted; the dialog formats TextIDMaxNumberOfAddresses
                        // itself, once with "TO" and once with "CC".
                        case TextIDPleaseEnterANumber:    // no break
                        case TextIDMaxNumberOfAddresses:
                            break;

                        case TextIDModuleDescription:
                            textValue = string.Format(textValue, "TO", "CC");
                            break;

                        case TextIDHeaderDescription:
                            // Builds a bold "Filter threshold" heading, a line break, then the
                            // header text formatted with TO and CC;
                            // TextIDFilterThresholdDescription relies on this shape.
                            textValue = "<b>" + GetText(languageID, TextIDFilterThreshold) + "</b>" 
                                + @"<br/>"
                                + string.Format(textValue, "TO", "CC");
                            break;

                        case TextIDAboutDescription:
                            // The heading is the bold module name plus two breaks. Eight format
                            // arguments follow in order: module name, break, TO, CC, BCC, break,
                            // break, and the bold threshold heading with a break.
                            textValue = "<b>" + GetText(languageID, TextIDModuleFullName) + "</b>" 
                                + @"<br/><br/>"
                                + string.Format(textValue, GetText(languageID, TextIDModuleFullName), "<br/><br/>", 
                                "TO", "CC", "BCC", "<br/><br/>", "<br/><br/>", 
                                "<b>" + GetText(languageID, TextIDFilterThreshold) + "</b>" + @"<br/>");
                            break;

                        case TextIDAboutExpandAndIncludeDistributionGroups:
                            // Wraps the checkbox label in quotes and italics before formatting it
                            // into the explanation.
                            textValue = string.Format(textValue, "\"<i>" + GetText(languageID, TextIDExpandAndIncludeDistributionGroups) + "</i>\"");
                            break;

                        default:
                            break;
                    }
                    break;
            }

            return textValue;
        }
    }
}
