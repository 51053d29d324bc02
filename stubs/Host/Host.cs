// Stand-in for SharePoint's page serving: hosts ASP.NET in this process behind HttpListener and
// serves one folder. Usage: mono Host.exe <address, such as http://127.0.0.1:8080/> <folder>
using System;
using System.IO;
using System.Net;
using System.Web;
using System.Web.Hosting;

namespace PageHost
{
    public class Host : MarshalByRefObject
    {
        public static void Main(string[] args)
        {
            string folder = Path.GetFullPath(args[1]);
            Host host = (Host)ApplicationHost.CreateApplicationHost(typeof(Host), "/", folder);
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(args[0]);
            listener.Start();
            Console.WriteLine("Serving {0} at {1}", folder, args[0]);
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                string page = context.Request.Url.AbsolutePath.TrimStart('/');
                string file = Path.Combine(folder, page);
                byte[] body;
                if (!File.Exists(file))
                {
                    context.Response.StatusCode = 404;
                    body = new byte[0];
                }
                else if (file.EndsWith(".aspx", StringComparison.OrdinalIgnoreCase))
                {
                    // .aspx pages go through ASP.NET.
                    context.Response.ContentType = "text/html";
                    body = context.Response.ContentEncoding.GetBytes(host.Process(page, context.Request.Url.Query.TrimStart('?')));
                }
                else
                {
                    // Mono's static file handler sends an empty body through SimpleWorkerRequest,
                    // so other files are sent straight from disk.
                    context.Response.ContentType = MimeMapping.GetMimeMapping(file);
                    body = File.ReadAllBytes(file);
                }
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }

        /// Runs in the ASP.NET application's domain and returns the page's output.
        public string Process(string page, string query)
        {
            StringWriter writer = new StringWriter();
            HttpRuntime.ProcessRequest(new SimpleWorkerRequest(page, query, writer));
            return writer.ToString();
        }
    }
}
