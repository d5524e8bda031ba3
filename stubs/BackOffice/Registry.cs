// Part of the back-office server stand-in (see BackOffice.cs): the registry editors. The edited
// files are kept in its store (registry/), which Load reads before its sample, so that the next
// registry download carries the edits. Rows are the registry's: one element per row, its key
// i<RowName>; a deleted row stays with bDeleted="1".
//   RegistryRows    sFile (session)           -> the file's rows that are not deleted
//   RegistrySave    sFile, <Row .../> (session) -> a row without a key gets the next one (and its key as
//                   an empty sCipher); the given attributes are set, given children replace the row's -> iId
//   RegistryDelete  sFile, <Row iRow=""/> (session) -> the row is marked deleted
using System;
using System.IO;
using System.Linq;
using System.Xml;

namespace BackOffice;

public partial class BackOfficeServer
{
	static readonly string[] m_aRegistryFiles = { "Item.xml", "Units.xml", "Partners.xml", "Payment.xml", "User.xml", "TouchKey.xml" };

	XmlDocument RegistryFile(XmlElement pRequest)
	{
		Session();
		if (!m_aRegistryFiles.Contains(pRequest.GetAttribute("sFile"))) throw new Exception("Šifranta " + pRequest.GetAttribute("sFile") + " ni mogoče urejati.");
		return Load(pRequest.GetAttribute("sFile"));
	}

	static XmlElement RegistryRow(XmlDocument pFile, XmlElement pRow)
	{
		string sKey = "i" + pRow.Name;
		return pFile.DocumentElement.ChildNodes.OfType<XmlElement>().FirstOrDefault(p => p.Name == pRow.Name && p.GetAttribute(sKey) == pRow.GetAttribute(sKey));
	}

	void OnRegistryRows(XmlElement pRequest, XmlElement pAnswer)
	{
		foreach (XmlElement pRow in RegistryFile(pRequest).DocumentElement.ChildNodes.OfType<XmlElement>().Where(p => p.GetAttribute("bDeleted") != "1"))
			pAnswer.AppendChild(pAnswer.OwnerDocument.ImportNode(pRow, true));
	}

	void OnRegistrySave(XmlElement pRequest, XmlElement pAnswer)
	{
		XmlDocument pFile = RegistryFile(pRequest);
		XmlElement pSent = pRequest.ChildNodes.OfType<XmlElement>().First(), pRow = RegistryRow(pFile, pSent);
		string sKey = "i" + pSent.Name;
		if (pSent.GetAttribute(sKey) == "" || pRow == null)
		{
			int iId = pFile.DocumentElement.ChildNodes.OfType<XmlElement>().Select(p => int.TryParse(p.GetAttribute(sKey), out int i) ? i : 0).DefaultIfEmpty(0).Max() + 1;
			pRow = (XmlElement)pFile.DocumentElement.AppendChild(pFile.CreateElement(pSent.Name));
			pRow.SetAttribute(sKey, iId.ToString());
			if (pSent.HasAttribute("sCipher") && pSent.GetAttribute("sCipher") == "") pSent.SetAttribute("sCipher", iId.ToString());
		}
		foreach (XmlAttribute pAttribute in pSent.Attributes)
			if (pAttribute.Name != sKey) pRow.SetAttribute(pAttribute.Name, pAttribute.Value);
		if (pSent.HasChildNodes)
		{
			foreach (XmlNode pChild in pRow.ChildNodes.OfType<XmlElement>().ToList()) pRow.RemoveChild(pChild);
			foreach (XmlElement pChild in pSent.ChildNodes.OfType<XmlElement>()) pRow.AppendChild(pFile.ImportNode(pChild, true));
		}
		SaveRegistryFile(pRequest.GetAttribute("sFile"), pFile);
		pAnswer.SetAttribute("iId", pRow.GetAttribute(sKey));
	}

	void OnRegistryDelete(XmlElement pRequest, XmlElement pAnswer)
	{
		XmlDocument pFile = RegistryFile(pRequest);
		XmlElement pRow = RegistryRow(pFile, pRequest.ChildNodes.OfType<XmlElement>().First()) ?? throw new Exception("Vrstica ne obstaja.");
		pRow.SetAttribute("bDeleted", "1");
		SaveRegistryFile(pRequest.GetAttribute("sFile"), pFile);
	}

	void SaveRegistryFile(string sFile, XmlDocument pFile)
	{
		Directory.CreateDirectory(Path.Combine(m_sStore, "registry"));
		pFile.Save(Path.Combine(m_sStore, "registry", sFile));
	}
}
