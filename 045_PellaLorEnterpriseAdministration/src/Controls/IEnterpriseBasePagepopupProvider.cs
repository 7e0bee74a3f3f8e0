namespace PellaLor.Enterprise.Administration.Controls
{
    /// <summary>
    /// Classes (for instance Web controls) that implement this interface
    /// provide PopUp boxes that should be positioned in the EnterpriseBase
    /// page.
    /// </summary>
    public interface IEnterpriseBasePagePopupProvider
    {
        /// <summary>
        /// Method for creation of the actual popup controls.
        /// </summary>
        void BuildPopups();
    }
}
