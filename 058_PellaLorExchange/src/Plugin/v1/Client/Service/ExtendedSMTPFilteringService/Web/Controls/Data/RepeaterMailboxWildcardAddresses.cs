/*
 * A Repeater that shows wildcard addresses as table rows, each with the HTML-encoded address and a
 * delete image button. OnInit installs the item template, whose controls take their text and
 * command argument from the item's data during binding. A click passes the stored address through
 * the template's delegate to the repeater, which raises DeleteWildcardAddress. Render wraps the
 * whole output in an outer table.
 */
using System;

using System.Web.UI;
using System.Web.UI.WebControls;

using PellaLor.Common.Web.Controls;

namespace PellaLor.Exchange.Plugin.v1.Client.Service.ExtendedSMTPFilteringService.Web.Controls.Data
{
  /// <summary>
  /// 
  /// </summary>
  public class RepeaterMailboxWildcardAddresses : Repeater
  {
    /// <summary>
    /// When wildcard address delete button clicked. Delegate for event handlers.
    /// </summary>
    /// <param name="wildcardAddress"></param>
    internal delegate void DeleteWildcardAddressDelegate(string wildcardAddress);

    /// <summary>
    /// 
    /// </summary>
    private int _languageID = 2057; //en-GB

    /// <summary>
    /// 
    /// </summary>
    internal event DeleteWildcardAddressDelegate DeleteWildcardAddress;

    /// <summary>
    /// 
    /// </summary>
    public RepeaterMailboxWildcardAddresses()
    {
    }

    /// <summary>
    /// 
    /// </summary>
    public int Language
    {
      get { return (_languageID); }
      set { _languageID = value; }
    }

    /// <summary>
    /// The template is set before the base init runs, so items rebuilt on postback again carry the
    /// delete buttons and their click handlers.
    /// </summary>
    protected override void OnInit(EventArgs e)
    {
      InitializeComponent();
      base.OnInit(e);
    }

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      // Create templates.
      CreateTemplates();
    }

    /// <summary>
    /// 
    /// </summary>
    private void CreateTemplates()
    {
      // The repeater's own method is passed in, so a click in any item reaches
      // OnDeleteWildcardAddress_Clicked on this repeater.
      ItemTemplate = new CTemplateWildcardAddress(OnDeleteWildcardAddress_Clicked);
    }

    private sealed class CTemplateWildcardAddress : ITemplate
    {
      private readonly DeleteWildcardAddressDelegate _onDeleteWildcardAddress;

      public CTemplateWildcardAddress(DeleteWildcardAddressDelegate onDeleteWildcardAddress)
      {
        _onDeleteWildcardAddress = onDeleteWildcardAddress;
      }

      public void InstantiateIn(Control container)
      {
        Literal litName = new Literal();
        litName.DataBinding += new EventHandler(lit_DataBinding);

        ImageButton btnDelete = new ImageButton();
        btnDelete.ImageUrl = ASPNetHelper.GetSolutionWebImage("garbage_16x16.png");
        btnDelete.Click += new ImageClickEventHandler(btn_Click);
        btnDelete.DataBinding += new EventHandler(btn_DataBinding);

        container.Controls.Add(@"<tr><td>");
        container.Controls.Add(litName);
        container.Controls.Add(@"</td><td>");
        container.Controls.Add(btnDelete);
        container.Controls.Add(@"</td></tr>");
      }

      private void btn_Click(object sender, ImageClickEventArgs e)
      {
        ImageButton btn = sender as ImageButton;
        // The address comes from CommandArgument, which data binding set and the button keeps in
        // its view state.
        _onDeleteWildcardAddress(btn.CommandArgument);
      }

      private static void btn_DataBinding(object sender, EventArgs e)
      {
        ImageButton btn = sender as ImageButton;
        RepeaterItem item = btn.NamingContainer as RepeaterItem;
        // DataItem is expected to be the address string; the item's naming container supplies it
        // during binding.
        btn.CommandArgument = item.DataItem as string;
      }

      private static void lit_DataBinding(object sender, EventArgs e)
      {
        Literal lit = sender as Literal;
        RepeaterItem item = lit.NamingContainer as RepeaterItem;
        // The address is HTML-encoded so that characters such as < or & show as text instead of
        // being read as markup.
        lit.Text = System.Web.HttpUtility.HtmlEncode(item.DataItem as string);
      }
    }

    private void OnDeleteWildcardAddress_Clicked(string wildcardAddress)
    {
      // With no subscriber, a click has no effect.
      if (DeleteWildcardAddress != null)
      {
        DeleteWildcardAddress(wildcardAddress);
      }
    }

    protected override void Render(HtmlTextWriter writer)
    {
      // The items' rows are wrapped in an outer table around the base output.
      writer.Write(@"<table cellpadding=""1"" cellspacing=""1"" style=""border-width:0px;""><tr><td>");
      base.Render(writer);
      writer.Write(@"</td></tr></table>");
    }
  }
}
