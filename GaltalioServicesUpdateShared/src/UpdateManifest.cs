/*
 * Holds the components offered for update and converts the manifest to and from XML. ToXml writes
 * through a StringWriter, giving a utf-16 declaration. FromXml encodes its string as UTF-16 bytes
 * with EncodingHelper before deserializing, so the two round-trip. Each component serializes its
 * Resources and State along with it.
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
    public class UpdateManifest : IUpdateManifest
    {
        private List<UpdateComponent> components;

        #region Constructor
        public UpdateManifest()
        {
            // Starts empty, so a manifest with no updates serializes an empty Components array
            // instead of omitting it.
            components = new List<UpdateComponent>();
        }
        #endregion

        #region Properties
        [XmlArray]
        public List<UpdateComponent> Components
        {
            get { return components; }
            set { components = value; }
        }
        #endregion

        /// <summary>
        /// static method to read xml to deserialize to update manifest
        /// </summary>
        public static UpdateManifest FromXml(string xml)
        {

          // Null input throws ArgumentNullException; empty or malformed XML throws
          // InvalidOperationException.
          XmlSerializer s = new XmlSerializer(typeof(UpdateManifest));
          MemoryStream ms = new MemoryStream(EncodingHelper.StringToUTF16ByteArray(xml));
          XmlTextWriter writer = new XmlTextWriter(ms, Encoding.Unicode);

          UpdateManifest updateManifest = s.Deserialize(ms) as UpdateManifest;

          ms.Close();

          return updateManifest;

        }

        /// <summary>
        /// Method to serialize my manifest object to xml
        /// </summary>
        public string ToXml()
        {
            // serialize my manifest object to xml
            StringBuilder stringBuilder = new StringBuilder();
            TextWriter xmlWriter = new StringWriter(stringBuilder);

            XmlSerializer xs = new XmlSerializer(typeof(UpdateManifest));
            xs.Serialize(xmlWriter, this);
            xmlWriter.Close();

            return stringBuilder.ToString();
        }
    }
}
