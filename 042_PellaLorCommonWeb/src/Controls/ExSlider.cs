/*
 * Wraps a jQuery UI slider as a server control whose value survives postbacks through a hidden
 * input. CreateChildControls adds the hidden field and an empty literal. OnPreRender fills the
 * literal with the slider div and registers a script that builds the slider from the view-state
 * settings. While the user drags, the script copies the value into the hidden field and,
 * optionally, into one other control; on postback the hidden field's ValueChanged handler parses
 * it back into Value.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Globalization;
using PellaLor.Common.Drawing;

namespace PellaLor.Common.Web.Controls
{
    public sealed class ExSlider : JQueryUIControl
    {
        #region Private Constants

        private const int DEFAULT_MIN_VALUE = 0;
        private const int DEFAULT_MAX_VALUE = 100;
        private const int DEFAULT_VALUE = 50;
        private const int DEFAULT_STEP = 10;
        /// <summary>
        /// The default width is the full width of the container, 100 percent.
        /// </summary>
        private const double DEFAULT_WIDTH_IN_PERCENT = 100;

        #endregion

        #region Private Members

        private ExInputHidden _hidCtrl;
        private LiteralControl _litDiv;

        /// <summary>
        /// Optional target, such as a text box, whose client value is kept equal to the slider
        /// while it slides; only its ClientID is used.
        /// </summary>
        private Control _updateTextBoxOnSlideControl;

        #endregion

        #region Constructors

        public ExSlider()
        {
        }

        #endregion

        public Control UpdateTextBoxOnSlideControl
        {
            get
            {
                return this._updateTextBoxOnSlideControl;
            }
            set
            {
                this._updateTextBoxOnSlideControl = value;
            }
        }

        #region Public properties

        public bool Enabled
        {
            get
            {
                return GetBooleanViewState("enabled", true);
            }
            set
            {
                SetBooleanViewState("enabled", value);
            }
        }

        public Unit Width
        {
            get
            {
                return GetUnitViewState("width", Unit.Percentage(DEFAULT_WIDTH_IN_PERCENT));
            }
            set
            {
                SetUnitViewState("width", value);
            }
        }

        public ExSliderOrientationEnum Orientation
        {
            get
            {
                // Stored as an int in view state and cast back; any value other than Vertical
                // renders as horizontal.
                return (ExSliderOrientationEnum) GetInt32ViewState("orientation", (int)ExSliderOrientationEnum.Horizontal);
            }
            set
            {
                SetInt32ViewState("orientation", (int)value);
            }
        }

        public int Min
        {
            get
            {
                return GetInt32ViewState("min", DEFAULT_MIN_VALUE);
            }
            set
            {
                SetInt32ViewState("min", value);
            }
        }

        public int Max
        {
            get
            {
                return GetInt32ViewState("max", DEFAULT_MAX_VALUE);
            }
            set
            {
                SetInt32ViewState("max", value);
            }
        }

        public int Value
        {
            get
            {
                return GetInt32ViewState("value", DEFAULT_VALUE);
            }
            set
            {
                // The hidden field must exist before it can be written, so setting Value before
                // CreateChildControls has run builds the children first.
                EnsureChildControls();

                // Written with the invariant culture so the postback handler can parse it back the
                // same way.
                _hidCtrl.Value = value.ToString(CultureInfo.InvariantCulture);

                SetInt32ViewState("value", value);
            }
        }

        public int Step
        {
            get
            {
                return  GetInt32ViewState("step", DEFAULT_STEP);
            }
            set
            {
                SetInt32ViewState("step", value);
            }
        }

        #endregion
        #region Protected methods

        protected override void CreateChildControls()
        {
            _hidCtrl = new ExInputHidden();
            _hidCtrl.ID = "_hidCtrl";
            // On postback this handler turns the posted hidden value back into Value.
            _hidCtrl.ValueChanged += new EventHandler(_hidCtrl_ValueChanged);

            _litDiv = new LiteralControl();

            Controls.Add(_hidCtrl);
            Controls.Add(_litDiv);
            
            base.CreateChildControls();
        }

        private void _hidCtrl_ValueChanged(object sender, EventArgs e)
        {
            // A non-numeric posted value makes Int32.Parse throw a FormatException.
            Value = Int32.Parse((sender as ExInputHidden).Value, CultureInfo.InvariantCulture);
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);

            // The slider div id is the control's ClientID plus "_slider"; GetChangeValueJavaScript
            // builds the same id, so the two must change together.
            string clientID = this.ClientID + "_slider";

            _litDiv.Text =
                @"<div id=""" + clientID + @""" style=""width:" + this.Width + @";""></div>";

            // With the defaults the options read
            // value:50,min:0,max:100,step:10,orientation:'horizontal'. The slide callback copies
            // ui.value into the hidden input so it posts back, and a disabled slider is first
            // built and then disabled.
            string scriptText =
                "<script type=\"text/javascript\">\n<!--\njQuery(document).ready(function(){jQuery('#" + clientID + "').slider({" +
                "range:'min'," +
                "value:" + Value + "," +
                "min:" + Min + "," +
                "max:" + Max + "," +
                "step:" + Step + "," +
                "orientation:'" + GetOrientationString() + "'," +
                "animate:true," +
                "slide:function(event,ui){" +
                "jQuery('#" + this._hidCtrl.ClientID + "').val(ui.value);" +
                (this.UpdateTextBoxOnSlideControl != null ?
                ("jQuery('#" + this.UpdateTextBoxOnSlideControl.ClientID + "').val(ui.value);") :
                string.Empty) + "}" +
                "});" + (!Enabled ? "jQuery('#" + clientID + "').slider('disable');" : string.Empty) + "});\n// -->\n</script>";
            
            // The div id serves as the script key, so each slider instance registers its own
            // block.
            ASPNetHelper.RegisterClientScriptBlock(Page, clientID, scriptText);
        }

        private string GetOrientationString()
        {
            ExSliderOrientationEnum curOrEnum = this.Orientation;

            if (curOrEnum == ExSliderOrientationEnum.Vertical)
            {
                return "vertical";
            }
            return "horizontal";
        }
        #endregion

        #region Public methods

        /// <summary>
        /// Returns client script that moves the slider to newValue and writes it into the hidden
        /// field, so the new value also posts back; EnsureChildControls makes sure the hidden field
        /// exists before its ClientID is read.
        /// </summary>
        public string GetChangeValueJavaScript(int newValue)
        {
            this.EnsureChildControls();

            return @"jQuery('#" + this.ClientID + @"_slider').slider('value'," + newValue + @");jQuery('#" + this._hidCtrl.ClientID + @"').val(" + newValue + ");";
        }
        #endregion

    }
}
