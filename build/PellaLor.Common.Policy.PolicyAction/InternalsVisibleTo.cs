// The tests reach the internal quarantine store of the policy actions.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("PellaLor.Tests")]
