/*
 * Holds the dependency list of one component, identified by UID and version, and converts it to
 * and from XML text. ToXml writes through a StringWriter, so the text carries a utf-16
 * declaration. FromXml first encodes its input as UTF-16 bytes with EncodingHelper, which keeps
 * the bytes in line with that declaration, so the two methods round-trip.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using Galtalio.Services.Update.Shared.Text;

namespace Galtalio.Services.Update.Shared
{
    [XmlRoot(Namespace="http://www.veltaro.com/galtalio/services/update")]
    public class ComponentDependencies
    {
        private Guid uid;
        private string version;
        /// <summary>
        /// Starts empty rather than null, so a new instance serializes an empty Dependencies array
        /// and callers can add entries without a null check.
        /// </summary>
        private List<ComponentDependency> dependencies = new List<ComponentDependency>();

        public ComponentDependencies()
        {
        }

        public ComponentDependencies(Guid uid, string version) 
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

        [XmlArray]
        public List<ComponentDependency> Dependencies
        {
            get { return dependencies; }
            set { dependencies = value; }
        }

        /// <summary>
        /// static method to read xml to deserialize to component dependencies
        /// </summary>
        public static ComponentDependencies FromXml(string xml)
        {
            // A null string throws ArgumentNullException in the UTF-16 conversion; empty or
            // malformed XML throws InvalidOperationException from Deserialize.
            XmlSerializer s = new XmlSerializer(typeof(ComponentDependencies));
            MemoryStream ms = new MemoryStream(EncodingHelper.StringToUTF16ByteArray(xml));
            XmlTextWriter writer = new XmlTextWriter(ms, Encoding.Unicode);

            ComponentDependencies deps = s.Deserialize(ms) as ComponentDependencies;

            ms.Close();

            return deps;
        }

        /// <summary>
        /// Method to serialize my dependencies object to xml
        /// </summary>
        public string ToXml()
        {
            // serialize my dependencies object to xml
            StringBuilder stringBuilder = new StringBuilder();
            TextWriter xmlWriter = new StringWriter(stringBuilder);

            XmlSerializer xs = new XmlSerializer(typeof(ComponentDependencies));
            // Writes the XML declaration and a root element in the namespace given by XmlRoot.
            xs.Serialize(xmlWriter, this);
            xmlWriter.Close();

            return stringBuilder.ToString();
        }
    }
}
