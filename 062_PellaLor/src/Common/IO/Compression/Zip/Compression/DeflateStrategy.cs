namespace PellaLor.Common.IO.Compression.Zip.Compression
{
    using System.Runtime.InteropServices;
    //
    // Summary:
    //     Specifies the compression strategy that applies to data written to a System.IO.Compression.DeflaterManaged
    //     or System.IO.Compression.DeflateStream object.
    [ComVisible(false)]
    public enum DeflateStrategy
    {
        //
        // Summary:
        //     Compresses data without filtering or encoding.
        Default = 0,
        //
        // Summary:
        //     Use a compression strategy designed for data produced by filters with predominantly
        //     small values, such as images and predictors.
        Filtered = 1,
        //
        // Summary:
        //     Compresses data using only Huffman encoding.
        HuffmanOnly = 2
    }
}
