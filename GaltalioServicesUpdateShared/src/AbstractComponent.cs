/*
 * Base class for both installed and update components. It holds the identity, name, type, version
 * and sequence number, and each subclass serializes them as XML elements through public read/write
 * properties.
 */
using System;
using System.Xml.Serialization;

namespace Galtalio.Services.Update.Shared
{
    public abstract class AbstractComponent
    {
        /// <summary>
        /// Fields are protected so UpdateComponent's copy constructor can fill them directly; UID
        /// defaults to Guid.Empty and SeqNum to 0 when never set.
        /// </summary>
        protected Guid uid;
        protected string name;
        protected string type;
        protected string version;
        protected int seqNum;

        public AbstractComponent()
        {
        }

        [XmlElement]
        public Guid UID
        {
            get { return uid; }
            set { uid = value; }
        }

        [XmlElement]
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        [XmlElement]
        public string Type
        {
            get { return type; }
            set { type = value; }
        }

        [XmlElement]
        public string Version
        {
            get { return version; }
            set { version = value; }
        }

        [XmlElement]
        public int SeqNum
        {
            get { return seqNum; }
            set { seqNum = value; }
        }
    }
}
