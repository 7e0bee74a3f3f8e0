using System.Text;

namespace PellaLor.Enterprise.Tools.IO
{
    public class Obscurificator
    {
        private Obscurificator()
        {
        }

        public static void DeObscurificate(ref byte[] b, int count, int offset)
        {
            count += offset;
            for (int ii = offset; ii != count; ii++)
                b[ii]--;
        }

        public static void Obscurificate(string s, ref byte[] b)
        {
            b = Encoding.ASCII.GetBytes(s);
            Obscurificate(ref b, b.Length);
        }

        public static void Obscurificate(ref byte[] b)
        {
            Obscurificate(ref b, b.Length);
        }

        public static void Obscurificate(ref byte[] b, int length)
        {
            for (int ii = 0; ii != length; ii++)
                b[ii]++;
        }
    }
}
