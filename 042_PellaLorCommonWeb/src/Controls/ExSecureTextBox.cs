using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using PellaLor.Common.Web.Security;

namespace PellaLor.Common.Web.Controls
{
  /// <summary>
  /// This class represents the secure textbox. This is a textbox where values get encrypted on serialization to the client
  /// and deserialized on submission from the client.
  /// </summary>
  public sealed class ExSecureTextBox : Control, INamingContainer
  {
    /// <summary>
    /// This enum defines the available TextModes for exSecureTextBox
    /// </summary>
    public enum TextModeEnum : byte
    {
      Normal = 1,
      Password = 2,
      // the name the SMTP edition's reset-password dialog gives a box shown as typed
      EditBox = Normal
    }

    private ExTextBox _txtSecure;
    private ExInputHidden _hidSecure;
    private string _text = string.Empty;
    
    #region Properties

    /// <summary>
    /// This property accesses the enabled state of the inner textbox of the exSecureTextBox.
    /// </summary>
    public bool Enabled
    {
      get
      {
        EnsureChildControls();
        return _txtSecure.Enabled;
      }
      set
      {
        EnsureChildControls();
        _txtSecure.Enabled = value;
      }
    }

    /// <summary>
    /// This class represents the watermark on the innertextbox of theexSecureTextBox
    /// </summary>
    public string WaterMarkText
    {
      get
      {
        EnsureChildControls();
        return _txtSecure.WaterMarkText;
      }
      set
      {
        EnsureChildControls();
        _txtSecure.WaterMarkText = value;
      }
    }

    /// <summary>
    /// This property returns the style of the innertextbox of the exSecureTextBox
    /// </summary>
    public CssStyleCollection Style
    {
      get
      {
        EnsureChildControls();
        return _txtSecure.Style;        
      }
    }
    
    /// <summary>
    /// This property accesses the maximum length of the string for the secure text box.
    /// </summary>
    public int MaxLength
    {
      get
      {
        EnsureChildControls();
        return _txtSecure.MaxLength;
      }
      set
      {
        EnsureChildControls();
        _txtSecure.MaxLength = value;
      }
    }
    
    /// <summary>
    /// This property returns wether the secure textbox is empty or not
    /// </summary>
    public bool IsEmpty
    {
      get
      {
        // This reads the hidden field, creating the children first if they do not exist yet.
        EnsureChildControls();
        return String.IsNullOrEmpty(_hidSecure.Value);
      }
    }

    /// <summary>
    /// This property accesses the text in the secure textbox.
    /// </summary>
    public string Text
    {
      get
      {
        // An empty cache means either nothing was decrypted yet or the box really is empty, so the
        // hidden field is checked again in both cases.
        if (String.IsNullOrEmpty(_text))
        {
          EnsureChildControls();
          string val = _hidSecure.Value;
          if (!string.IsNullOrEmpty(val))
          {
            // The decrypted value is cached in _text, so later reads skip decryption until the
            // setter replaces it.
            _text = EncryptionProvider.Current.AsymmetricDecryptString(val);
          }
        }
        return _text;
      }
      set
      {
        EnsureChildControls();
        _text = value;
        // Only the ciphertext reaches the hidden field; an empty or null value leaves the field
        // empty rather than encrypting nothing.
        _hidSecure.Value = !string.IsNullOrEmpty(value) ? EncryptionProvider.Current.AsymmetricEncryptString(value) : string.Empty;
      }
    }

    /// <summary>
    /// This property accesses the width of the secure textbox.
    /// </summary>
    public Unit Width
    {
      get
      {
        object widthObj = ViewState["Width"];
        if (widthObj == null)
        {
          // The default is 200 pixels, and CreateChildControls copies it to the inner textbox when
          // no width was stored.
          return 200;
        }
        else
        {
          return (Unit)widthObj;
        }
      }
      set
      {
        EnsureChildControls();
        // The width is kept in view state so CreateChildControls can apply it again on a postback
        // before the setter runs.
        ViewState["Width"] = value;
        _txtSecure.Width = value;
      }
    }

    /// <summary>
    /// This property accesses the mode of the secure textbox.
    /// </summary>
    public TextModeEnum TextMode
    {
      get
      {
        object textModeObj = ViewState["TextMode"];
        if (textModeObj == null)
        {
          return TextModeEnum.Normal;
        }
        else
        {
          return (TextModeEnum)textModeObj;          
        }
      }
      set
      {
        EnsureChildControls();
        ViewState["TextMode"] = value;
        // Only Normal maps to a single-line box; every other enum value becomes a password box.
        _txtSecure.TextMode = value == TextModeEnum.Normal ? TextBoxMode.SingleLine : TextBoxMode.Password;
      }
    }

    #endregion Properties

    /// <summary>
    /// Overriden implementaiton of CreateChildControls.
    /// </summary>
    protected override void CreateChildControls()
    {
      base.CreateChildControls();
      _txtSecure = new ExTextBox();
      _txtSecure.ID = "_txtSecure";
      _txtSecure.Width = Width;
      Controls.Add(_txtSecure);
      
      _hidSecure = new ExInputHidden();
      _hidSecure.ID = "_hidSecure";
      Controls.Add(_hidSecure);
    }

    protected override void OnPreRender(EventArgs e)
    {
      base.OnPreRender(e);
      bool needRegisterSetValues = false;
      if (!String.IsNullOrEmpty(Text))
      {
        if (TextMode == TextModeEnum.Password)
        {
          // A password box must never send plaintext back, so the visible text is cleared and only
          // the encrypted hidden value is sent.
          _txtSecure.Text = string.Empty;
          _txtSecure.TextMode = TextBoxMode.Password;
          _hidSecure.Value = EncryptionProvider.Current.AsymmetricEncryptString(Text);
        }
        else
        {
          _txtSecure.TextMode = TextBoxMode.SingleLine;
          // In normal mode the value is filled in by the browser after an AJAX decryption call,
          // rather than being written into the page as plaintext.
          needRegisterSetValues = !string.IsNullOrEmpty(_txtSecure.Text) || !string.IsNullOrEmpty(Text);
        }
      }
      else
      {
        _txtSecure.Text = string.Empty;
        _hidSecure.Value = string.Empty;
      }

      // The shared functions and the RSA public key are emitted once per page, however many secure
      // text boxes the page holds.
      if (!ASPNetHelper.IsClientScriptBlockRegistered(Page, "EncryptSecureTextBox"))
      {
        string[] publicKey = EncryptionProvider.Current.GetPublicKey();
        // On submit every registered box with text is encrypted into its hidden field. For
        // decryption the browser sends all hidden values joined with '_' and a one-off RSA-wrapped
        // key, then splits the reply on '_' in the same order as the registration list.
        string funcScript =
          "<script type=\"text/javascript\">\n<!--\n" +
          "var _encryptSecureTextBoxCtrlArray=new Array();" +
          "var _decryptSecureTextBoxCtrlArray=new Array();" +
          "var _rsa_E='" + publicKey[0] + "';" +
          "var _rsa_N='" + publicKey[1] + "';" +
          "function EncryptSecureTextBoxRegisterControl(txtID,hidID){" +
          "_encryptSecureTextBoxCtrlArray.push(new Array(txtID,hidID));}" +
          "function EncryptSecureTextboxRegisterControlForDecrypt(txtID,hidID){" +
          "_decryptSecureTextBoxCtrlArray.push(new Array(txtID,hidID));}" +
          "function EncryptSecureTextBoxesWithRSAParamsSubmit()" +
            "{" +
            "if(_encryptSecureTextBoxCtrlArray.length!=0)" +
              "{" +
              "for (var n in _encryptSecureTextBoxCtrlArray)" +
                "{" +
                "var objCtrlID = _encryptSecureTextBoxCtrlArray[n][0];" +
                "var hidCtrlID = _encryptSecureTextBoxCtrlArray[n][1];" +
                "var objCtrl = document.getElementById(objCtrlID);" +
                "var objHiddenCtrl = document.getElementById(hidCtrlID);" +
                "if (objCtrl != null && objHiddenCtrl != null)" +
                  "{" +
                  "var clearTxtValue = objCtrl.value;" +
                  "if (clearTxtValue != null && clearTxtValue.length != 0)" +
                    "{" +
                    "PellaLor.Common.JavaScript.EncryptTextFieldWithRSAParams(objCtrlID, hidCtrlID, _rsa_E, _rsa_N);" +
                    "}" +
                  "}" +
                "}" +
              "}" +
            "return true;" +
            "}" +
            "function EncryptSecureTextBoxCancel()" +
            "{" +
            "for(var n in _encryptSecureTextBoxCtrlArray)" +
            "{" +
            "var objCtrlID = _encryptSecureTextBoxCtrlArray[n][0];" +
            "var hidCtrlID = _encryptSecureTextBoxCtrlArray[n][1];" +
            "EncryptSecureTextBoxCancelCallback(objCtrlID,hidCtrlID);" +
            "}}" +
            "function EncryptSecureTextBoxCancelCallback(txtID,hidID){" +
            "var objCtrl=document.getElementById(txtID);" +
            "objCtrl.value='';" +
            "var objCtrl=document.getElementById(hidID);" +
            "objCtrl.value='';" +
            "}" +
            "function EncryptSecureTextBoxInitializeValues()" +
            "{" +
              "var str='';" +
              "for(var n in _decryptSecureTextBoxCtrlArray)" +
              "{" +
                "var hidCtrlID=_decryptSecureTextBoxCtrlArray[n][1];" +
                "var hidCtrl=jQuery('#'+hidCtrlID);" +
                "str+=hidCtrl.val()+'_';" +
              "}" +
            "if(str.length!=0)" +
              "{" +
                "SfCJS.DefaultWaitDialog(true);" +
                "var salt=Crypto.util.randomBytes(16);" +
                "var pwd=Crypto.PBKDF2(Crypto.util.randomBytes(16), salt, 16,{asBytes:true});" +
                "var enc=SfCJS.EncryptTextWithRSAParams(" +
                "Crypto.util.bytesToBase64(pwd), " +
                "_rsa_E, " +
                "_rsa_N);" +
                "jQuery.ajax(" +
                "{url:" +
                "'PellaLor.axd?sfh=Ajax&func=getsectxtval&enc='+enc+'&data='+str," +
                "async:false," +
                "success:" +
                "function(data)" +
                "{" +
                  "var sp=data.split('_');" +
                  "var idx=0;" +
                  "for(var n in _decryptSecureTextBoxCtrlArray)" +
                  "{" +
                    "var ctrlID=_decryptSecureTextBoxCtrlArray[n][0];" +
                    "var ctrl=jQuery('#'+ctrlID);" +
                    "ctrl.val(Crypto.MARC4.decrypt(sp[idx],pwd));" +
                    "ctrl.trigger('customUpdate');" +
                    "++idx;" +
                  "}" +
                "}" +
                "});" +
                "SfCJS.DefaultWaitDialog(false);" +
              "}" +
            "}" +
            "jQuery(document).ready(function(){jQuery('form').submit(function()" +
            "{EncryptSecureTextBoxesWithRSAParamsSubmit();return true;});});" +
          "\n// -->\n</script>";

        ASPNetHelper.RegisterClientScriptBlock(
          Page,
          "EncryptSecureTextBox",
          funcScript);

        // The startup block is registered with an order just below int.MaxValue so it runs after
        // the per-control registrations have filled the decrypt list.
        ASPNetHelper.RegisterClientScriptBlock(
          Page,
          "EncryptSecureTextBoxStartup",
          "<script type=\"text/javascript\">\n<!--\n" +
          "jQuery(document).ready(function(){EncryptSecureTextBoxInitializeValues();});\n// -->\n</script>",
          int.MaxValue - 1);
      }

      // The key includes ClientID so each box on the page registers its own textbox and hidden
      // field pair.
      ASPNetHelper.RegisterClientScriptBlock(
        Page,
          "EncryptSecureTextBox" + ClientID,
        "<script type=\"text/javascript\">\n<!--\n" +
        "jQuery(document).ready(function(){EncryptSecureTextBoxRegisterControl(" +
        "'" + _txtSecure.ClientID + "'," +
        "'" + _hidSecure.ClientID + "');" + 
        (needRegisterSetValues ? "EncryptSecureTextboxRegisterControlForDecrypt(" +
        "'" + _txtSecure.ClientID + "'," +
        "'" + _hidSecure.ClientID + "');" : string.Empty) +
        "});" +
        "\n// -->\n</script>");

      // The crypto library script supplies the Crypto object that the decryption code uses;
      // without a header control it is not added here.
      BaseHeaderCtrl header = ASPNetHelper.GetHeaderControl(Page);
      if (header != null)
      {
        header.AddJavaScriptSource(
          "PellaLor.Common.Resources.Web.Scripts.JavaScript.2.0.0-crypto-sha1-hmac-pbkdf2-marc4.js",
          PellaLor.Common.Plugin.v1.Client.Web.HttpHandler.ResourceExtractionHttpHandler.BuildResourceUrl(
          "PellaLor.Common.Resources.Web.Scripts.JavaScript.2.0.0-crypto-sha1-hmac-pbkdf2-marc4.js", "text/javascript", PellaLor.Common.Resources.ResourceInfo.ResourceAssembly));
      }
    }

    /// <summary>
    /// Gets the script that should be hooked up to the oncancel button to cancel the textbox.
    /// </summary>
    /// <param name="ctrlButton"></param>
    /// <returns></returns>
    public string GetOnCancelScript(ExImageButton ctrlButton)
    {
      // The boxes are cleared in the browser before the postback so that a cancel sends no typed
      // value.
      return "EncryptSecureTextBoxCancel();" + ctrlButton.PostBackEventReference;
    }

    /// <summary>
    /// Returns the inner textbox. This property should not be used unless it is absolutely necessary. 
    /// This property is primarily used for unit tests.
    /// </summary>
    public ExTextBox InnerTextbox
    {
      get
      {
        return _txtSecure;
      }
    }

  }
}
