namespace Authentication.Common
{
    /// <summary>
    /// The XML namespace of the service contracts, their data contracts and the Token header.
    /// </summary>
    public static class ContractNamespace
    {
        public const string Value = "http://schemas.torbetor.com/authentication";
    }
}
