/*
 * Sorts objects by a list of columns, in order of priority. Compare(a, b) first deals with null
 * and the string "NULL", then calls the three-argument overload at column 0. That overload
 * compares one column and moves on to the next column when the values tie. Subclasses override
 * GetValue to pull a column's value out of an object, and CompareValue to change how two values
 * are ordered. Flags are bit masks combined with OR; for example, Descending | NullsAtEnd is 3.
 */
using System;
using System.Collections;
using System.Collections.Generic;

partial class CComparer : IComparer
{
	/// <summary>
	/// Zero means ascending order with nulls first; the other two values are single bits tested
	/// with &amp;.
	/// </summary>
	public static int Default = 0;
	public static int Descending = 1;
	public static int NullsAtEnd = 2;

	public class Column
	{
		public string m_sColumn;
		public int m_iFlags;
		public Type m_pType;

		public Column(string sColumn, int iFlags, Type pType)
		{
			this.m_sColumn = sColumn;
			this.m_iFlags = iFlags;
			this.m_pType = pType;
		}

		/// <summary>
		/// Leaves m_pType null, which suits comparers whose GetValue does not read the type.
		/// </summary>
		public Column(string sColumn, int iFlags)
		{
			this.m_sColumn = sColumn;
			this.m_iFlags = iFlags;
		}
	}

	/// <summary>
	/// List order sets the tie-break order. With no columns at all, the three-argument Compare
	/// returns 0 for every pair.
	/// </summary>
	public readonly List<Column> m_aColumns = new List<Column>();

	public virtual int Compare(object pFirstObject, object pSecondObject, int iColumn)
	{
		int iComparison = 0;
		// An index past the last column, reached when ties keep recursing, means the objects
		// compare equal.
		if (m_aColumns.Count - 1 < iColumn)
		{
			iComparison = 0;
		}
		else
		{
			Column pColumn = m_aColumns[iColumn];
			if (pFirstObject == null && pSecondObject == null) { iComparison = 0; } else
			if (pFirstObject == null)
			{
				// Without NullsAtEnd a null sorts first ascending and last descending; with
				// NullsAtEnd it ends up last in both directions.
				if ((pColumn.m_iFlags & CComparer.Descending) == CComparer.Descending)
				{
					if ((pColumn.m_iFlags & CComparer.NullsAtEnd) == CComparer.NullsAtEnd) { iComparison = 1; }
					else { iComparison = 1; }
				}
				else
					if ((pColumn.m_iFlags & CComparer.NullsAtEnd) == CComparer.NullsAtEnd) { iComparison = 1; }
					else { iComparison = -1; }
			} else
			if (pSecondObject == null)
			{
				if ((pColumn.m_iFlags & CComparer.Descending) == CComparer.Descending)
				{
					if ((pColumn.m_iFlags & CComparer.NullsAtEnd) == CComparer.NullsAtEnd) { iComparison = -1; }
					else { iComparison = -1; }
				}
				else
					if ((pColumn.m_iFlags & CComparer.NullsAtEnd) == CComparer.NullsAtEnd) { iComparison = -1; }
					else { iComparison = 1; }
			}
			else
			{
				object oValue1 = this.GetValue(pFirstObject, pColumn);
				object oValue2 = this.GetValue(pSecondObject, pColumn);
				if (oValue1 == null && oValue2 == null)
				{
					// When both values are null, the tie moves on to the next column. Past the
					// last column, the guard above returns 0.
					iComparison = this.Compare(pFirstObject, pSecondObject, iColumn + 1);
				}
				else
					if (oValue1 == null)
					{
						if ((pColumn.m_iFlags & CComparer.Descending) == CComparer.Descending)
						{
							if ((pColumn.m_iFlags & CComparer.NullsAtEnd) == CComparer.NullsAtEnd) { iComparison = 1; }
							else { iComparison = 1; }
						}
						else
							if ((pColumn.m_iFlags & CComparer.NullsAtEnd) == CComparer.NullsAtEnd) { iComparison = 1; }
							else { iComparison = -1; }
					}
					else
						if (oValue2 == null)
						{
							if ((pColumn.m_iFlags & CComparer.Descending) == CComparer.Descending)
							{
								if ((pColumn.m_iFlags & CComparer.NullsAtEnd) == CComparer.NullsAtEnd) { iComparison = -1; }
								else { iComparison = -1; }
							}
							else
								if ((pColumn.m_iFlags & CComparer.NullsAtEnd) == CComparer.NullsAtEnd) { iComparison = -1; }
								else { iComparison = 1; }
						}
						else
						{
							int iResult = this.CompareValue(oValue1, oValue2, pColumn);
							if (iResult == 0)
							{
								// The last column tied, so the objects are equal and no further
								// recursion happens.
								if (iColumn == m_aColumns.Count - 1)
								{
									iComparison = 0;
								}
								else
								{
									iComparison = this.Compare(pFirstObject, pSecondObject, iColumn + 1);
								}
							}
							else
							{
								iComparison = iResult;
							}
						}
			}
		}
		return iComparison;
	}

    public virtual int Compare(object pFirstObject, object pSecondObject)
	{
		int iComparison = 0;
		// At this level, nulls and the "NULL" string always sort first, whatever the column flags
		// say. Equals("NULL") can only be true for an object equal to that string.
		if (pFirstObject == null && pSecondObject == null) { iComparison = 0; } else
			if (pFirstObject == null) { iComparison = -1; } else
				if (pSecondObject == null) { iComparison = 1; } else

					if (pFirstObject.Equals("NULL") && pSecondObject.Equals("NULL")) { iComparison = 0; } else
						if (pFirstObject.Equals("NULL")) { iComparison = -1; } else
							if (pSecondObject.Equals("NULL")) { iComparison = 1; }
							else { iComparison = this.Compare(pFirstObject, pSecondObject, 0); }
		return iComparison;
	}

	/// <summary>
	/// The base version returns the object itself, so a single-column base comparer orders whole
	/// objects.
	/// </summary>
	public virtual object GetValue(object pObject, CComparer.Column pColumn) { object oObject = pObject; return oObject; }

	/// <summary>
	/// Compares two non-null column values in their natural order, reversed for Descending.
	/// </summary>
	public virtual int CompareValue(object oValue1, object oValue2, CComparer.Column pColumn)
	{
		// Comparer.Default uses IComparable and compares strings with the current culture. It
		// throws ArgumentException when neither value is IComparable. Example: with Descending,
		// values 3 and 5 give -1, which is negated to 1, so 5 sorts before 3.
		int iResult = Comparer.Default.Compare(oValue1, oValue2);
		return ((pColumn.m_iFlags & CComparer.Descending) == CComparer.Descending) ? -iResult : iResult;
	}
}
