// Stand-in for the Windows-only System.DirectoryServices.AccountManagement assembly, which Mono
// lacks: only the members this project calls.
namespace System.DirectoryServices.AccountManagement
{
    public enum ContextType
    {
        Machine,
        Domain
    }

    public enum IdentityType
    {
        Name
    }
}
