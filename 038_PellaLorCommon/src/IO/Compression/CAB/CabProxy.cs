/*
 * Adapts a CAB unpacking engine to the ICompressor interface that other compressors implement.
 * Decompressing a file is the working path: the two paths become a file-stream context, a fresh
 * engine unpacks it, and the engine is then disposed. Nothing is shared between calls. A license
 * struct exposes a fixed notice for the bundled engine.
 */
using System;
using System.IO;

namespace PellaLor.Common.IO.Compression.CAB
{
    /// <summary>
    /// Returns the same fixed notice from any instance, since the struct has no fields.
    /// </summary>
    public struct CabEngineExternalLicense : PellaLor.Common.Resources.IExternalLicense
    {
        #region IExternalLicense Members

        public String LicenseText
        {
            get { return @"This product uses the CabEngine|BR|CabEngine is copyright (c) 2004, Outercurve Foundation and licensed under MS-RL ; the source code is available here: http://download.example/download/enterprise/opensource/PellaLor.Common.OpenSource.zip"; }
        }

        #endregion
    }

    /// <summary>
    /// The proxy that should help add compressor implementation independand on CabEngine.
    /// The proxy simplifys the engines API to be more consistaned with other compressors. (they usually use StreamWrappers)
    /// </summary>
    public sealed class CabProxy : ICompressor
    {
        #region ICompressor Members

        public bool CompressFile(string inPath, string outPath)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Any exception while unpacking becomes a false result, so callers learn of a bad path or
        /// a corrupt archive only through the return value.
        /// </summary>
        public bool DecompressFile(string inPath, string outPath)
        {
            OpenSource.MSRL.IO.Compression.CAB.CabEngine cab = null;
            try
            {
                cab = new OpenSource.MSRL.IO.Compression.CAB.CabEngine();
                // The context is built from inPath and outPath on each call, so nothing carries
                // over from a previous decompression.
                cab.Unpack(new OpenSource.MSRL.IO.Compression.CAB.ArchiveFileStreamContext(inPath, outPath, null), null);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                // The null check covers the case where the constructor threw before cab was
                // assigned.
                if (cab != null)
                {
                    cab.Dispose();
                    cab = null;
                }
            }
        }

        public bool CompressStream(Stream inStream, Stream outStream)
        {
            throw new NotImplementedException();
        }

        public bool DecompressStream(Stream inStream, Stream outStream)
        {
            throw new NotImplementedException();
        }

        public bool CompressBuffer(byte[] inBuffer, out byte[] outBuffer)
        {
            throw new NotImplementedException();
        }

        public bool DecompressBuffer(byte[] inBuffer, out byte[] outBuffer)
        {
            throw new NotImplementedException();
        }

        public CompressMailStream CreateCompressMailStream(Stream outStream)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
