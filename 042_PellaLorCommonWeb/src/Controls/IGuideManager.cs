using System;

using PellaLor.Common.Datatypes;

using System.Web.UI;

namespace PellaLor.Common.Web.Controls
{
    /// <summary>
    /// Defines methods for the guide system manager.
    /// </summary>
    public interface IGuideManager
    {
        /// <summary>
        /// Opens up a message box.
        /// </summary>
        /// <param name="message"></param>
        void ShowModalDialog(String message);

        /// <summary>
        /// activates the given control with the given parameter.
        /// 
        /// E.g.:
        /// Tab.ActiveTab(3)
        /// </summary>
        /// <param name="ctrl"></param>
        /// <param name="parameter"></param>
        void Activate(Control ctrl, string parameter);

        /// <summary>
        /// Move a div directly under an other div
        /// </summary>
        /// <param name="what"></param>
        /// <param name="where"></param>
        void Move(Control what, Control where);

        /// <summary>
        /// Move a div directly under an other div
        /// </summary>
        /// <param name="what"></param>
        /// <param name="where"></param>
        void Move(String what, String where);

        /// <summary>
        /// Move whatID to whereID.  Useful for moving Help text to an
        /// element that is not a control on the server side (E.g. a form)
        /// </summary>
        /// <param name="whatID"></param>
        /// <param name="whereID"></param>
        /// <param name="xShift">Number of pixels to shift helptext horizontally after moving it</param>
        /// <param name="yShift">Number of pixels to shift helptext vertically after moving it</param>
        void Move(String whatID, String whereID, int xShift, int yShift);

        /// <summary>
        /// Clears the previous message of the replace the whole control with a message.
        /// </summary>
        /// <param name="where">The control on which we show a message.</param>
        /// <param name="message"></param>
        /// <param name="interval">Seconds</param>
        void ShowMessage(Control where, String message, int interval);

        /// <summary>
        /// Same as the Control overload, but the target is given as a string.
        /// </summary>
        void ShowMessage(String where, String message, int interval);

        /// <summary>
        /// Overload with no interval argument.
        /// </summary>
        void ShowMessage(String where, String message);

        /// <summary>
        /// The click variants take no interval.
        /// </summary>
        void ShowMessageWithClick(Control where, String message);

        void ShowMessageWithClick(String where, String message);

        /// <summary>
        /// SetAbsPosition and MoveToAbsPosition take top before left. This is the reverse of the
        /// xShift, yShift order used by Move.
        /// </summary>
        void SetAbsPosition(String what, int top, int left);

        void MoveToAbsPosition(String what, int top, int left);

        /// <summary>
        /// SetVisible and SetInvisible address the element by string only; there are no Control
        /// overloads.
        /// </summary>
        void SetVisible(String what);

        void SetInvisible(String what);

        /// <summary>
        /// Stop sending commands until the given time elapsed.
        /// </summary>
        /// <param name="interval">Seconds</param>
        void Wait(int interval);

        /// <summary>
        /// Displays the specified URL in the current browser.
        /// </summary>
        /// <param name="url"></param>
        void Redirect(String url);

        /// <summary>
        /// Change the index of the select control (dropdown box)
        /// </summary>
        /// <param name="controlClientId"></param>
        /// <param name="index"></param>
        void ChangeSelectIndex(String controlClientId, int index);

        /// <summary>
        /// Takes script text as a string, for client actions that none of the specific commands
        /// above cover.
        /// </summary>
        void ExecuteJavaScript(String js);

        /// <summary>
        /// Determines whether the guide system should work or should not.
        /// Some pages are more sensitive than others to changes.
        /// If ShowGuide = false, do not try to execute commands, simply end the communication with the client.
        /// </summary>
        bool ShowGuide { get; }

        /// <summary>
        /// One guide have a sequence of commands. A new guide manager instance
        /// restart the counter of the commands from 0. This commands executes
        /// commands from the start. Example: StartComamndNumber = 5;
        /// </summary>
        int StartCommandNumber { get; set; }

        /// <summary>
        /// One guide have a sequence of commands. A new guide manager instance
        /// restart the counter of the commands from 0.
        /// This commands end the execution at a certain point.
        /// Example: EnaCommandNumber = 20;
        /// </summary>
        int EndCommandNumber { get; set; }

        /// <summary>
        /// Returns the current command index that is being executed at the moment or about to be executed.
        /// </summary>
        int CurrentCommandNumber { get; }

        /// <summary>
        /// Returns the client-side ID of drop down window where helptext are positioned.
        /// </summary>
        string HelpTextID { get; }

        /// <summary>
        /// Returns the name of the client-side image where the arrowed image is positioned.
        /// </summary>
        string ArrowID { get; }
    }
}
