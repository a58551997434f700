namespace Matrix.Shared.Utility
{
    /// <summary>
    /// The login of a voice account.
    /// </summary>
    public class AccountLoginData
    {
        public string Username { get; set; }

        public string Password { get; set; }
    }
}
