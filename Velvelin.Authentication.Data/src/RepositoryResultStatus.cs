/*
 * Outcome codes; EntityNotFound separates a missing target from other failures.
 */
namespace Velvelin.Authentication.Data
{
    public enum RepositoryResultStatus
    {
        Success,
        Failure,
        EntityNotFound,
    }
}
