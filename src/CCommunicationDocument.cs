/*
 * Creates an XmlDocument that already holds a utf-8 declaration and an empty root element named
 * Packet. Callers add content under DocumentElement. Dispose follows the standard dispose pattern,
 * but its managed cleanup step does nothing.
 */
using System;
using System.Xml;

class CCommunicationDocument : XmlDocument, IDisposable
{
	public CCommunicationDocument()
	{
		try
		{
			// The declaration has to be appended first, because XmlDocument accepts an
			// XmlDeclaration only as the document's first node.
			XmlDeclaration pDeclaration = this.CreateXmlDeclaration("1.0", "utf-8", null);	this.AppendChild(pDeclaration);
			// A document can have only one root element, so callers must append children to this
			// Packet element, not to the document.
			XmlElement pOut = this.CreateElement("Packet");	this.AppendChild(pOut);
		}
		catch (Exception pException) { string sLog = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace; CDebug.Debug(sLog); CDebug.Write(sLog); CDebug.SendMail("Debug report", sLog); CDebug.Show(sLog, CDebug.Error); }
	}

	void DisposeManaged()
	{
		try { }
		catch (Exception pException) { string sLog = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace; CDebug.Debug(sLog); CDebug.Write(sLog); CDebug.SendMail("Debug report", sLog); CDebug.Show(sLog, CDebug.Error); }
	}

	protected virtual void Dispose(bool bDisposing)
	{
		if(bDisposing){ DisposeManaged(); }
	}
	public void Dispose() { Dispose(true); GC.SuppressFinalize(this); }
}
