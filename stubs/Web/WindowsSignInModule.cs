// Stand-in for IIS Windows sign-in: signs each request in as the DOMAIN\alias of its Basic
// Authorization header (the password is not checked), and asks for one when it is missing.
using System;
using System.Security.Principal;
using System.Text;
using System.Web;

namespace Stubs.Web
{
    public class WindowsSignInModule : IHttpModule
    {
        public void Init(HttpApplication application)
        {
            application.AuthenticateRequest += delegate
            {
                HttpContext context = application.Context;
                string header = context.Request.Headers["Authorization"];
                if (header == null || !header.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
                {
                    context.Response.StatusCode = 401;
                    context.Response.AddHeader("WWW-Authenticate", "Basic realm=\"Windows\"");
                    application.CompleteRequest();
                    return;
                }
                string credentials = Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6).Trim()));
                string name = credentials.Split(':')[0];
                context.User = new GenericPrincipal(new GenericIdentity(name, "Windows"), new string[0]);
            };
        }

        public void Dispose()
        {
        }
    }
}
