/// <summary>
/// Holds two fixed byte sequences as compile-time constants: 24 key bytes numbered 0 to 23, and 8
/// IV bytes numbered 0 to 7.
/// </summary>
class CLicenseKeys 
{
	/// <summary>
	/// Because these are const, the compiler copies each value into every assembly that reads it,
	/// so changing one means rebuilding those callers.
	/// </summary>
	public const byte LICENSE_KEY_0		= 6;
	public const byte LICENSE_KEY_1		= 1;
	public const byte LICENSE_KEY_2		= 39;
	public const byte LICENSE_KEY_3		= 16;
	public const byte LICENSE_KEY_4		= 44;
	public const byte LICENSE_KEY_5		= 6;
	public const byte LICENSE_KEY_6		= 2;
	public const byte LICENSE_KEY_7		= 7;
	public const byte LICENSE_KEY_8		= 18;
	public const byte LICENSE_KEY_9		= 16;
	public const byte LICENSE_KEY_10	= 5;
	public const byte LICENSE_KEY_11	= 76;
	public const byte LICENSE_KEY_12	= 2;
	public const byte LICENSE_KEY_13	= 23;
	public const byte LICENSE_KEY_14	= 14;
	public const byte LICENSE_KEY_15	= 4;
	public const byte LICENSE_KEY_16	= 12;
	public const byte LICENSE_KEY_17	= 8;
	public const byte LICENSE_KEY_18	= 121;
	public const byte LICENSE_KEY_19	= 3;
	public const byte LICENSE_KEY_20	= 22;
	public const byte LICENSE_KEY_21	= 9;
	public const byte LICENSE_KEY_22	= 6;
	public const byte LICENSE_KEY_23	= 24;
	
	/// <summary>
	/// This is a separate eight-byte sequence, and each name's numeric suffix gives that byte's
	/// position.
	/// </summary>
	public const byte LICENSE_IV_0	= 5;
	public const byte LICENSE_IV_1	= 6;
	public const byte LICENSE_IV_2	= 3;
	public const byte LICENSE_IV_3	= 128;
	public const byte LICENSE_IV_4	= 8;
	public const byte LICENSE_IV_5	= 2;
	public const byte LICENSE_IV_6	= 1;
	public const byte LICENSE_IV_7	= 6;
	
}
