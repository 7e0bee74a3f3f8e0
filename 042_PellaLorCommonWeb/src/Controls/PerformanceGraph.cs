/*
 * Renders a live performance graph as a sized div plus client script blocks that poll the server
 * and redraw the div. Every setting except LanguageID is kept in ViewState with a fixed default,
 * so it survives postbacks. CreateChildControls adds an empty literal. OnPreRender fills that
 * literal with the placeholder div, registers a per-page script holding the shared drawing
 * functions, and registers a per-instance script object named after the ClientID. On the client
 * each instance waits for the graphics library, fetches a value, appends it to a 40-point window
 * and redraws on a timer; joined graphs receive the same data instead of polling.
 */
using System;
using System.Drawing;
using System.Web;
using System.Web.UI;
using PellaLor.Common.Core;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.Resources;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.Plugin.v1.Client.Web.HttpHandler;

namespace PellaLor.Common.Web.Controls
{
	/// <summary>
	/// PerformanceGraph
	/// </summary>
	public sealed class PerformanceGraph : Control
	{
		private const int DEFAULT_WIDTH	= 400;
		private const int DEFAUTL_HEIGHT = 300;
		/// <summary>
		/// This is kept in a plain field, not in ViewState, so it returns to this value on every
		/// request unless it is set again.
		/// </summary>
		private int _languageID = 2057;

		private LiteralControl	_litCanvas;

		/// <summary>
		/// Indicates the language to use when rendering the control
		/// </summary>
		public int LanguageID
		{
			get
			{
				return _languageID;
			}
			set
			{
				_languageID = value;
			}
		}

		public PerformanceCounterTypeEnum PerformanceCounterType
		{
			get
			{
				object val = this.ViewState["PerformanceCounterType"];

				if(val == null)
					return PerformanceCounterTypeEnum.EngineCPU;

				return (PerformanceCounterTypeEnum)val;
			}
			set
			{
				this.ViewState["PerformanceCounterType"] = value;
			}
		}

		/// <summary>
		/// Pixel width of the canvas div. Any value set is held in ViewState and read back with
		/// Convert.ToInt32; otherwise 400 is returned. The client script reads the width back from
		/// the div's style to size the drawing.
		/// </summary>
		public int Width
		{
			get
			{
				object val = this.ViewState["Width"];

				if(val != null)
					return Convert.ToInt32(val);

				return PerformanceGraph.DEFAULT_WIDTH;
			}
			set
			{
				this.ViewState["Width"] = value;
			}
		}

		public int Height
		{
			get
			{
				object val = this.ViewState["Height"];

				if(val != null)
					return Convert.ToInt32(val);

				return PerformanceGraph.DEFAUTL_HEIGHT;
			}
			set
			{
				this.ViewState["Height"] = value;
			}
		}

		public UpdateSpeedEnum UpdateSpeed
		{
			get
			{
				object val = this.ViewState["UpdateSpeed"];

				if(val == null)
					return UpdateSpeedEnum.Normal;

				return (UpdateSpeedEnum)val;
			}
			set
			{
				this.ViewState["UpdateSpeed"] = value;
			}
		}

		/// <summary>
		/// Should the graph update all the time, or should a history be displayed?
		/// </summary>
		public GraphTypeEnum GraphType
		{
			get
			{
				object val = this.ViewState["GraphType"];

				if(val == null)
					return GraphTypeEnum.History;

				return (GraphTypeEnum)val;
			}
			set
			{
				this.ViewState["GraphType"] = value;
			}
		}

	

		public Color BackgroundColor
		{
			get
			{
				object val = this.ViewState["BackgroundColor"];

				if(val != null)
					return (Color)val;

				return Color.Black;
			}
			set
			{
				this.ViewState["BackgroundColor"] = value;
			}
		}

		public Color ForegroundColor
		{
			get
			{
				object val = this.ViewState["ForegroundColor"];

				if(val == null)
					return Color.Green;

				return (Color)val;
			}
			set
			{
				this.ViewState["ForegroundColor"] = value;
			}
		}

		public Color GraphColor
		{
			get
			{
				object val = this.ViewState["GraphColor"];

				if(val == null)
					return Color.Yellow;

				return (Color)val;
			}
			set
			{
				this.ViewState["GraphColor"] = value;
			}
		}


		/// <summary>
		/// Shares the data with another graph control
		/// </summary>
		public PerformanceGraph	Join
		{
			// Appends the other graph's ClientID to a comma separated list in this graph's
			// ViewState; joining graphs a and then b stores "a,b". The joined graph is flagged, so
			// its script skips polling and is redrawn with this graph's data instead.
			set
			{
				string shareDataWith = this.ViewState["ShareDataWith"] as string;
				
				if(shareDataWith == null)
				{
					shareDataWith	=	value.ClientID;
				}
				else
				{
					shareDataWith	+=	"," + value.ClientID;
				}

				this.ViewState["ShareDataWith"]= shareDataWith;


				value.IsBeingNotified	= true;
			}
		}

		/// <summary>
		/// Defines whether the data is being shared with another graph control
		/// </summary>
		private bool IsBeingNotified
		{
			get
			{
				object val = this.ViewState["IsBeingNotified"];

				// A missing entry counts as false.
				return val != null && Convert.ToBoolean(val);
			}
			set
			{
				this.ViewState["IsBeingNotified"] = value;
			}
		}


		/// <summary>
		/// Called by ASP.NET framework to create child controls - adds Literal control for the canvas
		/// </summary>
		protected override void CreateChildControls()
		{
			// call base class method
			base.CreateChildControls ();

			// create LITERAL control
			// -----------------------------------------------------------------
			_litCanvas	= new LiteralControl("");
			// OnPreRender writes into this literal, so it must exist before prerender. Its text is
			// the placeholder shown until the client script clears it.
			Controls.Add(_litCanvas);

			// tell ASP.NET that the child controls are created
			// -----------------------------------------------------------------
			ChildControlsCreated= true;
		}

		/// <summary>
		/// Builds the javascript initialization code for this control
		/// </summary>
		protected override void OnPreRender(EventArgs e)
		{
			// call base class method
			base.OnPreRender (e);

			// draw post-message
			// -----------------------------------------------------------------
			_litCanvas.Text	=	string.Format("<div id=\"{0}\" style=\"position:relative;width:{1}px;height:{2}px;\">{3}</div>",ClientID,Width,Height,CommonPhrases.GetText(LanguageID,27));


			// The shared block is registered only once per page under this key, however many
			// graphs the page holds.
			const string COMMON_OBJECT_JS_KEY	= "JS_PerformanceGraphCommonKey";

			// register general javascript
			// -----------------------------------------------------------------
			if(ASPNetHelper.IsClientScriptBlockRegistered(this.Page,COMMON_OBJECT_JS_KEY)==false)
			{
				// CalculateMinMax starts both bounds at 0, so the minimum never rises above 0 and
				// the maximum never falls below 0. The usage renderer draws a horizontal line
				// every 4 pixels and fills from the bottom up to height - height/(max/last). With
				// height 300, max 100 and a last value of 50, that is y 150; a last value of zero
				// sets it to height itself. The history renderer draws a 15 pixel grid, trims 7
				// pixels from the height and spaces points width/(len-1) apart, about 10.26 pixels
				// for width 400 and 40 points.
				string	script	=
	"<script type=\"text/javascript\">\n" +
	"<!--\n" +
	"CreateNamespace('PellaLor.Common.JavaScript.Controls.PerformanceCtrl',{_scriptLoaded:false,CalculateMinMax:function(arrData){var minmax=new Object();minmax.MinValue=0;minmax.MaxValue=0;for(i=0;i<arrData.length;++i){if(arrData[i]>minmax.MaxValue) minmax.MaxValue=arrData[i]; else if(arrData[i]<minmax.MinValue) minmax.MinValue=arrData[i];}return minmax;},UpdateGraphUsageCanvas:function(jsGfx,arrData,graphColor,backColor,foreColor,width,height,minValue,maxValue){jsGfx.clear();jsGfx.setColor(backColor);jsGfx.fillRect(0,0,width,height);var i;jsGfx.setColor(foreColor);jsGfx.setStroke(2);for(i=0;i<height;i+=4){jsGfx.drawLine(0,i,width-2,i);}if(arrData!=null && arrData.length!=0){var minY,maxY;if(isNaN(minValue) && isNaN(maxValue)){var minmax=this.CalculateMinMax(arrData);minY=minmax.MinValue;maxY=minmax.MaxValue;} else {minY=minValue;maxY=maxValue;}var val=(arrData[arrData.length-1]==0 ? height : height-(height/(maxY/arrData[arrData.length-1])));jsGfx.setColor(graphColor);for(i=height;i>=val;i-=4){jsGfx.drawLine(0,i,width-2,i);}}jsGfx.paint();},UpdateGraphHistoryCanvas:function(jsGfx,arrData,graphColor,backColor,foreColor,width,height,minValue,maxValue){jsGfx.clear();jsGfx.setStroke(1);jsGfx.setColor(backColor);jsGfx.fillRect(0,0,width,height);var i,x,y,lastX,lastY,factorX,maxY,minY,len;jsGfx.setColor(foreColor);for(i=0;i<height;i+=15){jsGfx.drawLine(0,i,width-1,i);} for(i=0;i<width;i+=15){jsGfx.drawLine(i,0,i,height-1);} if(arrData!=null){jsGfx.setColor(graphColor);height-=7;x=0;y=0;lastX=0;lastY=0;len=arrData.length;factorX=width/(len-1);maxY=0;minY=0;if(isNaN(minValue) && isNaN(maxValue)){var minmax=this.CalculateMinMax(arrData);minY=minmax.MinValue;maxY=minmax.MaxValue;} else {minY=minValue;maxY=maxValue;}var xPoints=new Array();var yPoints=new Array();for(i=0;i<len;++i){x=parseInt(i*factorX,10);y=(arrData[i]==0 ? height : height-(height/(maxY/arrData[i])));xPoints.push(x);yPoints.push(y);lastX=x;lastY=y;}jsGfx.drawPolyline(xPoints,yPoints);}jsGfx.paint();}});" +
	"jQuery.getScript('" + ResourceExtractionHttpHandler.BuildResourceUrl("PellaLor.Common.OpenSource.LGPL.Resources.Web.Scripts.JavaScript.wz_jsgraphics.js", "text/javascript", ResourceInfo.ResourceAssembly) + "', function(){PellaLor.Common.JavaScript.Controls.PerformanceCtrl._scriptLoaded=true;});\n" +
	"// -->\n" +
	"</script>";
				ASPNetHelper.RegisterClientScriptBlock(this.Page,COMMON_OBJECT_JS_KEY,script);
			}


			// register instance javascript
			// -----------------------------------------------------------------
			string	objNS		=	"PellaLor.Common.JavaScript.Controls.PerformanceCtrl." +  this.ClientID;
			// Initialize splits the joined ids. EnsureScript retries through AddCodeDispatch with
			// 100 until the shared library has loaded, then clears the placeholder text and polls
			// unless another graph notifies it. RetrieveData fetches from the Ajax handler,
			// redraws this graph and every joined graph, then reschedules itself with 2000.
			// UpdateCanvas ignores replies that do not parse as numbers, seeds 40 zeros, drops the
			// oldest point and appends the new one. It passes bounds 0 and 100, so values are
			// scaled against 100 rather than against the data's own range.
			string	classBody	=
			"<script type=\"text/javascript\">\n" +
			"<!--\n" +
			"CreateNamespace('" + objNS + "',{_canvasID:'" + this.ClientID + "',_type:" + ((ExEnum<byte>)this.PerformanceCounterType).Value + ",_updateSpeed:" + (byte)this.UpdateSpeed + ",_graphColor:'#" + Drawing.ColorHelper.ToHex(this.GraphColor) + "',_backColor:'#" + Drawing.ColorHelper.ToHex(this.BackgroundColor) + "',_foreColor:'#" + Drawing.ColorHelper.ToHex(this.ForegroundColor) + "',_jsGfx:null,_canvasObj:null,_arrData:null,_shareDataWidth:null,_isBeingNotified:" + (this.IsBeingNotified ? "true" : "false") + "," +
			"Initialize:function(){" +
			((this.ViewState["ShareDataWith"] == null) ? "" : objNS+"._shareDataWidth='"+this.ViewState["ShareDataWith"]+"'.split(',');") +
			objNS+".EnsureScript();},EnsureScript:function(){if(!PellaLor.Common.JavaScript.Controls.PerformanceCtrl._scriptLoaded) AddCodeDispatch(new CodeDispatchInformation('" + objNS + ".EnsureScript();',100)); else {this._canvasObj=jQuery('#'+" + objNS + "._canvasID);this._canvasObj.text('');this._canvasObj=this._canvasObj[0];this._jsGfx=new jsGraphics(this._canvasObj);this.UpdateCanvas(null);if(!this._isBeingNotified) this.RetrieveData();}},RetrieveData:function(){jQuery.get('PellaLor.axd?sfh=Ajax&func=performance&type='+this._type, function(data){" + objNS + ".UpdateCanvas(data);if(" + objNS + "._shareDataWidth!=null){for(var i=0;i<" + objNS + "._shareDataWidth.length;++i){var notifyNS='PellaLor.Common.JavaScript.Controls.PerformanceCtrl.'+" + objNS + "._shareDataWidth[i];eval(notifyNS).UpdateCanvas(data);}}AddCodeDispatch(new CodeDispatchInformation('" + objNS + ".RetrieveData();',2000));});},UpdateCanvas:function(data){var n=parseInt(data,10);if(!isNaN(n)){var width=parseInt(this._canvasObj.style.width,10);var height=parseInt(this._canvasObj.style.height,10);if(this._arrData==null){var i,len;len=40;this._arrData=new Array();for(var i=0;i<len;++i){this._arrData[i]=0;}}" +
				" this._arrData.shift();this._arrData.push(n);" +
				((byte)this.GraphType == (byte)GraphTypeEnum.History ? "PellaLor.Common.JavaScript.Controls.PerformanceCtrl.UpdateGraphHistoryCanvas(this._jsGfx,this._arrData,this._graphColor,this._backColor,this._foreColor,width,height,0,100);" : "PellaLor.Common.JavaScript.Controls.PerformanceCtrl.UpdateGraphUsageCanvas(this._jsGfx,this._arrData,this._graphColor,this._backColor,this._foreColor,width,height,0,100);") +
				"}}});jQuery(document).ready(function(){" + objNS + ".Initialize();});\n" +
			"// -->\n" +
			"</script>";

			// Keyed by the instance namespace, so each graph on the page registers its own block.
			ASPNetHelper.RegisterClientScriptBlock(this.Page,objNS,classBody);


			// Also adds the graphics library as a page script source, keyed by its resource name.
			ASPNetHelper.AddJavaScriptSource(this.Page,"PellaLor.Common.OpenSource.LGPL.Resources.Web.Scripts.JavaScript.wz_jsgraphics.js",ResourceExtractionHttpHandler.BuildResourceUrl("PellaLor.Common.OpenSource.LGPL.Resources.Web.Scripts.JavaScript.wz_jsgraphics.js", "text/javascript", ResourceInfo.ResourceAssembly));
		}

		/// <summary>
		/// Defines the update speed of the graph
		/// </summary>
		public enum UpdateSpeedEnum:byte
		{
			/// <summary>
			/// Cast to byte and written into the instance script as _updateSpeed.
			/// </summary>
			High	=	0,
			Normal	=	1,
			Low		=	2,
			Paused	=	3
		}

		public enum GraphTypeEnum:byte
		{
			History,
			/// <summary>
			/// Bandwidth shares this value, so it also selects the usage renderer in OnPreRender.
			/// </summary>
			Usage,
			/// <summary>
			/// The name the SMTP edition's performance page gives the usage graph.
			/// </summary>
			Bandwidth = Usage
		}
	}
}
