/*
 * Renders a two-thumb jQuery UI range slider and carries its two values through hidden inputs.
 * CreateChildControls adds the two hidden fields and a literal. OnPreRender writes the container
 * div into the literal and registers a script that builds the slider from the view-state settings
 * and the current hidden values. Dragging copies both values into the hidden fields, so they post
 * back and ValueOne and ValueTwo read them on the server. Optional linked textboxes are updated
 * too and, when enabled, can push typed values back into the slider.
 */
using System;
using System.Globalization;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace PellaLor.Common.Web.Controls
{
  /// <summary>A single-thumb or multiple-thumb slider and makes selected value(s) available to form elements for submission to the server.</summary>
  public sealed class ExRangeSlider : JQueryUIControl
  {
    /// <summary>
    /// Defaults used when the view state or hidden field holds nothing: a 0..100 range in steps of
    /// 10, with both thumbs at 50 until values are posted or set.
    /// </summary>
    private const int DEFAULT_MIN_VALUE = 0;
    private const int DEFAULT_MAX_VALUE = 100;
    private const int DEFAULT_VALUE = 50;
    private const int DEFAULT_STEP = 10;
    private const double DEFAULT_WIDTH_IN_PERCENT = 100d;

    /// <summary>
    /// Hidden inputs holding the first and second thumb values; the client slide handler writes
    /// into them so the values come back on postback.
    /// </summary>
    private ExInputHidden _hidValueOneCtrl;
    private ExInputHidden _hidValueTwoCtrl;
    /// <summary>
    /// Receives the slider container div markup in OnPreRender.
    /// </summary>
    private LiteralControl _litDiv;
    /// <summary>
    /// Optional controls whose client ids the script uses to mirror each thumb value and, with
    /// UpdateSliderOnTextboxUpdate, to read typed values back.
    /// </summary>
    private Control _updateFirstTextBoxOnSlideControl;
    private Control _updateSecondTextBoxOnSlideControl;

    /// <summary>Creates a new instance of <see cref="ExRangeSlider"/> class.</summary>
    public ExRangeSlider() { }

    /// <summary>When the control is moved this control is updated. Used for updating natural language "slider" control.</summary>
    public Control UpdateFirstTextBoxOnSlideControl
    {
      get { return _updateFirstTextBoxOnSlideControl; }
      set { _updateFirstTextBoxOnSlideControl = value; }
    }

    /// <summary>When the control is moved this control is updated.  Used for updating natural language "slider" control.</summary>
    public Control UpdateSecondTextBoxOnSlideControl
    {
      get { return _updateSecondTextBoxOnSlideControl; }
      set { _updateSecondTextBoxOnSlideControl = value; }
    }

    /// <summary>Enables/disables slider.</summary>
    public bool Enabled
    {
      get { return GetBooleanViewState("enabled", true); }
      set { SetBooleanViewState("enabled", value); }
    }

    /// <summary>Gets or sets width of control.</summary>
    public Unit Width
    {
      // With nothing stored, the div style gets a width of 100%.
      get { return GetUnitViewState("width", Unit.Percentage(DEFAULT_WIDTH_IN_PERCENT)); }
      set { SetUnitViewState("width", value); }
    }

    /// <summary>Vertical or Horizontal orientation.</summary>
    public ExSliderOrientationEnum Orientation
    {
      get { return GetViewStateValue("orientation", ExSliderOrientationEnum.Horizontal); }
      set { SetViewStateValue("orientation", value); }
    }

    /// <summary>Minimum valid value.</summary>
    public int Min
    {
      get { return GetInt32ViewState("min", DEFAULT_MIN_VALUE); }
      set { SetInt32ViewState("min", value); }
    }

    /// <summary>Maximum valid value.</summary>
    public int Max
    {
      get { return GetInt32ViewState("max", DEFAULT_MAX_VALUE); }
      set { SetInt32ViewState("max", value); }
    }

    /// <summary>First value for <see cref="ExRangeSlider"/>.</summary>
    public int ValueOne
    {
      get
      {
        // Child controls must exist before the hidden field is read. An empty value gives 50, and
        // any other text is parsed with Convert.ToInt32, which throws FormatException when it is
        // not a number.
        EnsureChildControls();
        string strValueOne = _hidValueOneCtrl.Value;
        return string.IsNullOrEmpty(strValueOne) ? DEFAULT_VALUE : Convert.ToInt32(strValueOne);
      }
      set
      {
        EnsureChildControls();
        // Stored as invariant-culture digits so the getter parses it back to the same number.
        _hidValueOneCtrl.Value = Convert.ToString(value.ToString(CultureInfo.InvariantCulture));
      }
    }

    /// <summary>Second value for <see cref="ExRangeSlider"/>.</summary>
    public int ValueTwo
    {
      get
      {
        // Same rules as ValueOne, applied to the second thumb.
        EnsureChildControls();
        string strValueTwo = _hidValueTwoCtrl.Value;
        return string.IsNullOrEmpty(strValueTwo) ? DEFAULT_VALUE : Convert.ToInt32(strValueTwo);
      }
      set
      {
        EnsureChildControls();
        _hidValueTwoCtrl.Value = Convert.ToString(value.ToString(CultureInfo.InvariantCulture));
      }
    }

    /// <summary>Determines whether or not the handles snap to the values based on the step setting.</summary>
    public int Step
    {
      get { return GetInt32ViewState("step", DEFAULT_STEP); }
      set { SetInt32ViewState("step", value); }
    }

    /// <summary>Enables/disables updating of slider whens values in textboxes are updated. Disable this feaure if textboxes are natural language disabled.</summary>
    public bool UpdateSliderOnTextboxUpdate
    {
      get { return GetBooleanViewState("UpdateSliderOnTextboxUpdate", false); }
      set { SetBooleanViewState("UpdateSliderOnTextboxUpdate", value); }
    }

    /// <summary>CreateChildControls.</summary>
    protected override void CreateChildControls()
    {
      _hidValueOneCtrl = new ExInputHidden();
      // Fixed ids keep the hidden fields' client ids the same across requests, which both the
      // posted-value binding and the generated script rely on.
      _hidValueOneCtrl.ID = "_hidValueOneCtrl";
      _hidValueTwoCtrl = new ExInputHidden();
      _hidValueTwoCtrl.ID = "_hidValueTwoCtrl";
      _litDiv = new LiteralControl();

      Controls.Add(_hidValueOneCtrl);
      Controls.Add(_hidValueTwoCtrl);
      Controls.Add(_litDiv);
      base.CreateChildControls();
    }

    /// <summary>Renders the slider container and registers the slider script.</summary>
    /// <param name="e">EventArgs.</param>
    protected override void OnPreRender(EventArgs e)
    {
      base.OnPreRender(e);

      // Example: a ClientID of "rs1" gives the div id "rs1_slider" and the textbox update function
      // "rs1_sliderUpdateRangeSliderValues".
      string strDivId = ClientID + "_slider";
      _litDiv.Text = "<div id=\"" + strDivId + "\" style=\"width:" + Width + ";\"></div>";
      // The script builds the slider with range:true and the current ValueOne and ValueTwo. On
      // slide it copies ui.values[0] and ui.values[1] into the hidden fields and the linked
      // controls. When not Enabled, the slider is created and then disabled. When Enabled and
      // UpdateSliderOnTextboxUpdate, each linked control calls the update function on blur or
      // Enter (keyCode 13). That global function parses the textbox in base 10, keeps the current
      // slider value when parsing gives NaN, writes the result to the hidden field and sets both
      // slider values.
      string strScriptContent = @"<script type=""text/javascript"">
<!--
jQuery(document).ready(function(){jQuery('#" + strDivId + @"').slider({range:true,values:[" + ValueOne + @"," + ValueTwo + @"],min:" + Min + @",max:" + Max + @",step:" + Step + @",orientation:'" + GetOrientationString() + @"',animate:true,slide:function(event,ui){jQuery('#" + _hidValueOneCtrl.ClientID + @"').val(ui.values[0]);jQuery('#" + _hidValueTwoCtrl.ClientID + @"').val(ui.values[1]);" + (UpdateFirstTextBoxOnSlideControl != null ? "jQuery('#" + UpdateFirstTextBoxOnSlideControl.ClientID + "').val(ui.values[0]);" : string.Empty) + (UpdateSecondTextBoxOnSlideControl != null ? "jQuery('#" + UpdateSecondTextBoxOnSlideControl.ClientID + "').val(ui.values[1]);" : string.Empty) + @"}});" + (!Enabled ? "jQuery('#" + strDivId + "').slider('disable');" : string.Empty) +
(Enabled && UpdateSliderOnTextboxUpdate ? ((UpdateFirstTextBoxOnSlideControl != null ? "jQuery('#" + UpdateFirstTextBoxOnSlideControl.ClientID + "').blur(function(){" + strDivId + "UpdateRangeSliderValues();}).keyup(function(e){if(e.keyCode==13){" + strDivId + "UpdateRangeSliderValues();}});" : string.Empty) + (UpdateSecondTextBoxOnSlideControl != null ? "jQuery('#" + UpdateSecondTextBoxOnSlideControl.ClientID + "').blur(function(){" + strDivId + "UpdateRangeSliderValues();}).keyup(function(e){if(e.keyCode==13){" + strDivId + "UpdateRangeSliderValues();}});" : string.Empty)) : string.Empty) +
@"});" + (Enabled && UpdateSliderOnTextboxUpdate ? ("function " + strDivId + "UpdateRangeSliderValues(){var objSlider=jQuery('#" + strDivId + "');var values=objSlider.slider('option','values');" + (UpdateFirstTextBoxOnSlideControl != null ? "var v0=parseInt(jQuery('#" + UpdateFirstTextBoxOnSlideControl.ClientID + "').val(),10);if(!isNaN(v0)){values[0]=v0;}jQuery('#" + _hidValueOneCtrl.ClientID + "').val(values[0]);" : string.Empty) + (UpdateSecondTextBoxOnSlideControl != null ? "var v1=parseInt(jQuery('#" + UpdateSecondTextBoxOnSlideControl.ClientID + "').val(),10);if(!isNaN(v1)){values[1]=v1;}jQuery('#" + _hidValueTwoCtrl.ClientID + "').val(values[1]);" : string.Empty) + @"objSlider.slider('option','values',[values[0],values[1]]);}") : string.Empty) + @"
// -->
</script>";
      // The div id is passed as the registration key, so each slider instance has its own block.
      ASPNetHelper.RegisterClientScriptBlock(Page, strDivId, strScriptContent);
    }

    private string GetOrientationString()
    {
      // Any orientation other than Vertical produces 'horizontal'.
      switch (Orientation)
      {
        case ExSliderOrientationEnum.Vertical:
          return "vertical";
        default:
          return "horizontal";
      }
    }
  }
}
