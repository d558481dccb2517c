namespace NetShop.Client.DTO
{
    public class LoginDTO
    {
        public string UserName { get; set; }
        public string Password { get; set; }
        /// <summary>
        /// Keep the password with the saved login.
        /// </summary>
        public bool SavePassword { get; set; }
        /// <summary>
        /// The session number that the sign-in service gave.
        /// </summary>
        public string Sequence { get; set; }
    }
}
