/*
 * Fills a string or a web control's text from the localized store in TextResourceBase, which falls
 * back to the supplied default text when no entry matches the language, section and id. The first
 * group of overloads takes the default text directly. The second group picks the default from an
 * array, using the same id as its index, and forwards to the first group. Label, CheckBox,
 * RadioButton and HyperLink text passes through PrepareForHTML; the string, ParsingContainer and
 * the two button types get the text unchanged.
 */
namespace PellaLor.Enterprise.Web.Text
{
    public class TextResource : TextResourceBase
    {

        /// <summary>
        /// The previous value of txt is ignored and replaced by the lookup result.
        /// </summary>
        public static void GetText(ref string txt, int langID, string section, int id, string text)
        {
            txt = TextResourceBase.GetText(langID, section, id, text);
        }

        public static void GetText(ref System.Web.UI.WebControls.Label lbl, int langID, string section, int id, string text)
        {
            lbl.Text = PrepareForHTML(TextResourceBase.GetText(langID, section, id, text));
        }
        /// <summary>
        /// Content gets the raw text, so any quote or line feed reaches it unescaped.
        /// </summary>
        public static void GetText(ref Controls.ParsingContainer cnt, int langID, string section, int id, string text)
        {
            cnt.Content = TextResourceBase.GetText(langID, section, id, text);
        }

        public static void GetText(ref PellaLor.Common.Web.Controls.ExImageButton btn, int langID, string section, int id, string text)
        {
            btn.Text = TextResourceBase.GetText(langID, section, id, text);
        }
        public static void GetText(ref System.Web.UI.WebControls.CheckBox chk, int langID, string section, int id, string text)
        {
            chk.Text = PrepareForHTML(TextResourceBase.GetText(langID, section, id, text));
        }

        public static void GetText(ref System.Web.UI.WebControls.RadioButton rdb, int langID, string section, int id, string text)
        {
            rdb.Text = PrepareForHTML(TextResourceBase.GetText(langID, section, id, text));
        }
        public static void GetText(ref System.Web.UI.WebControls.HyperLink lnk, int langID, string section, int id, string text)
        {
            lnk.Text = PrepareForHTML(TextResourceBase.GetText(langID, section, id, text));
        }

        public static void GetText(ref Controls.DialogOpenButton btn, int langID, string section, int id, string text)
        {
            btn.Text = TextResourceBase.GetText(langID, section, id, text);
        }


        /// <summary>
        /// The id is both the lookup id and the index into text, so text needs more than id
        /// entries: for id 3, text.Length must be at least 4. Otherwise IndexOutOfRangeException is
        /// thrown before any lookup.
        /// </summary>
        public static void GetText(ref string txt, int langID, string section, int id, ref string[] text)
        {
            GetText(ref txt, langID, section, id, text[id]);
        }

        public static void GetText(ref System.Web.UI.WebControls.Label lbl, int langID, string section, int id, ref string[] text)
        {
            GetText(ref lbl, langID, section, id, text[id]);
        }
        public static void GetText(ref Controls.ParsingContainer cnt, int langID, string section, int id, ref string[] text)
        {
            GetText(ref cnt, langID, section, id, text[id]);
        }

        public static void GetText(ref PellaLor.Common.Web.Controls.ExImageButton btn, int langID, string section, int id, ref string[] text)
        {
            GetText(ref btn, langID, section, id, text[id]);
        }
        public static void GetText(ref System.Web.UI.WebControls.CheckBox chk, int langID, string section, int id, ref string[] text)
        {
            GetText(ref chk, langID, section, id, text[id]);
        }

        public static void GetText(ref System.Web.UI.WebControls.RadioButton rdb, int langID, string section, int id, ref string[] text)
        {
            GetText(ref rdb, langID, section, id, text[id]);
        }
        public static void GetText(ref System.Web.UI.WebControls.HyperLink lnk, int langID, string section, int id, ref string[] text)
        {
            GetText(ref lnk, langID, section, id, text[id]);
        }

        public static void GetText(ref Controls.DialogOpenButton btn, int langID, string section, int id, ref string[] text)
        {
            GetText(ref btn, langID, section, id, text[id]);
        }

        /// <summary>
        /// Each double quote becomes &amp;quot; and each line feed becomes &lt;br/&gt;, while
        /// carriage returns stay. For example, a"b, a line feed, then c, gives
        /// a&amp;quot;b&lt;br/&gt;c. A null str throws.
        /// </summary>
        public static string PrepareForHTML(string str)
        {
            return str.Replace("\"", "&quot;").Replace("\n", "<br/>");
        }
    }
}
