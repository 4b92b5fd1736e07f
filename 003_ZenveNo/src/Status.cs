namespace ZenveNo
{
    /// <summary>
    /// The account states the program compares with Account.status and can_p2p_status.
    /// </summary>
    public static class Status
    {
        public const string online = "online";
        public const string offline = "offline";
        public const string error = "error";
        public const string relogin = "relogin";
    }
}
