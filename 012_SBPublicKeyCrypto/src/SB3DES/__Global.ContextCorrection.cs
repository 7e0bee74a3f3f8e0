/*
 * Makes a Triple-DES context usable by allocating any array that is null or has the wrong length:
 * three 16 × 48 byte schedules, three 192-word schedules, and the 8-byte Vector and Tail. Arrays
 * whose outer length is already correct are kept along with their contents, and their inner sizes
 * are not checked.
 */
namespace SB3DES
{
	public partial class __Global
	{
		internal static void Correct3DESContext(ref T3DESContext Context)
		{
			if (((Context.ExpandedKey != null) ? Context.ExpandedKey.Length : 0) != 3)
			{
				Context.ExpandedKey = new byte[3][,];
				{
					int i = 2;
					int i_ = 0;
					if (i_ <= i)
					{
						i++;
						do
						{
							Context.ExpandedKey[i_] = new byte[16, 48];
							i_ = i_ + 1;
						} while (i_ != i);
					}
				}
			}
			{
				
				if (((Context.ExpandedKeyEx != null) ? Context.ExpandedKeyEx.Length : 0) != 3)
				{
					Context.ExpandedKeyEx = new uint[3][];
					{
						int i = 2;
						int i_ = 0;
						if (i_ <= i)
						{
							i++;
							do
							{
								Context.ExpandedKeyEx[i_] = new uint[192];
								i_ = i_ + 1;
							} while (i_ != i);
						}
					}
				}
				if (((Context.Vector != null) ? Context.Vector.Length : 0) != 8)
				{
					Context.Vector = new byte[8];
				}

				if (((Context.Tail != null) ? Context.Tail.Length : 0) != 8)
				{
					Context.Tail = new byte[8];
				}

			}
		}

	}
}
