/*
 * Outcome of a repository operation: a status value plus a free-text message.
 */
namespace Velvelin.Authentication.Data
{
    public class RepositoryResult
    {
        public string Message { get; set; }
        public RepositoryResultStatus Status { get; set; }
    }
}
