/*
 * Shifts bytes up by one or back down by one. Byte arithmetic wraps, so 255 becomes 0 and back,
 * and the two methods undo each other.
 */
using System.Text;

namespace PellaLor.Enterprise.Tools.IO
{
    // The other half of the class, with its constructor and the string and whole-array overloads, stands in
    // MessageFileStore.cs.
    public partial class Obscurificator
    {
        public static void DeObscurificate(ref byte[] b, int count, int offset)
        {
            count += offset;
            for (int ii = offset; ii != count; ii++)
                b[ii]--;
        }

        public static void Obscurificate(ref byte[] b, int length)
        {
            for (int ii = 0; ii != length; ii++)
                b[ii]++;
        }
    }
}
