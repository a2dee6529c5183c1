/*
 * Keeps one page's URL, signed-in user, last status and HTML. Open fetches the page with a GET.
 * Each PostBack posts back to the same URL the form fields found in the current HTML, plus the
 * event target, argument and extra fields, then replaces Status and Html with the response.
 * Chained postbacks therefore carry whatever state the previous response returned. Send makes the
 * request in both cases, and Attribute reads the input tags that PostBack rebuilds the form from.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;


namespace Backend.Tests
{
    /// <summary>
    /// A page of the web application as a browser holds it: opened as a Windows user, and posted
    /// back with its hidden fields and inputs as the page's own controls post them.
    /// </summary>
    class WebForm
    {
        public const string Site = "http://127.0.0.1:8080/";

        readonly string url, user;
        public int Status { get; private set; }
        public string Html { get; private set; }

        WebForm(string url, string user)
        {
            this.url = url;
            this.user = user;
        }

        public static WebForm Open(string path, string user)
        {
            WebForm form = new WebForm(Site + path, user);
            form.Send(null);
            return form;
        }

        /// <summary>Posts the form back, as a link (eventTarget) or a button (a field with its name) does.</summary>
        public WebForm PostBack(string eventTarget, string eventArgument, params (string name, string value)[] fields)
        {
            var values = new Dictionary<string, string>();
            // Collects hidden, text and checked checkbox inputs as a browser would submit them; a
            // checkbox with no value sends "on", and a text or hidden input with no value sends an
            // empty string. Select and textarea elements are not collected.
            foreach (Match input in Regex.Matches(Html, "<input[^>]*>"))
            {
                string type = Attribute(input.Value, "type"), name = Attribute(input.Value, "name");
                if (name != null && (type == "hidden" || type == "text" || (type == "checkbox" && input.Value.Contains("checked"))))
                    values[name] = Attribute(input.Value, "value") ?? (type == "checkbox" ? "on" : "");
            }
            values["__EVENTTARGET"] = eventTarget ?? "";
            values["__EVENTARGUMENT"] = eventArgument ?? "";
            // Extra fields are applied last, so they override any value of the same name taken
            // from the page.
            foreach (var (name, value) in fields)
                values[name] = value;

            var body = new StringBuilder();
            // URL-encodes each key and value and joins the pairs with &, as
            // application/x-www-form-urlencoded requires.
            foreach (var pair in values)
                body.Append(body.Length == 0 ? "" : "&").Append(WebUtility.UrlEncode(pair.Key)).Append('=').Append(WebUtility.UrlEncode(pair.Value));
            Send(body.ToString());
            return this;
        }

        /// <summary>The name of the first input whose name ends as given.</summary>
        public string InputName(string endsWith)
        {
            // The name must be double-quoted; the escaped suffix lets names containing $ or .
            // match literally.
            Match match = Regex.Match(Html, "name=\"([^\"]*" + Regex.Escape(endsWith) + ")\"");
            Assert(match.Success, "no input " + endsWith);
            return match.Groups[1].Value;
        }

        /// <summary>The text of the page without its tags.</summary>
        public string Text
        {
            // Scripts are removed first, across lines, so their code does not show as text; each
            // remaining tag becomes a space, and entities are decoded last.
            get { return WebUtility.HtmlDecode(Regex.Replace(Regex.Replace(Html, "(?s)<script.*?</script>", ""), "<[^>]+>", " ")); }
        }

        static string Attribute(string tag, string name)
        {
            // Needs whitespace before the attribute and a double-quoted value; a missing attribute
            // gives null, and a found value is HTML-decoded.
            Match match = Regex.Match(tag, "\\s" + name + "=\"([^\"]*)\"");
            return match.Success ? WebUtility.HtmlDecode(match.Groups[1].Value) : null;
        }

        static void Assert(bool condition, string message)
        {
            if (!condition) throw new InvalidOperationException(message);
        }

        void Send(string form)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            // Every request carries Basic credentials for the user with a fixed password, which is
            // how the page is opened as that user.
            request.Headers["Authorization"] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":x"));
            if (form != null)
            {
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                byte[] bytes = Encoding.UTF8.GetBytes(form);
                using (Stream stream = request.GetRequestStream())
                    stream.Write(bytes, 0, bytes.Length);
            }
            HttpWebResponse response;
            try
            {
                response = (HttpWebResponse)request.GetResponse();
            }
            catch (WebException ex) when (ex.Response != null)
            {
                // An error status such as 401 or 500 still yields its response, so Status and Html
                // record the error page; a failure with no response propagates.
                response = (HttpWebResponse)ex.Response;
            }
            using (response)
            using (var reader = new StreamReader(response.GetResponseStream()))
            {
                Status = (int)response.StatusCode;
                Html = reader.ReadToEnd();
            }
        }
    }
}
