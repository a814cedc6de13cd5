/*
 * Helpers that find or create attributes and child elements on a DOM node, and that read them with
 * fallbacks. The namespaced overloads resolve a prefix through an XmlNamespaceManager when
 * searching and create missing elements in the given namespace URI. The plain overloads work on
 * unqualified names.
 */
using System;
using System.Xml;

namespace Galtalio.Desktop.SCORM.Data
{
    /// <summary>
    /// Utility methods for manipulating xml via the DOM API
    /// Mainly to simplify dealing with xmlns namespaces
    /// </summary>
    public class XmlUtility
    {
		public static XmlAttribute SetAttributeValue(XmlNode node, string attrName, string value)
		{
			return SetAttributeValue(node, attrName, value, true);
		}

		/// <summary>
		/// With autoCreate false, a missing attribute is neither created nor set, and null is
		/// returned.
		/// </summary>
		public static XmlAttribute SetAttributeValue(XmlNode node, string attrName, string value, bool autoCreate)
		{
			// find or create attribute
			XmlAttribute attr = node.Attributes[attrName];
			if ( attr == null)
			{
				if(autoCreate)
				{
					// create the attribute
					attr = node.OwnerDocument.CreateAttribute( attrName );
					node.Attributes.Append( attr );
				}
			}
			if (attr != null) { attr.Value = value; }
			return attr;
		}

		public static XmlNode SetChildNodeText(XmlNode node, string name, string value)
		{
			XmlNode childNode = node.SelectSingleNode(name);
			if(childNode == null)
			{
				childNode = node.OwnerDocument.CreateElement(name);
				node.AppendChild(childNode);
			}
			// A null or empty value removes the child, even one created just above, so the node
			// returned in that case is detached from node.
			if(value == null || value.Equals(""))
			{
				node.RemoveChild(childNode);
			}
			else
			{
				childNode.InnerText = value;
			}
			return childNode;
		}

		public static XmlNode SetChildNodeText(XmlNode node, string prefix, string nodeName, string nsUri, XmlNamespaceManager mgr, string value)
		{
			return SetChildNodeText(node, prefix, nodeName, nsUri, mgr, value, true);
		}
		
		public static XmlNode SetChildNodeText(XmlNode node, string prefix, string nodeName, string nsUri, XmlNamespaceManager mgr, string value, bool autoCreate)
		{
			XmlNode childNode = SelectChildNode(node, prefix, nodeName, nsUri, mgr, autoCreate);
			// With autoCreate false and no existing child, nothing is written and null comes back.
			if (childNode != null) { childNode.InnerText = value; }
			return childNode;
		}

		public static XmlNode SelectChildNode(XmlNode node, string prefix, string name, string nsUri, XmlNamespaceManager mgr, bool autoCreate)
		{
			XmlNode childNode = node.SelectSingleNode(prefix + ":" + name, mgr);
			if(childNode == null)
			{
				if(autoCreate)
				{
					// The new element gets the namespace URI but no prefix, so it serializes with
					// a default xmlns declaration yet still matches prefix:name lookups through
					// mgr.
					childNode = node.OwnerDocument.CreateElement(name, nsUri);
					node.AppendChild(childNode);
				}
			}
			return childNode;
		}

		public static string GetChildNodeText(XmlNode node, string childName, string defaultValue)
		{
			XmlNode childNode = node.SelectSingleNode(childName);
			// A missing child yields defaultValue, while an existing empty child yields an empty
			// string.
			return (childNode == null ? defaultValue : childNode.InnerText);
		}

		public static string GetAttributeValue(XmlNode node, string attrName, string defaultValue)
		{
			XmlAttribute attr = node.Attributes[attrName];
			return (attr == null ? defaultValue : attr.Value);
		}
    }
}
