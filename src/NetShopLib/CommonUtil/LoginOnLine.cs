namespace CommonUtil
{
    /// <summary>
    /// The user signed in on this program.
    /// </summary>
    public class LoginUser
    {
        public string UserName { get; set; }
        public string Sequence { get; set; }
    }

    public static class LoginOnLine
    {
        private static LoginUser curLoginUser = new LoginUser { UserName = "" };

        public static LoginUser CurLoginUser
        {
            get { return curLoginUser; }
            set { curLoginUser = value; }
        }
    }
}
