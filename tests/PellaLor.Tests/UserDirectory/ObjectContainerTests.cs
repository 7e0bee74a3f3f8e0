using System;
using PellaLor.Common.Datatypes;
using Xunit;

namespace PellaLor.Tests.UserDirectory
{
	[Collection("Process state")]
	public class ObjectContainerTests
	{
		/// <summary>A provider base, registered by a solution under its own type.</summary>
		private class ProviderBase : ISingleton
		{
			public bool Disposed;

			public SingletonDisposeStrategyEnum DisposeStrategy
			{
				get { return SingletonDisposeStrategyEnum.Normal; }
			}

			public void Dispose()
			{
				Disposed = true;
			}
		}

		/// <summary>The solution's provider, resolved by the solution's own code as itself.</summary>
		private sealed class SolutionProvider : ProviderBase
		{
		}

		[Fact]
		public void ResolvingAsTheRegisteredRuntimeTypeNeedsTheDerivedTypesSearchAndRemovalHandsTheObjectBack()
		{
			SolutionProvider provider = new SolutionProvider();
			ObjectContainer.RegisterSingleton<ProviderBase>(provider);
			try
			{
				Assert.Same(provider, ObjectContainer.ResolveSingleton<ProviderBase>());
				Assert.Null(ObjectContainer.ResolveSingleton<SolutionProvider>());
				Assert.False(ObjectContainer.IsSingletonRegistered<SolutionProvider>());
				Assert.Same(provider, ObjectContainer.ResolveSingleton<SolutionProvider>(true));
			}
			finally
			{
				Assert.Same(provider, ObjectContainer.RemoveSingleton<ProviderBase>());
			}

			Assert.False(ObjectContainer.IsSingletonRegistered<ProviderBase>());
			Assert.Null(ObjectContainer.ResolveSingleton<SolutionProvider>(true));
			Assert.False(provider.Disposed);
		}
	}
}
