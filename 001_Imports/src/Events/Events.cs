using Prism.Events;

namespace Imports.Events
{
    /// <summary>
    /// The developer-option hosts were saved or reset; the login rebuilds its URLs.
    /// </summary>
    public class DeveloperOptionsChanged : PubSubEvent
    {
    }

    /// <summary>
    /// The user signed out; pages drop what they hold of the session.
    /// </summary>
    public class Logout : PubSubEvent
    {
    }

    /// <summary>
    /// Shows (true) or hides (false) the dialog that confirms going back home.
    /// </summary>
    public class ShowConfirmHomeNavEvent : PubSubEvent<bool>
    {
    }

    /// <summary>
    /// Shows (true) or hides (false) the dialog that confirms signing out.
    /// </summary>
    public class ShowConfirmLogOutEvent : PubSubEvent<bool>
    {
    }

    /// <summary>
    /// Toggles the info and support panel.
    /// </summary>
    public class ShowInfoPageEvent : PubSubEvent
    {
    }
}
