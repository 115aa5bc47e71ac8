// Stands in for the maker's web addresses that the program reaches over plain HTTP and that
// cannot be had here: the login service's authorize page, the API's ping and the bucket of import
// templates. Start: VeldalinWeb.exe [port] (5080 by default; under mono on Linux).
using System;
using System.IO;
using System.Net;

namespace VeldalinWeb
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var port = args.Length > 0 ? int.Parse(args[0]) : 5080;
            var templates = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "templates");
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://localhost:{port}/");
            listener.Start();
            Console.WriteLine($"Listening on http://localhost:{port}/");

            while (true)
            {
                var context = listener.GetContext();
                try
                {
                    _Answer(context.Request, context.Response, templates);
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine(e.Message);
                    context.Response.StatusCode = 500;
                }
                finally
                {
                    context.Response.Close();
                }
            }
        }

        private static void _Answer(HttpListenerRequest request, HttpListenerResponse response, string templates)
        {
            var path = request.Url.AbsolutePath;
            var redirectUri = request.QueryString["redirect_uri"];
            var template = Path.Combine(templates, Path.GetFileName(path));

            if (path == "/oauth/authorize" && !string.IsNullOrEmpty(redirectUri))
            {
                // There is no one to sign in here: every visit is sent back with a fresh code.
                response.Redirect(redirectUri + (redirectUri.Contains("?") ? "&" : "?") + "code=" + Guid.NewGuid().ToString("N"));
            }
            else if (path == "/ping")
            {
                response.StatusCode = 200;
            }
            else if (path.StartsWith("/import_template_") && path.EndsWith(".xlsx") && File.Exists(template))
            {
                var bytes = File.ReadAllBytes(template);
                response.ContentType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
                response.ContentLength64 = bytes.Length;
                response.OutputStream.Write(bytes, 0, bytes.Length);
            }
            else
            {
                response.StatusCode = 404;
            }
        }
    }
}
