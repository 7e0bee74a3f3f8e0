// The new line's namespace PellaLor.Common.Resources, which 056's TextResourceBase imports (PellaLor.Common.dll builds the
// same file with that namespace's ResourceExtractor). This library, which references no new-line assembly, builds the file
// for its filters' texts; here the name ResourceExtractor is the line's own, 023's PellaLor.Enterprise.Resources one, and
// this namespace holds nothing.
namespace PellaLor.Common.Resources
{
}
