using PellaLor.Common.Datatypes;

namespace PellaLor.Common.Web.Controls
{
  /// <summary>
  /// Adds no children of its own; child creation is left to the base control.
  /// </summary>
  public sealed class LiveChatCtrl : BaseControl
  {
    /// <summary>Initializes a new instance of the <see cref="LiveChatCtrl"/> class.</summary>
    public LiveChatCtrl() { }

    /// <summary>
    /// Read and written nowhere in this class.
    /// </summary>
    private TriState ValidChatUrl { get; set; }

    /// <summary>CreateChildControls.</summary>
    protected override void CreateChildControls()
    {
      base.CreateChildControls();
    }
  }
}
