/*
 * Holds barcode fields; numeric ones are boxed ValueType references, which may be null.
 */
using System;

class TBarcode
{
    public TBarcode() { }

    public ValueType m_iLength;
    public String m_sPrefix;
    public String m_sCipher;
    public ValueType m_iValue;
    public ValueType m_iAmount;
    public ValueType m_iWeight;
};
