/*
 * Holds a license serial number, serialized as the SerialNumber element inside
 * InstallationComponent.LicenseInfo.
 */
using System.Xml.Serialization;

namespace Galtalio.Services.Update.Shared
{
    public class LicenseInfo
    {
        private string serialNumber;

        [XmlElement]
        public string SerialNumber
        {
            get { return serialNumber; }
            set { serialNumber = value; }
        }
    }
}
