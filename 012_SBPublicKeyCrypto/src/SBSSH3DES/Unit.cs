/*
 * Exposes the triple DES helper functions under the class name Unit by inheriting __Global.
 */
using System.Runtime.InteropServices;

namespace SBSSH3DES {
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
	public class Unit : __Global {}
}
