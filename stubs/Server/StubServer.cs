// Stand-in for the product's web service, which can't be had here: an HttpListener on 127.0.0.1
// that answers the calls the client's own HTTP code makes, from in-memory state.
// Each area adds its routes in its own file: a part of this partial class with a method marked
// [Routes] that calls Map(method, path, handler); the constructor runs every such method.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using Newtonsoft.Json;

namespace Stubs.Server
{
    [AttributeUsage(AttributeTargets.Method)]
    public class RoutesAttribute : Attribute
    {
    }

    /// <summary>
    /// One request as a handler sees it.
    /// </summary>
    public class Call
    {
        public string Method;
        public string Path;
        public NameValueCollection Query;
        public NameValueCollection Headers;
        /// <summary>
        /// The body as it came, and as UTF-8 text.
        /// </summary>
        public byte[] Data;
        public string Body;

        public T Read<T>()
        {
            return JsonConvert.DeserializeObject<T>(Body);
        }
    }

    public partial class StubServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        // "METHOD path" -> handler; a path ending in '*' matches every path with that prefix.
        private readonly Dictionary<string, Func<Call, object>> routes = new Dictionary<string, Func<Call, object>>();

        public StubServer(int port)
        {
            foreach (MethodInfo m in GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                if (m.IsDefined(typeof(RoutesAttribute), false))
                {
                    m.Invoke(this, null);
                }
            }
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            new Thread(Loop) { IsBackground = true }.Start();
        }

        /// <summary>
        /// The path of an address the client builds (BusinessUrl), null when it has none.
        /// </summary>
        public static string PathOf(string url)
        {
            return string.IsNullOrEmpty(url) ? null : new Uri(new Uri("http://127.0.0.1/"), url).AbsolutePath;
        }

        /// <summary>
        /// A handler's result is written as JSON (a string as it is, a byte[] as a file); an unset
        /// path is skipped.
        /// </summary>
        public void Map(string method, string path, Func<Call, object> handler)
        {
            if (!string.IsNullOrEmpty(path))
            {
                routes[method + " " + path] = handler;
            }
        }

        /// <summary>
        /// The answer the client's Util.Http reads: code 0 is success.
        /// </summary>
        public static object Ok(object data)
        {
            return new { code = 0, message = "", data };
        }

        public static object Fail(string message)
        {
            return new { code = 1, message };
        }

        private void Loop()
        {
            while (true)
            {
                HttpListenerContext ctx;
                try
                {
                    ctx = listener.GetContext();
                }
                catch (Exception)
                {
                    return; // stopped
                }
                // One request at a time, so the state in the areas needs no locks.
                Handle(ctx);
            }
        }

        private void Handle(HttpListenerContext ctx)
        {
            int status = 200;
            string answer = null;
            byte[] file = null;
            try
            {
                var call = new Call
                {
                    Method = ctx.Request.HttpMethod,
                    Path = ctx.Request.Url.AbsolutePath,
                    Query = ctx.Request.QueryString,
                    Headers = ctx.Request.Headers,
                };
                using (var data = new MemoryStream())
                {
                    ctx.Request.InputStream.CopyTo(data);
                    call.Data = data.ToArray();
                }
                call.Body = Encoding.UTF8.GetString(call.Data);
                string key = call.Method + " " + call.Path;
                Func<Call, object> handler;
                if (!routes.TryGetValue(key, out handler))
                {
                    handler = routes.Where(r => r.Key.EndsWith("*") && key.StartsWith(r.Key.TrimEnd('*'))).Select(r => r.Value).FirstOrDefault();
                }
                if (handler == null)
                {
                    status = 404;
                    answer = JsonConvert.SerializeObject(Fail("no route " + key));
                }
                else
                {
                    object result = handler(call);
                    file = result as byte[];
                    if (file == null)
                    {
                        answer = result as string ?? JsonConvert.SerializeObject(result);
                    }
                }
            }
            catch (Exception ex)
            {
                status = 500;
                answer = JsonConvert.SerializeObject(Fail(ex.Message));
            }
            try
            {
                byte[] bytes = file ?? Encoding.UTF8.GetBytes(answer);
                ctx.Response.StatusCode = status;
                ctx.Response.ContentType = file != null ? "application/octet-stream" : "application/json;charset=UTF-8";
                ctx.Response.ContentLength64 = bytes.Length;
                ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                ctx.Response.Close();
            }
            catch (Exception)
            {
                // the client went away
            }
        }

        public void Dispose()
        {
            listener.Close();
        }

        /// <summary>
        /// Server.exe &lt;port&gt;: serves until the process is stopped.
        /// </summary>
        public static void Main(string[] args)
        {
            using (new StubServer(int.Parse(args[0])))
            {
                Console.WriteLine("listening on http://127.0.0.1:" + args[0] + "/");
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
