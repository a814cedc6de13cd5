/*
 * Describes a component as installed on the client, adding install date, license data and path to
 * the shared component fields; UpdateComponent copies its fields from it.
 */
using System;
using System.Xml.Serialization;

namespace Galtalio.Services.Update.Shared
{    public class InstallationComponent : AbstractComponent
    {
        private DateTime installationDate;
        private LicenseInfo licenseInfo;
        private string path;
        
        #region Constructor
        public InstallationComponent():base()
        {      
            // Created here so LicenseInfo is not null on a new instance and serializes as an
            // element.
            licenseInfo = new LicenseInfo();
        }
        #endregion

        [XmlElement]
        public DateTime InstallationDate
        {
            get { return installationDate; }
            set { installationDate = value; }
        }

        [XmlElement]
        public LicenseInfo LicenseInfo
        {
            get { return licenseInfo; }
            set { licenseInfo = value; }
        }

        [XmlElement]
        public string Path
        {
            get {return path;}
            set {path = value;}
        }
    }
}
