using System.Runtime.Remoting.Messaging;

namespace PellaLor.Common.Reflection
{
	//useful delegates
	public delegate R RetvalNoParamDelegate<R>();
}
