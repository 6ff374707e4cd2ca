/*
 * The administration (tenant) a web user works in, kept in a cookie of the user's browser so that
 * each request of the user finds it again (see MultiAdministrationType).
 */
using System;
using System.Web;

namespace Welrero.CommunicationCentre.Utilities
{
    public static partial class Common
    {
        /// <summary>
        /// The name of the cookie that holds the administration id.
        /// </summary>
        public const string AdministrationCookieName = "AdministrationId";

        /// <summary>
        /// The administration id the current web request carries in its cookie; Guid.Empty outside
        /// a web request or when the request has no valid administration cookie.
        /// </summary>
        public static Guid GetAdministrationIdFromCookie()
        {
            HttpContext context = HttpContext.Current;
            HttpCookie cookie = context == null ? null : context.Request.Cookies[AdministrationCookieName];
            Guid administrationId;
            return cookie != null && Guid.TryParse(cookie.Value, out administrationId) ? administrationId : Guid.Empty;
        }

        /// <summary>
        /// Sends the administration id to the browser in the administration cookie, and makes it the
        /// one the rest of the current request reads. Does nothing outside a web request.
        /// </summary>
        public static void SetAdministrationCookie(Guid administrationId)
        {
            HttpContext context = HttpContext.Current;
            if (context == null)
            {
                return;
            }
            var cookie = new HttpCookie(AdministrationCookieName, administrationId.ToString()) { HttpOnly = true };
            context.Response.Cookies.Set(cookie);
            context.Request.Cookies.Set(cookie);
        }
    }
}
