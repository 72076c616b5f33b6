/*
 * Builds and sends a multipart/form-data POST by hand. Add and AddFile only queue name/value and
 * name/path pairs, and PostForm writes them to the request stream: all text fields first, then
 * each file, then the closing boundary. The answer is parsed as a RestResponse whose body stays
 * untyped. Any exception, whether from the network or from a file, is logged with the URL and
 * turns into null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using CalroVel.Models;
using Newtonsoft.Json;
using NLog;

namespace CalroVel.Utils.FormDataReq
{
    /// <summary>
    /// A multipart/form-data POST of text fields and files.
    /// </summary>
    public class FormData
    {
        private static Logger logger = LogManager.GetLogger("CalroVel.Utils.FormDataReq.FormData");

        /// <summary>
        /// Lists, not dictionaries, so duplicate names and the order of the calls are kept in the
        /// body.
        /// </summary>
        private List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
        private List<KeyValuePair<string, string>> files = new List<KeyValuePair<string, string>>();

        public void Add(string name, string value)
        {
            fields.Add(new KeyValuePair<string, string>(name, value));
        }

        /// <summary>
        /// One part per call; a name may be added many times.
        /// </summary>
        public void AddFile(string name, string filePath)
        {
            files.Add(new KeyValuePair<string, string>(name, filePath));
        }

        /// <summary>
        /// Posts the form to url and reads the answer; null when the call fails. headers, cookies
        /// and encoding (UTF-8 when null) are optional.
        /// </summary>
        public RestResponse<object> PostForm(string url, Dictionary<string, string> headers, CookieContainer cookies, Encoding encoding, int timeout)
        {
            encoding = encoding ?? Encoding.UTF8;
            // A fresh random boundary for each call: Guid format "N" gives 32 hex digits with no
            // dashes, so the marker is 36 characters long.
            string boundary = "----" + Guid.NewGuid().ToString("N");
            try
            {
                HttpWebRequest request = WebRequest.Create(url) as HttpWebRequest;
                request.Method = "POST";
                request.ContentType = "multipart/form-data; boundary=" + boundary;
                // Timeout is in milliseconds and covers GetRequestStream and GetResponse; a null
                // cookies container sends and keeps no cookies.
                request.Timeout = timeout;
                request.CookieContainer = cookies;
                if (headers != null)
                {
                    foreach (var header in headers)
                    {
                        request.Headers[header.Key] = header.Value;
                    }
                }
                using (Stream stream = request.GetRequestStream())
                {
                    foreach (var field in fields)
                    {
                        Write(stream, encoding, "--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + field.Key + "\"\r\n\r\n" + field.Value + "\r\n");
                    }
                    foreach (var file in files)
                    {
                        Write(stream, encoding, "--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + file.Key + "\"; filename=\"" + Path.GetFileName(file.Value) + "\"\r\nContent-Type: application/octet-stream\r\n\r\n");
                        // The whole file is read into memory; a missing file throws here, after
                        // the request stream is already open, and PostForm returns null.
                        byte[] data = File.ReadAllBytes(file.Value);
                        stream.Write(data, 0, data.Length);
                        Write(stream, encoding, "\r\n");
                    }
                    // The closing delimiter adds two dashes after the boundary; without it the
                    // server sees an unfinished body.
                    Write(stream, encoding, "--" + boundary + "--\r\n");
                }
                using (HttpWebResponse response = request.GetResponse() as HttpWebResponse)
                using (StreamReader reader = new StreamReader(response.GetResponseStream(), encoding))
                {
                    return JsonConvert.DeserializeObject<RestResponse<object>>(reader.ReadToEnd());
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, url);
                return null;
            }
        }

        private static void Write(Stream stream, Encoding encoding, string text)
        {
            // Part headers and text values go through the encoding, while file bytes are written
            // raw, so only text depends on it.
            byte[] data = encoding.GetBytes(text);
            stream.Write(data, 0, data.Length);
        }
    }
}
