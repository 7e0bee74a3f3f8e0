// The test project reaches the engine's internal base classes (044) to join them as the editions do.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("PellaLor.Tests")]
// The web server service assembly (035) reaches internal classes of PellaLor.Common.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("SFW3C")]
// The Mail Gateway's data providers (063, Data\PellaLor.MailGateway.Data.dll) implement the gateway's internal IMailGatewayDataProvider.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("PellaLor.MailGateway.Data")]
// The Windows Update Agent helper (057, bin/WUA/PellaLor.Enterprise.WUA.Process.exe) answers with 044's internal WUAProcessCommandEnum.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("PellaLor.Enterprise.WUA.Process")]
// The tools of 043 (bin/PellaLor.Common.Windows.dll) use the internal texts of the connectivity test and the antivirus definition update of 039.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("PellaLor.Common.Windows")]

// The Exchange edition's data providers (059, Data\PellaLor.Exchange.Data.dll) derive from 005's internal SQL Server base, as 063's do.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("PellaLor.Exchange.Data")]
// The Mail Gateway's service assembly (017 Platform/Service, bin/SFSMTP.dll) starts the gateway's internal engine.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("SFSMTP")]
// The Exchange edition's assembly (058, bin/Exchange/PellaLor.Exchange.dll) derives from the enterprise engine's internal classes.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("PellaLor.Exchange")]
// The SMTP edition's service assembly (032, bin/SYNENOR.dll) uses the framework's internal helpers (the Active Directory
// helper, the kernel's handles), as 017 does from PellaLor.Common.dll.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("SYNENOR")]
// The SMTP edition's administration site (018, bin/PellaLorSMTPAdmin.dll) reads the licences' internal extended
// properties (LicenseData.ExtendedProperties, 038) and uses the web framework's internal classes (042).
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("PellaLorSMTPAdmin")]
// the Exchange edition's site (010, PellaLor.Exchange.Administration.dll), as 009's site in this assembly, uses the console's internal cache manager and texts
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("PellaLor.Exchange.Administration")]
// The Exchange transport agents (060, bin/Exchange/PellaLor.Exchange.Platform.Exchange.Transport.dll) check the engine's
// state and the processing ID through 044's internal EngineStateVerificator.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("PellaLor.Exchange.Platform.Exchange.Transport")]
