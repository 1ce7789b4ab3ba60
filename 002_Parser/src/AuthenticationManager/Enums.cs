/*
 * Lists why a parse result may need a login, and what a login attempt returned; many names are
 * aliases that share one value.
 */
namespace AuthenticationManager
{
    /// <summary>
    /// Why a parse result can or cannot be downloaded without logging in
    /// </summary>
    public enum AuthenticationNeededReason
    {
        /// <summary>
        /// Six names share the value 0, so default(AuthenticationNeededReason) and Unknown both
        /// compare equal to AuthenticationNotNeeded.
        /// </summary>
        AuthenticationNotNeeded,
        None = AuthenticationNotNeeded,
        NONE = AuthenticationNotNeeded,
        NotNeeded = AuthenticationNotNeeded,
        AuthNotNeeded = AuthenticationNotNeeded,
        Unknown = AuthenticationNotNeeded,

        AuthenticationNeededToDownload,
        NotAuthenticatedOnSource = AuthenticationNeededToDownload,

        AuthenticationNeededToWatch,
        WRONG_AGE = AuthenticationNeededToWatch,
        LoginNeeded = AuthenticationNeededToWatch,
        Private = AuthenticationNeededToWatch,

        MatureContent,
        AdultContent = MatureContent,

        Forbidden,
        Captcha,

        Add,
        Overwrite,
        NoStoredCredential,
        StoredCredentialFailed,
        PersonalAccountRequired
    }

    public enum LoginStatus
    {
        NotLoggedIn,
        LoggedIn,
        /// <summary>
        /// OK equals LoggedIn (1), so a check against either name matches the same status.
        /// </summary>
        OK = LoggedIn,
        Ambiguous,
        InvalidCredentials,
        MISSING_USER_OR_PASSWORD,
        FailedTwoFactorCodeNeeded
    }
}
