namespace PrinoTec.Shared.Managers.Abstractions.Enums.OnlineStore
{
    /// <summary>
    /// The identifier types that <c>ILoginManager.SendForgotPasswordRequest</c> takes (the server's <c>type</c>).
    /// </summary>
    public static class ForgotPasswordIdentifiers
    {
        /// <summary>
        /// Plain int constants, passed as identifierType next to the identifier string.
        /// </summary>
        public const int PhoneNumber = 1;

        public const int Email = 2;
    }
}
