/*
 * Static checks that turn strings into yes/no answers for IPv4 and IPv6 addresses, domains, e-mail
 * addresses, BICs, integers and VAT IDs. Each method stands alone and none reads shared state.
 * Empty or unparsable input gives false rather than an exception.
 */
using System;
using System.Net;
using System.Text.RegularExpressions;

internal class CValidators
{
    private static System.Collections.Hashtable m_pIbanLengths = null;

    public static bool ValidIPAddress( string sIPAddress )
    {
        try
        {
            // Parse throws on text it cannot read; the catch turns that into false, and an IPv6
            // result also falls through to false.
            var pIpAddress = System.Net.IPAddress.Parse( sIPAddress );
            if( pIpAddress.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork )
                return true;
        }
        catch
        {
        }
        return false;
    }

    public static bool ValidIPv6Address( string sIPv6Address )
    {
        try
        {
            // Same approach as the IPv4 check, but it accepts only the InterNetworkV6 family.
            var pIpAddress = System.Net.IPAddress.Parse( sIPv6Address );
            if( pIpAddress.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6 )
                return true;
        }
        catch
        {
        }
        return false;
    }

    public static bool ValidDomain( string sDomain )
    {
        if( sDomain == null ||
            sDomain.Equals( "" ) == true )
        {
            return false;
        }
        // The first part is either the first three IPv4 octets after an opening bracket, or one or
        // more labels that each end in a dot. The last part is 2–4 letters or 1–3 digits, with an
        // optional closing bracket. For example, "mail.example.com" matches, but "localhost" fails
        // because it has no dot.
        const string sDomainPattern = "^((\\[[0-9]{1,3}\\.[0-9]{1,3}\\.[0-9]{1,3}\\.)|(([a-zA-Z0-9\\-]+\\.)+))([a-zA-Z]{2,4}|[0-9]{1,3})(\\]?)$";
        var pRegex = new Regex( sDomainPattern );
        if( pRegex.IsMatch( sDomain ) == true )
        {
            return true;
        }
        return false;
    }

    public static bool ValidEmail( string sEmail )
    {
        if( sEmail == null ||
            sEmail.Equals( "" ) == true )
        {
            return false;
        }

        // The local part allows only ASCII letters, digits, underscore, hyphen and dot, and the
        // part after @ follows the same rules as in ValidDomain.
        const string sEMailPattern = "^([a-zA-Z0-9_\\-\\.]+)@((\\[[0-9]{1,3}\\.[0-9]{1,3}\\.[0-9]{1,3}\\.)|(([a-zA-Z0-9\\-]+\\.)+))([a-zA-Z]{2,4}|[0-9]{1,3})(\\]?)$";
        var pRegex = new Regex( sEMailPattern );
        if( pRegex.IsMatch( sEmail ) == true )
        {
            return true;
        }
        return false;
    }

    public static bool ValidBic( string sBic )
    {
        try
        {
            if( sBic == null || sBic.Equals( "" ) == true )
                return false;

            // A BIC has 8 characters, or 11 when a three-character branch suffix is present.
            if( sBic.Length != 8 && sBic.Length != 11 )
                return false;

            // Positions 0–5 must be uppercase A–Z, so lowercase input is rejected.
            for( int i = 0; i <= 3; i++ )
            {
                if( sBic[ i ] < 'A' || sBic[ i ] > 'Z' )
                    return false;
            }

            for( int i = 4; i <= 5; i++ )
            {
                if( sBic[ i ] < 'A' || sBic[ i ] > 'Z' )
                    return false;
            }

            // Positions 6–7 may be an uppercase letter or a digit.
            for( int i = 6; i <= 7; i++ )
            {
                if( sBic[ i ] < 'A' || sBic[ i ] > 'Z' )
                    if( sBic[ i ] < '0' || sBic[ i ] > '9' )
                        return false;
            }


            // The branch suffix at 8–10 follows the same letter-or-digit rule.
            if( sBic.Length == 11 )
            {
                for( int i = 8; i <= 10; i++ )
                {
                    if( sBic[ i ] < 'A' || sBic[ i ] > 'Z' )
                        if( sBic[ i ] < '0' || sBic[ i ] > '9' )
                            return false;
                }
            }

            return true;
        }
        catch( Exception pEx )
        {
            CDebug.Debug( pEx.Message );
            return false;
        }
    }

    public static bool IsInteger( string sValue, bool bAllowSign )
    {
        if( sValue == null || sValue.Equals( "" ) == true )
        {
            return false;
        }

        try
        {
            bool bRet = true;
            for( int i = 0; i < sValue.Length; i++ )
            {
                // Char.IsDigit accepts Unicode decimal digits, not only ASCII 0–9.
                if( Char.IsDigit( sValue[ i ] ) == true )
                {
                    continue;
                }

                // A '+' or '-' is accepted only as the first character and only when bAllowSign is
                // set.
                if( i == 0 && bAllowSign == true )
                {
                    if( sValue[ i ] == '+' || sValue[ i ] == '-' )
                    {
                        continue;
                    }
                }

                bRet = false;
                break;
            }
            return bRet;
        }
        catch
        {
        }

        return false;
    }

    public static bool ValidateVatId(string sId, string sCountry, bool bAllowCountryPrefix)
    {
        try
        {
            if (sId == null || sId.Equals(""))
            {
                return false;
            }
            if (sCountry == null || sCountry.Equals(""))
            {
                return false;
            }
            // A leading country code is removed before checking, or the ID is rejected if
            // bAllowCountryPrefix is false.
            if (sId.StartsWith(sCountry))
            {
                if (bAllowCountryPrefix == false)
                    return false;
                sId = sId.Substring(sCountry.Length);
            }

            // http://en.wikipedia.org/wiki/VAT_identification_number#Slovenia

            if (sCountry == "SI")
            {
                if (IsInteger(sId, false) == false ||
                    sId.Length != 8)
                {
                    return false;
                }

                int iSum = 0;
                // Digits 0–6 are weighted 8 down to 2; for example, "1234567" sums to
                // 8+14+18+20+20+18+14 = 112.
                for (int i = 0, j = 8; i <= 6; i++, j--)
                    iSum += int.Parse(sId.Substring(i, 1)) * j;

                // With that sum, 112 % 11 = 2 and 11 − 2 = 9, so "12345679" passes. A remainder of
                // 0 gives 11, which no single digit can match.
                int iCheckDigit = 11 - (iSum % 11);
                if (iCheckDigit == 10)
                    iCheckDigit = 0;

                if (int.Parse(sId.Substring(7, 1)) != iCheckDigit)
                    return false;
            }

            return true;
        }
        catch( Exception pEx )
        {
            CDebug.Debug( pEx.Message );
            return false;
        }
    }
}
