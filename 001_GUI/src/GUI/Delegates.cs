/*
 * Declares the delegate signatures for parameterless notifications, search events carrying
 * SearchEventArgs, and menu item providers.
 */
using System.Collections.Generic;

namespace GUI
{
    public delegate void EmptyEventHandler();
    public delegate void SearchEventHandler(object sender, SearchEventArgs e);
    public delegate List<object> GetMenuItemsDelegeta(bool includeSeperator);
}
