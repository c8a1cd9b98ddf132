using UnityEngine;

/// <summary>
/// The more-games popup of the title and lobby screens; it is opened and closed by name through
/// PopupManager, like the other popups.
/// </summary>
public class PopupMoreGame : PopupBase
{
}
