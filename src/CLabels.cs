using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;

/// <summary>
/// Labels printed from a label template on a raw printer.
/// </summary>
internal class CLabels
{
	public class LabelData
	{
		public int m_iNumCopies;
	}

	public static ArrayList GenerateOutputs(CHtmlPrinter pPrinter, XmlElement pTemplate, List<LabelData> aLabels, bool bPreview, bool bBytes, object pReserved, bool bFeed, int iOffsetX, int iOffsetY)
	{
		throw new NotImplementedException("area: print");
	}
}
