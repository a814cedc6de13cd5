/*
 * Describes one resource of an UpdateComponent: its identity, naming, remote location, local
 * filename, size and order. XmlType makes each item of UpdateComponent.Resources serialize as a
 * Resource element.
 */
using System;
using System.Xml.Serialization;

namespace Galtalio.Services.Update.Shared
{
    [XmlType(TypeName="Resource")]
    public class UpdateComponentResource
    {
        /// <summary>
        /// Stays Guid.Empty when the UID element is absent, since XmlSerializer leaves unset fields
        /// at their defaults.
        /// </summary>
        protected Guid uid;
        protected string type;
        protected string name;
        protected string description;
        protected string baseUrl;
        protected string filename;
        protected string localFilename;
        /// <summary>
        /// A long, so sizes above int.MaxValue (about 2 GB) still fit.
        /// </summary>
        protected long filesize;
        /// <summary>
        /// A plain int with no ordering enforced here; it is 0 when absent from the XML.
        /// </summary>
        protected int seqNum;

        [XmlElement]
        public Guid UID
        {
            get { return uid; }
            set { uid = value; }
        }

        [XmlElement]
        public string Type
        {
            get { return type; }
            set { type = value; }
        }
        
        [XmlElement]
        public string Name
        {
            get { return name; }
            set { name = value; }
        }
        
        [XmlElement]
        public string Description
        {
            get { return description; }
            set { description = value; }
        }
        
        [XmlElement]
        public string BaseUrl
        {
            get { return baseUrl; }
            set { baseUrl = value; }
        }
        
        [XmlElement]
        public string Filename
        {
            get { return filename; }
            set { filename = value; }
        }
        
        [XmlElement]
        public string LocalFilename
        {
            get { return localFilename; }
            set { localFilename = value; }
        }
        
        [XmlElement]
        public long Filesize
        {
            get { return filesize; }
            set { filesize = value; }
        }
        
        [XmlElement]
        public int SeqNum
        {
            get { return seqNum; }
            set { seqNum = value; }
        }
    }
}
