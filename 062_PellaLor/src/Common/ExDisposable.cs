using System;
using System.Runtime.InteropServices;
namespace PellaLor.Common
{
    /// <summary>
    /// Abstract class with basic Diposable pattern (please override the Dispose(bool) method to ensure correct disposing)
    /// </summary>
    [ComVisible(false)]
	public abstract class ExDisposable : IExDisposable
    {
		private bool _isDisposed;
		
		/// <summary>
        /// A template method which subclasses should override for implementing their own proper Dispose method
        /// </summary>
		/// <param name="disposing">if true, managed resource you want to dispose</param>
		protected abstract void Dispose(bool disposing);
		

		private readonly bool _callDisposeInFinalizer = true;

		/// <summary>
		/// Constructor calls the default implementation of class
		/// </summary>
		protected ExDisposable()
		{}

		/// <summary>
		/// Constructor allows the setting of whether finalizer should call Dipose
		/// </summary>
		/// <param name="callDisposeInFinalizer"> If your dispose method is not safe to be called in a finalizer context then disable  
		///		this so that only Dispose(false) is called from your finalizer. </param>
		protected ExDisposable(bool callDisposeInFinalizer)
		{
			_callDisposeInFinalizer = callDisposeInFinalizer;
		}
    

		/// <summary>
		/// finalizer for the managed wrapper class
		/// </summary>
		~ExDisposable()
		{
			// With callDisposeInFinalizer false, the finalizer does not call Dispose(false) at
			// all.
			if (_callDisposeInFinalizer)
				Dispose(false);

			_isDisposed = true;
		}

		/// <summary>
        /// A method for the programmer to call when the instance is no longer needed
        /// </summary>
		public virtual void Dispose()
		{
			if  ( !_isDisposed )
			{
				// Set before Dispose(true) so a reentrant call returns at once. If Dispose(true)
				// throws, finalization is not suppressed and Dispose(false) may still run later.
				_isDisposed = true;
				Dispose(true);
				GC.SuppressFinalize(this);
			}
		}

		/// <summary>
		/// Whether the object has been disposed.
		/// </summary>
		protected bool IsDisposed
		{
			get { return _isDisposed; }
		}
    }

}
