using System;

namespace PellaLor.Enterprise
{
	/// <summary> 
	/// Deinfine types of serial keys
	/// </summary>
    [Flags] 
	public enum PRODUCTKEY_TYPE : int 
	{
	
		// The key is a mailbox key
		adMailboxKey = 1 << 1,

		// The key belongs to SEM
		adFunctionKey = 1 << 2,
        
        /// <summary>
        /// Bits start at 2 (1 &lt;&lt; 1), so 0 and 1 carry no key type; mailbox plus virus is 2 +
        /// 8 = 10.
        /// </summary>
        adVIRUSfighterKey = 1 << 3
	}
}
