/*
 * Turns a locale ID into the flag CSS class "site-icon-flag-" followed by a lowercase two-letter
 * region code. When no region can be found, it returns null.
 */
using System;
using System.Globalization;

using PellaLor.Common.Resources;

namespace PellaLor.Common.Web.Resources
{
	public static class FlagResourceHelper
	{
		public static string GetFlagCssResource(int lcid)
		{
			string region = null;

			switch (lcid)
			{
				// LCIDs 2129 and 2128 are mapped to fixed codes instead of going through
				// RegionInfo.
				case 2129:
				{
					region = "bt";
					break;
				}

				case 2128:
				{
					region = "mn";
					break;
				}

				default:
				{
					// RegionInfo throws for unknown or neutral LCIDs; the exception is swallowed
					// and region stays null.
					try
					{
						RegionInfo regionInfo = new RegionInfo(lcid);
						region = regionInfo.TwoLetterISORegionName.ToLowerInvariant();
					}
					catch (Exception)
					{
					}
					break;
				}
			}

			return (region == null) ? null : "site-icon-flag-" + region;
		}
	}
}
