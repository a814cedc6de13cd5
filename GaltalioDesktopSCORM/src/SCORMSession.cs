/*
 * Holds one learner's SCORM session: its id as a string, the session XML document with the
 * namespace manager that resolves scorm: XPaths, the creation time, and the runtime flags and
 * error state set by the runtime. The XPath helpers read and write text only on nodes that already
 * exist, and the id getters read attributes of the scorm:session root.
 */
using System;
using System.Xml;
using Galtalio.Desktop.SCORM.Data;

namespace Galtalio.Desktop.SCORM
{
	public class SCORMSession : IDisposable
	{
		#region Private Members
		private string sessionid = null;
		private XmlDocument xml = null;
		private XmlNamespaceManager nsMgr = null;
		private DateTime createdDate;
        private bool isInitialized;
        private bool isComplete;
		private string errorCode;
		private string errorText;
		#endregion


		#region Constructors
		protected SCORMSession()
		{
		}
		// public
		public SCORMSession(string sessionid, XmlDocument xml, XmlNamespaceManager xmlNsMgr, DateTime createdDate)
		{
			// The document and namespace manager are held by reference, so edits made through this
			// session change the caller's objects.
			this.sessionid = sessionid;
			this.xml = xml;
			this.nsMgr = xmlNsMgr;
			this.createdDate = createdDate;
		}
		#endregion


		#region Public Properties
		public string SessionID
		{
			set{ sessionid = value; }
			get{ return sessionid; }
		}
		public XmlDocument Xml
		{
			set{ xml = value; }
			get{ return xml; }
		}
		public XmlNamespaceManager XmlNsMgr
		{
			get { return nsMgr; }
		}
		public string ErrorCode
		{
			get { return errorCode; }
			set { errorCode = value; }
		}
		public string ErrorText
		{
			get { return errorText; }
			set { errorText = value; }
		}
		public DateTime CreatedDate
		{
			get { return createdDate; }
		}
	    public bool IsInitialized
	    {
	        get { return isInitialized; }
	        set { isInitialized = value; }
	    }
	    public bool IsComplete
	    {
	        get { return isComplete; }
	        set { isComplete = value; }
	    }
	    #endregion

		/// <summary>
		/// Only the document reference is dropped. Afterwards the Set and Get helpers do nothing or
		/// return null, and GetModuleID and GetUserID throw on the null document.
		/// </summary>
		protected void dispose(bool disposing)
		{
			// there's nothing to actually dispose.  this is just
			// more of a "we're done holding on to things" deal
			xml = null;
		}
		public void Dispose()
		{
			dispose(true);
		}

	    public void SetNodeText(string xpath, string value)
		{
			// SetNodeText never creates nodes, so a missing path or a disposed document leaves the
			// call without effect.
			if (xml != null)
			{
				XmlNode node = xml.SelectSingleNode(xpath, this.XmlNsMgr);
				if(node != null)
				{
					node.InnerText = value;
				}
			}
		}
		
        public string GetNodeText(string xpath)
		{
			// null means the node is missing, which callers can tell apart from an empty element's
			// "".
			string nodeText = null;
			if (xml != null)
			{
				XmlNode node = xml.SelectSingleNode(xpath, this.XmlNsMgr);
				if (node != null)
				{
					nodeText = node.InnerText;
				}
			}
			return nodeText;
		}

		public XmlNode GetNode(string xpath)
		{
			XmlNode nodeRef = null;
			if (xml != null)
			{
				nodeRef = xml.SelectSingleNode(xpath, this.XmlNsMgr);
			}
			return nodeRef;		
		}

		public void SetModuleID(int moduleid)
		{
			if(xml != null)
			{
				XmlNode node = xml.SelectSingleNode("/scorm:session", this.XmlNsMgr);
				XmlUtility.SetAttributeValue(node, "moduleid", moduleid.ToString());
			}
		}
		public int GetModuleID()
		{
			XmlNode node = xml.SelectSingleNode("/scorm:session", this.XmlNsMgr);
			// A missing moduleid attribute passes null to Convert.ToInt32, which yields 0;
			// non-numeric text throws.
			return Convert.ToInt32(XmlUtility.GetAttributeValue(node, "moduleid", null));
		}
		public int GetUserID()
		{
			XmlNode node = xml.SelectSingleNode("/scorm:session", this.XmlNsMgr);
			// Works the same as GetModuleID, but for the userid attribute.
			return Convert.ToInt32(XmlUtility.GetAttributeValue(node, "userid", null));
		}

	}
}
