using System;
using PellaLor.Common.Windows;
using Xunit;

namespace PellaLor.Tests.Launcher
{
	[Collection("Process state")]
	public class NConsolerTests
	{
		public static class Verbs
		{
			public static string Called;

			[Action]
			public static void Copy([Required] string source, [Required] int count, [Optional(true)] bool overwrite, [Optional(new string[0])] string[] names)
			{
				Called = source + "|" + count + "|" + overwrite + "|" + string.Join(",", names);
			}

			public static void NotAnAction()
			{
				Called = "not an action";
			}
		}

		private static string Run(params string[] args)
		{
			Verbs.Called = null;
			Environment.ExitCode = 0;
			return TestEnvironment.CaptureConsole(() => NConsoler.Run(typeof(Verbs), args));
		}

		[Fact]
		public void SwitchesFillOptionalParametersAndDefaultsTheRest()
		{
			Run("copy", "a.txt", "3");
			Assert.Equal("a.txt|3|True|", Verbs.Called);

			Run("Copy", "a.txt", "3", "/-overwrite", "/names:x", "/names:y");
			Assert.Equal("a.txt|3|False|x,y", Verbs.Called);

			// the update helper's /servicesToRestart:"A"+"B"
			Run("Copy", "a.txt", "3", "/names:x+y");
			Assert.Equal("a.txt|3|True|x,y", Verbs.Called);
		}

		[Fact]
		public void WithoutAnActionTheUsageIsPrinted()
		{
			string output = Run();

			Assert.Null(Verbs.Called);
			Assert.Contains("Copy source count [/overwrite:True] [/names:...]", output);
			Assert.DoesNotContain("NotAnAction", output);
			Assert.Equal(0, Environment.ExitCode);
		}

		[Theory]
		[InlineData(new[] { "NotAnAction" }, "Unknown action: NotAnAction")]
		[InlineData(new[] { "Copy", "a.txt" }, "Missing required parameter: count")]
		[InlineData(new[] { "Copy", "a.txt", "many" }, "Invalid parameter value")]
		[InlineData(new[] { "Copy", "a.txt", "3", "extra" }, "Unexpected parameter: extra")]
		[InlineData(new[] { "Copy", "a.txt", "3", "/force" }, "Unknown switch: /force")]
		public void WrongArgumentsAreRefusedWithTheUsage(string[] args, string error)
		{
			string output = Run(args);

			Assert.Null(Verbs.Called);
			Assert.StartsWith(error, output);
			Assert.Contains("Usage:", output);
			Assert.Equal(1, Environment.ExitCode);
		}
	}
}
