/*
 * Exceptions that the data layer raises when a creation, deletion or e-mail change is refused.
 * CreateException carries an ECreationError that gives the reason.
 */
using System;

namespace UserManagement.Core.Data.DataManagement
{
    public enum ECreationError
    {
        /// <summary>
        /// The only reason defined so far.
        /// </summary>
        ObjectAlreadyExists
    }

    public class CreateException : Exception
    {
        public CreateException(string message, ECreationError error)
            : base(message)
        {
            Error = error;
        }

        /// <summary>
        /// Set only by the constructor.
        /// </summary>
        public ECreationError Error { get; private set; }
    }

    public class DeleteException : Exception
    {
        public DeleteException(string message)
            : base(message)
        {
        }
    }

    public class EmailAlreadyInUseException : Exception
    {
        public EmailAlreadyInUseException(string message)
            : base(message)
        {
        }
    }
}
