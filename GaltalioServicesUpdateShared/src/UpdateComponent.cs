/*
 * Describes a component offered for update: the shared component fields plus the resources to
 * fetch, the version it updates from, an install state and a path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using System.Xml;
using Galtalio.Services.Update.Shared.Text;

namespace Galtalio.Services.Update.Shared
{
    public class UpdateComponent : AbstractComponent
    {
        protected List<UpdateComponentResource> resources;
        protected string versionBase;
        protected UpdateComponentState state;
        protected string path;

        #region Constructors
        public UpdateComponent() : base()
        {
            resources = new List<UpdateComponentResource>();
            state = UpdateComponentState.Default;
        }

        /// <summary>
        /// Copies identity, name, type, sequence number and path from the installed component. Its
        /// Version goes into VersionBase while Version stays null, and install date and license are
        /// not copied. Resources start empty and State starts as Default through this(). A null
        /// component throws NullReferenceException.
        /// </summary>
        public UpdateComponent(InstallationComponent component) : this()
        {
            uid = component.UID;
            name = component.Name;
            type = component.Type;
            versionBase = component.Version;
            seqNum = component.SeqNum;
            path = component.Path;
        }
        #endregion

        [XmlElement]
        public string VersionBase
        {
            get { return versionBase; }
            set { versionBase = value; }
        }

        [XmlArray]
        public List<UpdateComponentResource> Resources
        {
            get { return resources; }
            set { resources = value; }
        }

        [XmlElement]
        public UpdateComponentState State
        {
            get { return state; }
            set { state = value; }
        }

        [XmlElement]
        public string Path
        {
            get {return path;}
            set {path = value;}
        }
    }
}
