/*
 * Turns resource text with inline markers into a format string. PrepareText scans the text once.
 * Characters between a pair of '|' signs form a marker, and outside markers the two characters
 * backslash and 'n' become a newline. In plain mode every marker becomes the next positional
 * placeholder. In HTML mode known markers become tags, and only unknown ones become placeholders.
 * The result is interned, so equal prepared texts share one string instance.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using PellaLor.Common.Threading;
using System.Resources;

namespace PellaLor.Common.Resources.Text
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public static partial class TextResource
    {
        [System.Runtime.InteropServices.ComVisible(false)]
        public struct TextResourceItem
        {
            [System.Runtime.InteropServices.ComVisible(false)]
            public enum TextResourceTypeEnum
            {
                AssemblyResource = 0,
                FileResource = 1
            }

            public readonly TextResourceTypeEnum Type;
            public readonly string Path;

        }

        private static readonly List<TextResourceItem> _resourcePathList = new List<TextResourceItem>();
        private static readonly object SyncObject = new object();

        private static volatile LanguagePhraseMap _phraseMap = null;

        private static int[] _availableLanguages = new int[] { 0x0809 };

        public static string PrepareText(string text)
        {
            return PrepareText(text, false);
        }

        public static string PrepareText(string text, bool formatAsHtml)
        {
            // A null text throws NullReferenceException here.
            int length = text.Length;
            StringBuilder sb = new StringBuilder(length * 2);
            StringBuilder formatTarget = formatAsHtml ? new StringBuilder(32) : null;

            // format is true between an opening and a closing '|'. counter numbers the
            // placeholders from 0 in order of appearance.
            bool format = false;
            int counter = 0;
            for (int i = 0; i != length; ++i)
            {
                char c = text[i];
                if (c == '|')
                {
                    if (format)
                    {
                        // In plain mode done stays false, so every marker becomes a placeholder.
                        bool done = formatAsHtml;
                        if (formatAsHtml)
                        {
                            // Marker names are upper-cased before matching, so "|bold|" and
                            // "|BOLD|" both produce "<b>".
                            switch (formatTarget.ToString().ToUpperInvariant())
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
                                    done = false;
                                    break;
                            }
                            // The marker buffer is cleared so that the next marker starts empty.
                            formatTarget.Length = 0;
                        }
                        if (!done)
                        {
                            // For example, in plain mode "Hello |name|, |n| items" becomes "Hello
                            // {0}, {1} items". In HTML mode "|BOLD|x|/BOLD| |y|" becomes "<b>x</b>
                            // {0}".
                            sb.Append('{').Append((counter++).ToString(CultureInfo.InvariantCulture)).Append('}');
                        }
                    }
                    // If a final '|' is never closed, format stays true, so the trailing text is
                    // dropped and no placeholder is written.
                    format = !format;
                }
                else if (format && (formatAsHtml != false))
                {
                    // This branch is reached only in HTML mode. In plain mode, characters inside a
                    // marker fall through every branch and are discarded.
                    formatTarget.Append(c);
                }
                else if (!format)
                {
                    // The i + 1 check stops a trailing backslash from reading past the end; such a
                    // backslash is copied unchanged.
                    if (i + 1 != length && c == '\\' && text[i + 1] == 'n')
                    {
                        // In HTML mode the "\n" pair is dropped rather than turned into a line
                        // break; the BR marker produces one instead.
                        if (!formatAsHtml)
                        {
                            sb.Append(Environment.NewLine);
                        }
                        ++i;
                    }
                    else
                    {
                        sb.Append(c);
                    }
                }
            }
            return String.Intern(sb.ToString());
        }
    }
}
