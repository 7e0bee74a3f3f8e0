// The test project gives the licence-key filter of the migration the keys a licensing answer would hold.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("PellaLor.Tests")]
