// Stand-in for the web servers' HTTP front: a minimal HTTP/1.1 request reader and response writer.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace Stubs.Server
{
    /// <summary>
    /// One parsed request. Host is lower case without port; Path has no query and is not decoded;
    /// Query and Form are decoded; Headers are case-insensitive; Body is the UTF-8 text of the body.
    /// </summary>
    public class HttpRequestData
    {
        public string Method;
        public string Host;
        public string Path;
        public Dictionary<string, string> Query = new Dictionary<string, string>();
        public Dictionary<string, string> Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public string Body = "";
        public Dictionary<string, string> Form = new Dictionary<string, string>();

        /// <summary>
        /// Decodes a form or query string: '+' is a space, %XX are UTF-8 bytes. A repeated name
        /// keeps its last value.
        /// </summary>
        public static Dictionary<string, string> ParseUrlEncoded(string text)
        {
            Dictionary<string, string> result = new Dictionary<string, string>();
            if (String.IsNullOrEmpty(text))
                return result;
            foreach (string pair in text.Split('&'))
            {
                if (pair.Length == 0)
                    continue;
                int eq = pair.IndexOf('=');
                string name = eq < 0 ? pair : pair.Substring(0, eq);
                string value = eq < 0 ? "" : pair.Substring(eq + 1);
                result[UrlDecode(name)] = UrlDecode(value);
            }
            return result;
        }

        public static string UrlDecode(string text)
        {
            return Uri.UnescapeDataString(text.Replace('+', ' '));
        }
    }

    public class HttpResponseData
    {
        public int Status = 200;
        public string ContentType = "text/html; charset=utf-8";
        public byte[] Body = new byte[0];
        public List<KeyValuePair<string, string>> Headers = new List<KeyValuePair<string, string>>();

        public static HttpResponseData Text(string body, string contentType, int status)
        {
            HttpResponseData r = new HttpResponseData();
            r.Status = status;
            r.ContentType = contentType;
            r.Body = Encoding.UTF8.GetBytes(body ?? "");
            return r;
        }

        public static string Reason(int status)
        {
            switch (status)
            {
                case 100: return "Continue";
                case 200: return "OK";
                case 201: return "Created";
                case 204: return "No Content";
                case 301: return "Moved Permanently";
                case 302: return "Found";
                case 303: return "See Other";
                case 400: return "Bad Request";
                case 401: return "Unauthorized";
                case 403: return "Forbidden";
                case 404: return "Not Found";
                case 405: return "Method Not Allowed";
                case 500: return "Internal Server Error";
                case 502: return "Bad Gateway";
                default: return "Status " + status;
            }
        }
    }

    /// <summary>
    /// Reads one request from a connection and writes one response (Connection: close).
    /// </summary>
    class HttpWire
    {
        readonly Stream m_stream;
        readonly byte[] m_buf = new byte[8192];
        int m_pos, m_len;

        public HttpWire(Stream stream)
        {
            m_stream = stream;
        }

        int ReadByte()
        {
            if (m_pos == m_len)
            {
                m_len = m_stream.Read(m_buf, 0, m_buf.Length);
                m_pos = 0;
                if (m_len <= 0)
                {
                    m_len = 0;
                    return -1;
                }
            }
            return m_buf[m_pos++];
        }

        /// <summary>A line without its CR LF, in Latin-1, or null at end of stream.</summary>
        string ReadLine()
        {
            StringBuilder sb = new StringBuilder();
            int b;
            while ((b = ReadByte()) >= 0)
            {
                if (b == '\n')
                {
                    if (sb.Length > 0 && sb[sb.Length - 1] == '\r')
                        sb.Length--;
                    return sb.ToString();
                }
                sb.Append((char)b);
                if (sb.Length > 65536)
                    throw new IOException("header line too long");
            }
            return sb.Length > 0 ? sb.ToString() : null;
        }

        byte[] ReadBytes(int count)
        {
            byte[] result = new byte[count];
            for (int i = 0; i < count; i++)
            {
                int b = ReadByte();
                if (b < 0)
                    throw new IOException("body shorter than Content-Length");
                result[i] = (byte)b;
            }
            return result;
        }

        /// <summary>
        /// Reads the request line, headers and body. Returns null when the client closed the
        /// connection without sending a request.
        /// </summary>
        public HttpRequestData ReadRequest()
        {
            string line = ReadLine();
            while (line != null && line.Length == 0)
                line = ReadLine();
            if (line == null)
                return null;

            string[] parts = line.Split(' ');
            if (parts.Length < 2)
                throw new IOException("bad request line: " + line);

            HttpRequestData req = new HttpRequestData();
            req.Method = parts[0].ToUpperInvariant();
            string target = parts[1];

            string header;
            while ((header = ReadLine()) != null && header.Length > 0)
            {
                int colon = header.IndexOf(':');
                if (colon <= 0)
                    continue;
                string name = header.Substring(0, colon).Trim();
                string value = header.Substring(colon + 1).Trim();
                // Header values are bytes; UTF-8 ones are decoded back from the Latin-1 line.
                value = Encoding.UTF8.GetString(Encoding.GetEncoding(28591).GetBytes(value));
                if (req.Headers.ContainsKey(name))
                    req.Headers[name] = req.Headers[name] + ", " + value;
                else
                    req.Headers[name] = value;
            }

            // Absolute URI (proxy form) or origin form with a Host header.
            string authority = null;
            string pathAndQuery = target;
            int scheme = target.IndexOf("://", StringComparison.Ordinal);
            if (scheme > 0 && target.IndexOf('/') > scheme)
            {
                string rest = target.Substring(scheme + 3);
                int slash = rest.IndexOf('/');
                int question = rest.IndexOf('?');
                int end = slash < 0 ? question : (question < 0 ? slash : Math.Min(slash, question));
                authority = end < 0 ? rest : rest.Substring(0, end);
                pathAndQuery = end < 0 ? "/" : rest.Substring(end);
                if (pathAndQuery.StartsWith("?"))
                    pathAndQuery = "/" + pathAndQuery;
            }
            else if (req.Headers.ContainsKey("Host"))
            {
                authority = req.Headers["Host"];
            }
            // A request with neither an absolute target nor a Host header gets an empty Host here
            // and is still handled. HTTP/1.1 requires a 400 reply to such a request.
            req.Host = HostOf(authority);

            int q = pathAndQuery.IndexOf('?');
            req.Path = q < 0 ? pathAndQuery : pathAndQuery.Substring(0, q);
            req.Query = HttpRequestData.ParseUrlEncoded(q < 0 ? "" : pathAndQuery.Substring(q + 1));

            string expect;
            if (req.Headers.TryGetValue("Expect", out expect) &&
                expect.IndexOf("100-continue", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                byte[] cont = Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n");
                m_stream.Write(cont, 0, cont.Length);
                m_stream.Flush();
            }

            byte[] body = new byte[0];
            string te, cl;
            if (req.Headers.TryGetValue("Transfer-Encoding", out te) &&
                te.IndexOf("chunked", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                body = ReadChunked();
            }
            else if (req.Headers.TryGetValue("Content-Length", out cl))
            {
                int length = Int32.Parse(cl.Trim(), CultureInfo.InvariantCulture);
                if (length < 0)
                    throw new IOException("bad Content-Length");
                body = ReadBytes(length);
            }
            req.Body = Encoding.UTF8.GetString(body);

            string ct;
            if (req.Headers.TryGetValue("Content-Type", out ct) &&
                ct.IndexOf("application/x-www-form-urlencoded", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                req.Form = HttpRequestData.ParseUrlEncoded(req.Body);
            }
            return req;
        }

        byte[] ReadChunked()
        {
            MemoryStream ms = new MemoryStream();
            while (true)
            {
                string sizeLine = ReadLine();
                if (sizeLine == null)
                    throw new IOException("chunked body cut off");
                int semi = sizeLine.IndexOf(';');
                if (semi >= 0)
                    sizeLine = sizeLine.Substring(0, semi);
                int size = Int32.Parse(sizeLine.Trim(), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                if (size == 0)
                {
                    string trailer;
                    while ((trailer = ReadLine()) != null && trailer.Length > 0) { }
                    return ms.ToArray();
                }
                byte[] chunk = ReadBytes(size);
                ms.Write(chunk, 0, chunk.Length);
                ReadLine();
            }
        }

        static string HostOf(string authority)
        {
            if (String.IsNullOrEmpty(authority))
                return "";
            string host = authority;
            int at = host.LastIndexOf('@');
            if (at >= 0)
                host = host.Substring(at + 1);
            if (host.StartsWith("["))
            {
                int close = host.IndexOf(']');
                host = close > 0 ? host.Substring(1, close - 1) : host;
            }
            else
            {
                int colon = host.IndexOf(':');
                if (colon >= 0)
                    host = host.Substring(0, colon);
            }
            return host.ToLowerInvariant();
        }

        /// <summary>
        /// Every response is sent with Connection: close, so each connection serves only one
        /// request. HTTP/1.1 otherwise keeps a connection open for further requests by default.
        /// </summary>
        public void WriteResponse(HttpResponseData resp, bool headOnly)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("HTTP/1.1 ").Append(resp.Status).Append(' ').Append(HttpResponseData.Reason(resp.Status)).Append("\r\n");
            if (resp.ContentType != null)
                sb.Append("Content-Type: ").Append(resp.ContentType).Append("\r\n");
            sb.Append("Content-Length: ").Append(resp.Body.Length).Append("\r\n");
            foreach (KeyValuePair<string, string> h in resp.Headers)
                sb.Append(h.Key).Append(": ").Append(h.Value).Append("\r\n");
            // Mono's client reads Proxy-Connection instead of Connection when it used a proxy.
            sb.Append("Connection: close\r\nProxy-Connection: close\r\n\r\n");
            byte[] head = Encoding.UTF8.GetBytes(sb.ToString());
            m_stream.Write(head, 0, head.Length);
            if (!headOnly && resp.Body.Length > 0)
                m_stream.Write(resp.Body, 0, resp.Body.Length);
            m_stream.Flush();
        }
    }
}
