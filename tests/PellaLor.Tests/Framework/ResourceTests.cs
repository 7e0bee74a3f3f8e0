using System;
using System.IO;
using PellaLor.Common.Resources;
using Xunit;

namespace PellaLor.Tests.Framework
{
	public class ResourceTests
	{
		[Fact]
		public void AnEmbeddedResourceIsExtractedToAFile()
		{
			string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".txt");
			try
			{
				Assert.True(ResourceExtractor.ExtractAssemblyResource("EmbeddedResource.txt", "\"" + file + "\"", typeof(ResourceTests).Assembly));
				Assert.Equal("Partner resource\n", File.ReadAllText(file));

				// a resource that the assembly does not hold leaves the file as it is
				Assert.False(ResourceExtractor.ExtractAssemblyResource("Missing.txt", file, typeof(ResourceTests).Assembly));
				Assert.True(File.Exists(file));
			}
			finally
			{
				File.Delete(file);
			}
		}
	}
}
