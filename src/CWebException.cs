/*
 * Exception with a message and a public Response field for an attached CHttpWebResponse.
 */
using System;

internal class CWebException : Exception
{
    public CWebException(string sMessage) : base(sMessage)
    {
    }

    public CHttpWebResponse Response;
}
