namespace PellaLor.MailGateway.Net.Routing
{
}
