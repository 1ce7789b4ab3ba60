namespace AuthenticationManager
{
    /// <summary>
    /// Logs in to Vimeo, for private videos
    /// </summary>
    public class VimeoAuthenticator : FormAuthenticator
    {
        public VimeoAuthenticator()
            : base("https://vimeo.com/log_in", "email", "password", "vimeo")
        {
        }
    }
}
