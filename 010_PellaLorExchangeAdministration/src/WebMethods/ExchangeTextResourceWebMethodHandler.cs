/*
 * Exchange variant of the text resource web method handler; it adds no entries of its own to the
 * text resource map and only defers to the base class.
 */
using System.Collections.Generic;
using PellaLor.Exchange.Administration.Resources.Text;
using PellaLor.Enterprise.Administration.WebMethods;

namespace PellaLor.Exchange.Administration.WebMethods
{
    public class ExchangeTextResourceWebMethodHandler : BaseTextResourceWebMethodHandler
    {
        #region Constructors

        #region internal ExchangeTextResourceWebMethodHandler()
        /// <summary>
        /// Internal, so only code in this assembly can create the handler, although the type itself
        /// is public.
        /// </summary>
        internal ExchangeTextResourceWebMethodHandler()
        {
        }
        #endregion

        #endregion

        #region Override methods

        #region protected override void InitializeTextResourceMap(Dictionary<string, string[]> textResourceMap)
        protected override void InitializeTextResourceMap(Dictionary<string, string[]> textResourceMap)
        {
            base.InitializeTextResourceMap(textResourceMap);
        }
        #endregion

        #endregion
    }
}
