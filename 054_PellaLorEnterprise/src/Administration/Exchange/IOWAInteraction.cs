using System;

namespace PellaLor.Enterprise.Administration.Exchange
{
	/// <summary>
	/// This class is communication between SEM.dll and OWA
	/// </summary>
	public interface IOWAInteraction
	{

        /// <summary>
        /// 
        /// Returns the interface version for the loaded OWA DLL instance.
        /// 
        /// Interface version 1:
        /// 
        ///		- This can be considered as the default version. There is basically two overloads for the ProcessOWAMessages method.
        ///		- The interface was implemented from OWA 4.00.xx and on.
        ///	
        /// Interface version 2:
        /// 
        ///		- This extended version includes a new overload of the ProcessOWAMessages method having the body content as a argument.
        ///		- This allows us to create a nicer subject for the positive/negative feedback OWA mails sent to the client.
        ///		
        /// Interface version 3:
        /// 
        ///		- The OWA interface got new functionality included, which should complement the package.
        ///		- Version 3 has two huge implementations
        ///			- Collaboration between OWA and SEM (SEM now knows about the public folders we create for OWAs)
        ///			- Extensions for greylisting and white-/blacklists provider value in toolbar client.
        /// </summary>
		byte GetOWAInterfaceVersion();


		/// <summary>
		/// username and domain are passed separately, not as one address.
		/// </summary>
		bool CheckFilterEnabled(string username, string domain);

		bool ProcessOWAMessages(string username, string domain, string filter, string[] messageIDs);

		/// <summary>
		/// Check that GetOWAInterfaceVersion returns at least 2 before relying on this overload;
		/// version 1 callers have only the one above.
		/// </summary>
		bool ProcessOWAMessages(string username, string domain, string filter, string subject, string[] messageData, int owaVersion);	    
	}
}
