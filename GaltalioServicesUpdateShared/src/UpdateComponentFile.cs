/*
 * Describes one downloadable file by sequence number, size and URL; XmlType renames it so items
 * appear as File elements. Size is an int, unlike the long Filesize of UpdateComponentResource.
 */
using System.Xml.Serialization;

namespace Galtalio.Services.Update.Shared
{
    [XmlType(TypeName="File")]
    public class UpdateComponentFile
    {
        protected int seqNum;
        protected int size;
        protected string url;

        [XmlElement]
        public int SeqNum
        {
            get { return seqNum; }
            set { seqNum = value; }
        }

        [XmlElement]
        public int Size
        {
            get { return size; }
            set { size = value; }
        }

        [XmlElement]
        public string Url
        {
            get { return url; }
            set { url = value; }
        }
    }
}
