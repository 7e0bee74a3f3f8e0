// The tests derive the editions' concrete classes from internal bases of PellaLor.Common (the honeypot data provider).
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("PellaLor.Tests")]
