// The Exchange edition's data providers (059, Data\PellaLor.Exchange.Data.dll) implement the edition's internal IExchangeDataProvider.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("PellaLor.Exchange.Data")]
// and its tests reach the edition's internal classes (the store's provider interface)
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("PellaLor.Tests")]
// the edition's site (010, PellaLor.Exchange.Administration.dll) reads and saves the edition's internal directory settings
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("PellaLor.Exchange.Administration")]
// and the transport agents (060) reach its internal configuration and toolbar mail handler
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("PellaLor.Exchange.Platform.Exchange.Transport")]
// and the OWA toolbar (061/062) reads the product's own account (SystemUserAccount) for its COM+ identity
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("PellaLor.Exchange.Toolbar.OWA")]
