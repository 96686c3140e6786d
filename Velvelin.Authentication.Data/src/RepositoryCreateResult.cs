/*
 * Extends the status and message with the created entity's Guid id.
 */
using System;

namespace Velvelin.Authentication.Data
{
    public class RepositoryCreateResult : RepositoryResult
    {
        public Guid Id { get; set; }
    }
}
