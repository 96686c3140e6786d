// Stand-in for the outside ProjectBase framework's data exception: raised by the data layer when
// the database cannot be reached.
using System;

namespace ProjectBase.Data.EntityFramework
{
    public class DataException : Exception
    {
        public DataException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
