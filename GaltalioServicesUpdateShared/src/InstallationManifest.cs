/*
 * Lists the components installed on a client together with a remote address, and converts that
 * list to and from XML text. ToXml serializes through a StringWriter, so the text opens with a
 * utf-16 declaration. FromXml turns its string into UTF-16 bytes with EncodingHelper before
 * deserializing, matching that declaration.
 */
using System.Collections.Generic;
using System.Text;
using System.Xml.Serialization;
using System.IO;
using System.Xml;
using Galtalio.Services.Update.Shared.Text;

namespace Galtalio.Services.Update.Shared
{
    [XmlRoot(Namespace="http://www.veltaro.com/galtalio/services/update")]
    public class InstallationManifest : IInstallationManifest
    {
        private List<InstallationComponent> components;
        private string remoteAddress;

        #region Constructor
        public InstallationManifest()
        {
            components = new List<InstallationComponent>();
        }
        #endregion

        [XmlArray]
        public List<InstallationComponent> Components
        {
          get { return components; }
          set { components = value; }
        }

        /// <summary>
        /// Has no XmlElement attribute, but as a public read/write property it is still written as
        /// an element by XmlSerializer.
        /// </summary>
        public string RemoteAddress
        {
          get { return remoteAddress; } 
          set { remoteAddress = value; }
        }

        /// <summary>
        /// static method to read xml to deserialize to install manifest
        /// </summary>
        public static InstallationManifest FromXml(string xml)
        {
          // Null input throws ArgumentNullException in the byte conversion; empty or malformed XML
          // throws InvalidOperationException.
          XmlSerializer s = new XmlSerializer(typeof(InstallationManifest));
          MemoryStream ms = new MemoryStream(EncodingHelper.StringToUTF16ByteArray(xml));
          XmlTextWriter writer = new XmlTextWriter(ms, Encoding.Unicode );
                
          InstallationManifest installManifest = s.Deserialize(ms) as InstallationManifest;
                
          ms.Close();

          return installManifest;
        }

        /// <summary>
        /// Method to serialize my manifest object to xml
        /// </summary>
        public string ToXml()
        {
          // serialize my manifest object to xml
          StringBuilder stringBuilder = new StringBuilder();
          TextWriter xmlWriter = new StringWriter(stringBuilder);

          XmlSerializer xs = new XmlSerializer(typeof( InstallationManifest));
          // The root element takes its namespace from XmlRoot.
          xs.Serialize( xmlWriter, this );
          xmlWriter.Close();

          return stringBuilder.ToString();
        }

    }
}
