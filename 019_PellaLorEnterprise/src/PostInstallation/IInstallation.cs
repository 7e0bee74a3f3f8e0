using System.Windows.Forms;	

namespace PellaLor.Enterprise.PostInstallation 
{
	/// <summary>
	/// Interface that an installation page must implement.
	/// </summary>
	public interface IInstallation
	{
		/// <summary>
		/// Gets or sets the control that is to receive focus
		/// when the page is shown.
		/// </summary>
		Control FocusControl {get; set;}

		/// <summary>
		/// Called by the wizard around page transitions, so a page can refresh or save its state
		/// before it is shown, hidden or left backwards.
		/// </summary>
		void Prepare_Show();
		void Prepare_Hide();
		void Prepare_Back();
		
		bool CanSkip();
		void InitializeBase();
		bool DoWork();
		/// <summary>
		/// Asynchronous form of DoWork: the page signals start through beginDelegate and reports
		/// its result through endDelegate.
		/// </summary>
		void DoWork(ref BeginWorkDelegate beginDelegate, ref FinishedWorkDelegate endDelegate);
		/// <summary>
		/// Called when Next button is pressed.
		/// </summary>
		/// <returns>True to move to next page; false to remain on the current page.</returns>
		bool Next();

		/// <summary>
		/// Called when the Back button is pressed.
		/// </summary>
		/// <returns>True to move to the previous page; False to remain on the current page.</returns>
		bool Back();

		/// <summary>
		/// Called to find out if the task has finished.
		/// </summary>
		/// <returns>True to indicate that the task is finished and does 
		/// not need to be called again to do more work.</returns>
		bool IsFinished();
		
		/// <summary>
		/// Validates the data on the current page.
		/// </summary>
		/// <returns>True if data passed validation.</returns>
		bool ValidateData();
	}

	public delegate void BeginWorkDelegate();
	/// <summary>
	/// retval carries the same success flag the synchronous DoWork returns.
	/// </summary>
	public delegate void FinishedWorkDelegate(bool retval);
}
