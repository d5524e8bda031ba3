/*
 * Sorts Hashtables, using each column name as a key. A missing key gives null, which the base
 * comparer's null rules then place.
 */
using System.Collections;

class CHashtableComparer : CComparer
{
	public override object GetValue(object pObject, CComparer.Column pColumn) { object oProperty = (pObject as Hashtable)[pColumn.m_sColumn]; return oProperty; }
}
