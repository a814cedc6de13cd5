/*
 * One dependency entry, a component UID and version pair, serialized as an item of
 * ComponentDependencies.Dependencies; XmlSerializer needs the parameterless constructor to rebuild
 * entries.
 */
using System;
using System.Xml.Serialization;

namespace Galtalio.Services.Update.Shared
{
    public class ComponentDependency
    {
        private Guid uid;
        private string version;

        public ComponentDependency()
        {
        }

        public ComponentDependency(Guid uid, string version) 
        {
            this.uid = uid;
            this.version = version;
        }


        [XmlElement]
        public Guid UID
        {
            get { return uid; }
            set { uid = value; }
        }

        [XmlElement]
        public string Version
        {
            get { return version; }
            set { version = value; }
        }

    }
}
