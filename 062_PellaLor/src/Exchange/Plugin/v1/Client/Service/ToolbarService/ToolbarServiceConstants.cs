/*
 * Holds the fixed Guid that identifies the toolbar service module, as a static field shared across
 * the process.
 */
using System;
using System.Runtime.InteropServices;

namespace PellaLor.Exchange.Plugin.v1.Client.Service.ToolbarService
{
    [ComVisible(false)]
    internal static class ToolbarServiceConstants
    {
        #region Constants

        public static Guid MODULE_GUID = new Guid("{5E250CA9-BD49-48ac-936E-BB2929BD1000}");

        #endregion Constants
    }
}
