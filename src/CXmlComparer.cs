/*
 * Sorts XML nodes by attribute values. Sort detaches the listed nodes from the first node's
 * parent, sorts them with the given comparer, and appends them back in the new order. GetValue
 * reads the attribute named by the column and converts it with CXml.XmlToObj, using the column's
 * m_pType.
 */
using System;
using System.Xml;
using System.Collections;

class CXmlComparer : CComparer
{
	public static void Sort(XmlNodeList pXmlNodeList, CXmlComparer pXmlComparer)
	{
		if (pXmlNodeList == null) { return; }

		// The nodes are copied out first because an XmlNodeList can be live, and removing nodes
		// would change it while it is being enumerated.
		ArrayList aXmlNode = new ArrayList();
		XmlNode pParentXmlNode = null;
		foreach (XmlNode pXmlNode in pXmlNodeList)
		{
			aXmlNode.Add(pXmlNode);
			// Every node is assumed to share the first node's parent. The sorted nodes are
			// re-appended after any other children that parent has.
			if (pParentXmlNode == null) { pParentXmlNode = pXmlNode.ParentNode; }
		}
		foreach (XmlNode pXmlNode in aXmlNode)
		{
			pParentXmlNode.RemoveChild(pXmlNode);
		}

		aXmlNode.Sort(pXmlComparer);

		for(int i=0; i<aXmlNode.Count; i++)
		{
			XmlNode pXmlNode = aXmlNode[i] as XmlNode;
			pParentXmlNode.AppendChild(pXmlNode);
		}
	}

	public override object GetValue(object pObject, CComparer.Column pColumn)
	{
		object oProperty;

		XmlNode pXmlNode = pObject as XmlNode;

		// A missing attribute makes Attributes[...] null, so reading Value throws here, and this
		// method has no catch.
		oProperty = CXml.XmlToObj(pColumn.m_pType, pXmlNode.Attributes[pColumn.m_sColumn].Value);

		return oProperty;
	}
}
