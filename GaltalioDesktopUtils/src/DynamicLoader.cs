/*
 * Declares the contract for dockable admin panels, which take an XML argument and a user ID and
 * raise close and save-success events. It also declares a setter-only interface for receiving
 * localized XML.
 */
using System.Xml;
using System.Windows.Forms;

namespace Galtalio.Desktop.Utils
{
    public delegate void CloseMeEvent(IAdminDockable iadmin);
    public delegate void SaveSuccessEvent(IAdminDockable iadmin);
    public interface IAdminDockable
    {
        XmlNode XmlArg { get; set; }
        event CloseMeEvent CloseMe;
        event SaveSuccessEvent SaveSuccess;
        bool SaveAndClose();
        int CurrentUserID { set; }
    }
    public interface ILocalizable
    {
        XmlDocument LocalizedXML { set; }
        
    }
}
