using System;
using System.Security.Cryptography;

/// <summary>
/// Runs a block of data through a 3DES transform.
/// </summary>
internal class CTripleDes
{
	public static byte[] Transform(byte[] aData, int iOffset, int iCount, ICryptoTransform pTransform)
	{
		throw new NotImplementedException("area: inventory");
	}
}
