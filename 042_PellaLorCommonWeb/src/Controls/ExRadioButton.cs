using System;
using System.Collections.Specialized;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace PellaLor.Common.Web.Controls
{
    /// <summary>
    /// A radio button whose group is its GroupName as given, not made unique by its naming container, so that the
    /// buttons of a grid's rows form one group in the browser; its value is InputAttributes["value"].
    /// </summary>
    public class ExRadioButton : RadioButton
    {
        protected override void Render(HtmlTextWriter writer)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Type, "radio");
            writer.AddAttribute(HtmlTextWriterAttribute.Id, ClientID);
            writer.AddAttribute(HtmlTextWriterAttribute.Name, GroupName);
            writer.AddAttribute(HtmlTextWriterAttribute.Value, InputAttributes["value"] ?? ID);
            if (Checked)
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Checked, "checked");
            }
            writer.RenderBeginTag(HtmlTextWriterTag.Input);
            writer.RenderEndTag();
        }

        protected override bool LoadPostData(string postDataKey, NameValueCollection postCollection)
        {
            Checked = postCollection[GroupName] != null && postCollection[GroupName] == (InputAttributes["value"] ?? ID);
            return false;
        }
    }
}
