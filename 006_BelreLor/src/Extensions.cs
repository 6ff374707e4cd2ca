using System;
using System.Net;
using System.Text;
using System.ServiceModel;
using System.ServiceModel.Channels;

/// <summary>
/// Klasse voorzien van extension methods die de administratie van de Cookies vergemakkelijkt
/// </summary>
public static class Extensions
{
    /// <summary>
    /// Haalt de cookies op uit de HttpResponseMessageProperty van het actuele request
    /// </summary>
    /// <param name="context">De actuele OperationContext</param>
    /// <returns>Cookies als een string</returns>
    public static string GetOutgoingCookies(this OperationContext context)
    {
        var response = context.IncomingMessageProperties[HttpResponseMessageProperty.Name] as HttpResponseMessageProperty;
        var setCookie = response == null ? null : response.Headers[HttpResponseHeader.SetCookie];
        return setCookie == null ? string.Empty : BuildCookies(setCookie);
    }

    /// <summary>
    /// Schrijft meegegeven Cookies in de HttpRequestMessageProperty van het actuele request
    /// </summary>
    /// <param name="context">De actuele OperationContext</param>
    /// <param name="cookies">De cookies die geschreven moeten worden</param>
    public static void SetOutgoingCookies(this OperationContext context, string cookies)
    {
        var request = new HttpRequestMessageProperty();
        request.Headers.Add(HttpRequestHeader.Cookie, cookies);

        context.OutgoingMessageProperties[HttpRequestMessageProperty.Name] = request;
    }

    /// <summary>
    /// Bouwt de Cookies die naar de Server gestuurd worden op
    /// </summary>
    /// <param name="incomingCookies">De Cookies die binnen zijn gekomen met het response</param>
    /// <returns>De cookies die naar de server gestuured worden met een volgend request</returns>
    /// <remarks>Hierbij worden de attributen &apos;path&apos;, &apos;expire&apos; niet overgenomen</remarks>
    private static string BuildCookies(string incomingCookies)
    {
        var segments = incomingCookies.Split(new char[] { ',', ';' });
        var builder = new StringBuilder(incomingCookies.Length * 10);
        foreach (var valueSegment in segments)
        {
            if ((valueSegment.IndexOf("=", StringComparison.CurrentCulture) > 0)
                && (!valueSegment.Trim().StartsWith("path", StringComparison.CurrentCulture))
                && (!valueSegment.Trim().StartsWith("expires", StringComparison.CurrentCulture)))
            {
                builder.Append(valueSegment).Append("; ");
            }
        }
        if (builder.Length > 0)
        {
            builder.Remove(builder.Length - 2, 2);
        }

        return builder.ToString();
    }

    /// <summary>
    /// Controleert of een string lukrauw omgezet kan worden in een Guid
    /// </summary>
    public static bool TryParse(string guidString, out Guid guid)
    {
        guid = Guid.Empty;
        try
        {
            guid = new Guid(guidString);
            return true;
        }
        catch
        {
            return false;
        }
    }
}
