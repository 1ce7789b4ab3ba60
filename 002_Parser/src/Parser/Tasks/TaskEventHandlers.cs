/*
 * Declares the delegate types through which tasks report progress, parse completion, errors, pause
 * availability, completion, playlist choice, authentication needs and recommendations, each taking
 * the sender and a matching event-args object.
 */
using Configuration;

namespace Parser.Tasks
{
    #region Handlers

    /// <summary>
    /// Every handler follows the sender plus event-args pattern, so a listener can tell which
    /// object raised the event.
    /// </summary>
    public delegate void ProgressChangedEventHandler(object sender, ProgressChangedEventArgs e);

    public delegate void ParserFinishEventHandler(object sender, ParsedFinishEventArgs e);
    
    public delegate void ErrorEventHandler(object sender, TaskErrorEventArgs e);

    public delegate void PauseDisableEnableEventHandler(object sender, PauseDisableEnableEventArgs e);

    public delegate void CompleteEventHandler(object sender, CompleteEventArgs e);

    public delegate void PlaylistChooseNeededEventHandler(object sender, PlaylistChooseNeededEventArgs e);

    public delegate void AuthenticationNeededEventHandler(object sender, AuthenticationNeededEventArgs e);

    public delegate void NewRecommendedsEventHandler(object sender, NewRecommendedsEventArgs e);
    
    #endregion
}
