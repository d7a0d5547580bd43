// Stand-in for the EWS Managed API (Microsoft.Exchange.WebServices), which NuGet does not serve
// here. ItemType.cs imports its namespace and calls none of its members, so the namespace alone
// is declared.
namespace Microsoft.Exchange.WebServices.Data
{
}
