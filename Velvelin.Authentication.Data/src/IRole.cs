/*
 * Read-only role with a Guid id and a name.
 */
using System;

namespace Velvelin.Authentication.Data
{
    public interface IRole
    {
        Guid Id { get; }
        string Name { get; }
    }
}
