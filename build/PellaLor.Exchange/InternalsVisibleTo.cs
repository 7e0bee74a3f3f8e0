// (issue 15) The Exchange edition's data providers (059, Data\PellaLor.Exchange.Data.dll) implement the edition's internal IExchangeDataProvider.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("PellaLor.Exchange.Data")]
// and its tests reach the edition's internal classes (the store's provider interface)
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("PellaLor.Tests")]
// (issue 15) the edition's site (010, PellaLor.Exchange.Administration.dll) reads and saves the edition's internal directory settings
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("PellaLor.Exchange.Administration")]
