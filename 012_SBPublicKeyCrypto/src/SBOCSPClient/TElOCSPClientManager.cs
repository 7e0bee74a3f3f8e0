/*
 * Keeps an ordered list of OCSP client factories and, for a location, returns a client from the
 * first registered factory that supports it, or null if none does.
 */
using System;

namespace SBOCSPClient
{
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
	public class TElOCSPClientManager
	{
		System.Collections.ArrayList FFactoryList;
		public TElOCSPClientManager()
		{
			FFactoryList = new System.Collections.ArrayList();
		}

		public TElOCSPClient FindOCSPClientByLocation(String Location)
		{
			int i;
			TElCustomOCSPClientFactory factory;
			TElOCSPClient ret;
			ret = null;
			for (i = 0; i <= FFactoryList.Count - 1; i++)
			{
				factory = (FFactoryList[i] as TElCustomOCSPClientFactory);
				// Factories are checked in registration order, so the earliest registered one wins
				// when several support the same location.
				if (factory.SupportsLocation(Location))
				{
					ret = factory.GetClientInstance();
					break;
				}
			}
			return ret;
		}

		public void RegisterOCSPClientFactory(TElCustomOCSPClientFactory Factory)
		{
			FFactoryList.Add(Factory);
		}

		public void UnregisterOCSPClientFactory(TElCustomOCSPClientFactory Factory)
		{
			// Only the first matching entry is removed, so a factory registered twice still
			// remains once.
			FFactoryList.Remove(Factory);
		}
	}
}
