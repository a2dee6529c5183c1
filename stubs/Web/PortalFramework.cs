// Stand-in for the portal framework that hosts Back end's dashboard widgets (weblets): the
// interfaces a weblet and its container implement, with the members the widgets call.
namespace Microsoft.InformationSecurity.CISF.Portal.Business.PortalFramework
{
    /// <summary>A widget that the portal loads.</summary>
    public interface IWeblet
    {
        /// <summary>Called by the portal once the widget is loaded, with its container.</summary>
        void OnControlInitilize(IWebletContainer webContainer);
    }

    /// <summary>What the portal's frame around a widget can ask of it, and of the frame.</summary>
    public interface IWebletActions
    {
        void DisplaySettings(bool bDisplay);
        void Minimize();
        void Maximize();
        void Close();
        void MaximizeToFullScreen();
        void UpdateSettings();
    }

    /// <summary>The frame that keeps a widget's settings.</summary>
    public interface IWebletContainer
    {
        /// <summary>The widget's saved settings, or an empty string.</summary>
        string Restore();
        void Save(string settings);
    }
}
