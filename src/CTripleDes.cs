using System;
using System.Security.Cryptography;

/// <summary>
/// Runs a block of data through a 3DES transform.
/// </summary>
internal class CTripleDes
{
	/// <summary>
	/// Each block is a whole message: the final-block transform pads or unpads it and leaves the
	/// transform reset, so one transform serves every block of a file.
	/// </summary>
	public static byte[] Transform(byte[] aData, int iOffset, int iCount, ICryptoTransform pTransform)
	{
		return pTransform.TransformFinalBlock(aData, iOffset, iCount);
	}
}
