// Stand-in for the registration web service, which cannot be had here. It serves the registration
// config at the path that the TaldaTor.Shared stand-in names, takes the form post, prints its body,
// and redirects to okurl when the body holds an email and the accepted privacy agreement.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;

namespace RegistrationService
{
    public class Service
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly string prefix;
        private readonly TextWriter output;

        /// <summary>
        /// prefix is the loopback address to serve, ending in "/", for example
        /// "http://localhost:8080/". Each posted body is written to output as a line.
        /// </summary>
        public Service(string prefix, TextWriter output)
        {
            this.prefix = prefix;
            this.output = output;
            listener.Prefixes.Add(prefix);
        }

        public static void Main(string[] args)
        {
            Service service = new Service(args[0], Console.Out);
            service.Start();
            Console.WriteLine("Serving " + args[0]);
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start()
        {
            listener.Start();
            listener.BeginGetContext(OnRequest, null);
        }

        public void Stop()
        {
            listener.Close();
        }

        private void OnRequest(IAsyncResult ar)
        {
            HttpListenerContext context;
            try
            {
                context = listener.EndGetContext(ar);
                listener.BeginGetContext(OnRequest, null);
            }
            catch (Exception)
            {
                // The listener was stopped.
                return;
            }
            HttpListenerResponse response = context.Response;
            string path = context.Request.Url.AbsolutePath.Substring(new Uri(prefix).AbsolutePath.Length);
            if (path == "registration/config.xml")
            {
                string config = String.Format(
                    "<registration><data>&amp;source=standin</data><okurl>{0}ok</okurl><post>{0}post</post><ref>{0}ref</ref></registration>",
                    prefix);
                byte[] bytes = Encoding.UTF8.GetBytes(config);
                response.ContentType = "text/xml";
                response.OutputStream.Write(bytes, 0, bytes.Length);
            }
            else if (path == "post" && context.Request.HttpMethod == "POST")
            {
                string body;
                using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                {
                    body = reader.ReadToEnd();
                }
                output.WriteLine(body);
                var fields = HttpUtility.ParseQueryString(body);
                bool accepted = !String.IsNullOrEmpty(fields["t_email"]) && fields["c_privacy"] == "1";
                response.Redirect(prefix + (accepted ? "ok" : "ref"));
            }
            else if (path != "ok" && path != "ref")
            {
                response.StatusCode = 404;
            }
            response.Close();
        }
    }
}
