namespace AuthenticationManager
{
    /// <summary>
    /// Logs in to the Google account that YouTube uses
    /// </summary>
    public class GoogleChromeAuthenticator : FormAuthenticator
    {
        public GoogleChromeAuthenticator()
            : base("https://accounts.google.com/ServiceLogin?service=youtube", "Email", "Passwd", "SID")
        {
        }
    }
}
