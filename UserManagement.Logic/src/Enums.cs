using System;

namespace UserManagement.Logic
{
    public enum EOperation
    {
        Create,
        Read,
        Update,
        Delete,

        /// <summary>
        /// An operation named by its operation string.
        /// </summary>
        Custom
    }

    /// <summary>
    /// The objects a right detail covers: all objects, the user's own, or those of the user's
    /// groups. No scope means all objects.
    /// </summary>
    public enum EObjectScope
    {
        All,
        Own,
        Group
    }

    /// <summary>
    /// The owner of an object could not be found, so a group scope cannot be decided.
    /// </summary>
    public class CannotResolveGroupOwnerException : Exception
    {
        public CannotResolveGroupOwnerException(string owner)
            : base(string.Format("The owner '{0}' cannot be resolved.", owner))
        {
        }
    }
}
