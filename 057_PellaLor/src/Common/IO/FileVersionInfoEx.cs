/*
 * Immutable value holding the four file-version numbers that FileVersionInfo reads from a file's
 * version resource, printable as a dotted string.
 */
namespace PellaLor.Common.IO
{
   using System.Diagnostics;

   public struct FileVersionInfoEx
   {
	   public readonly int FileMajorPart;
	   public readonly int FileMinorPart;
	   public readonly int FileBuildPart;
	   public readonly int FilePrivatePart;

	   public FileVersionInfoEx(int fileMajorPart, int fileMinorPart, 
		   int fileBuildPart, int filePrivatePart)
	   {
		   this.FileMajorPart = fileMajorPart;
		   this.FileMinorPart = fileMinorPart;
		   this.FileBuildPart = fileBuildPart;
		   this.FilePrivatePart = filePrivatePart;
	   }

	   public FileVersionInfoEx(FileVersionInfo fi) 
		   : this(fi.FileMajorPart, fi.FileMinorPart, fi.FileBuildPart, fi.FilePrivatePart)
	   {
	   }

	   /// <summary>
	   /// Reads the version resource of the file at filepath and copies its four parts.
	   /// </summary>
	   public static FileVersionInfoEx GetVersionInfo(string filepath)
	   {
		   return new FileVersionInfoEx(FileVersionInfo.GetVersionInfo(filepath));
	   }

	   public override string ToString()
	   {
		   return this.FileMajorPart + "." + this.FileMinorPart + "." +
			   this.FileBuildPart + "." + this.FilePrivatePart;
	   }
   }
}
