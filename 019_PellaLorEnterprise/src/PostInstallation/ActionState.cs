using System;

namespace PellaLor.Enterprise.PostInstallation
{
	/// <summary>
	/// One step of the installation's work (registering a COM+ component, installing the service ...) and how it ended:
	/// its error level, message and exception.
	/// </summary>
	public class ActionState
	{
		public enum ERRORTYPE
		{
			NO_ERROR,
			WARNING,
			SEVERE_ERROR
		}

		private readonly string _name;
		private ERRORTYPE _error = ERRORTYPE.NO_ERROR;
		private string _errorMessage;
		private Exception _errorException;

		public ActionState(string name)
		{
			_name = name;
		}

		public string Name
		{
			get { return _name; }
		}

		public ERRORTYPE Error
		{
			get { return _error; }
			set { _error = value; }
		}

		public string ErrorMessage
		{
			get { return _errorMessage; }
			set { _errorMessage = value; }
		}

		public Exception ErrorException
		{
			get { return _errorException; }
			set { _errorException = value; }
		}
	}
}
