// The tests set the internal settings of the filters (phrase lists, attachment types) as the administration does.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("PellaLor.Tests")]
