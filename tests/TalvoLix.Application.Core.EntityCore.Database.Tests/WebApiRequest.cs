using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Claims;
using System.Text;
using System.Web;
using System.Web.Hosting;

namespace TalvoLix.Application.Core.EntityCore.Database.Tests
{
    /// <summary>
    /// Does the Web API host's part of a request for the facades that read it: HttpContext.Current
    /// for a request of a signed-in user, whose identity carries the claims, with a POSTed form or a
    /// file POSTed as multipart/form-data. End() closes the request.
    /// </summary>
    internal static class WebApiRequest
    {
        public static void SignIn(params Claim[] claims)
        {
            Begin(new PostRequest(string.Empty, new byte[0]), claims);
        }

        public static void PostForm(IDictionary<string, string> fields, params Claim[] claims)
        {
            string body = string.Join("&", fields.Select(field => HttpUtility.UrlEncode(field.Key) + "=" + HttpUtility.UrlEncode(field.Value)));
            Begin(new PostRequest("application/x-www-form-urlencoded", Encoding.UTF8.GetBytes(body)), claims);
        }

        /// <summary>
        /// POSTs the file as the form field "file" and returns it as the request holds it.
        /// </summary>
        public static HttpPostedFile PostFile(string fileName, byte[] content, params Claim[] claims)
        {
            const string boundary = "----TalvoLixTestBoundary";
            var body = new MemoryStream();
            byte[] head = Encoding.UTF8.GetBytes("--" + boundary + "\r\nContent-Disposition: form-data; name=\"file\"; filename=\"" + fileName
                + "\"\r\nContent-Type: application/octet-stream\r\n\r\n");
            byte[] tail = Encoding.UTF8.GetBytes("\r\n--" + boundary + "--\r\n");
            body.Write(head, 0, head.Length);
            body.Write(content, 0, content.Length);
            body.Write(tail, 0, tail.Length);
            Begin(new PostRequest("multipart/form-data; boundary=" + boundary, body.ToArray()), claims);
            return HttpContext.Current.Request.Files["file"];
        }

        public static void End()
        {
            HttpContext.Current = null;
        }

        private static void Begin(HttpWorkerRequest request, Claim[] claims)
        {
            // The application the host runs: at / in the tests' folder.
            AppDomain.CurrentDomain.SetData(".appVPath", "/");
            AppDomain.CurrentDomain.SetData(".appPath", AppDomain.CurrentDomain.BaseDirectory);
            HttpContext.Current = new HttpContext(request) { User = new ClaimsPrincipal(new ClaimsIdentity(claims, "Bearer")) };
        }

        private class PostRequest : SimpleWorkerRequest
        {
            private readonly string contentType;
            private readonly byte[] body;

            public PostRequest(string contentType, byte[] body)
                : base("/", AppDomain.CurrentDomain.BaseDirectory, "api", string.Empty, TextWriter.Null)
            {
                this.contentType = contentType;
                this.body = body;
            }

            public override string GetHttpVerbName() => "POST";

            public override string GetKnownRequestHeader(int index)
            {
                switch (index)
                {
                    case HeaderContentType:
                        return contentType;
                    case HeaderContentLength:
                        return body.Length.ToString();
                    default:
                        return base.GetKnownRequestHeader(index);
                }
            }

            public override string MapPath(string path) => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, path.TrimStart('/'));

            public override byte[] GetPreloadedEntityBody() => body;

            public override bool IsEntireEntityBodyIsPreloaded() => true;
        }
    }
}
