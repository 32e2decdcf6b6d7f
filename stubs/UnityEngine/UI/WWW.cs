// Stand-in for the Unity engine: WWW and WWWForm; there is no network, so a request is recorded and then fails.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace UnityEngine
{
    /// <summary>Ends with an error on the frame after it was made, as with no server to answer.</summary>
    public sealed class WWW : CustomYieldInstruction, IDisposable
    {
        public const string NoNetworkError = "Cannot resolve destination host";

        /// <summary>A request as it was made: the address, the form's text fields and its binary parts by field name.</summary>
        public sealed class Request
        {
            public readonly string url;
            public readonly Dictionary<string, string> fields = new Dictionary<string, string>();
            public readonly Dictionary<string, byte[]> binaryData = new Dictionary<string, byte[]>();

            internal Request(string url, WWWForm form)
            {
                this.url = url;
                if (form == null) return;
                foreach (WWWForm.Part part in form.parts)
                {
                    if (part.fileName == null) fields[part.name] = Encoding.UTF8.GetString(part.bytes);
                    else binaryData[part.name] = part.bytes;
                }
            }
        }

        static readonly List<Request> requests = new List<Request>();

        /// <summary>Every request made since the last reset, in order.</summary>
        public static IReadOnlyList<Request> Requests { get { return requests; } }

        readonly string urlValue;
        readonly int createdFrame;

        public WWW(string url) : this(url, null) { }

        public WWW(string url, WWWForm form)
        {
            urlValue = url;
            createdFrame = Time.frameCount;
            requests.Add(new Request(url, form));
        }

        public string url { get { return urlValue; } }
        public bool isDone { get { return Time.frameCount > createdFrame; } }
        public string error { get { return isDone ? NoNetworkError : null; } }
        public string text { get { return ""; } }
        public byte[] bytes { get { return new byte[0]; } }
        public float progress { get { return isDone ? 1f : 0f; } }
        public float uploadProgress { get { return isDone ? 1f : 0f; } }
        public override bool keepWaiting { get { return !isDone; } }

        /// <summary>
        /// Does nothing in this stub, unlike Unity, where Dispose aborts a download still in
        /// progress.
        /// </summary>
        public void Dispose() { }

        /// <summary>Form encoding (UTF-8): letters, digits and -_.!*() stay, a space becomes '+', the rest %XX.</summary>
        public static string EscapeURL(string s)
        {
            return s == null ? null : WebUtility.UrlEncode(s);
        }

        static void ResetStatics() { requests.Clear(); }
    }

    public sealed class WWWForm
    {
        internal sealed class Part
        {
            public string name, fileName, mimeType;
            public byte[] bytes;
        }

        internal List<Part> parts = new List<Part>();
        string boundary = "StandInFormBoundary" + Guid.NewGuid().ToString("N");

        public void AddField(string fieldName, string value)
        {
            parts.Add(new Part { name = fieldName, bytes = Encoding.UTF8.GetBytes(value ?? "") });
        }

        public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }

        public void AddBinaryData(string fieldName, byte[] contents, string fileName, string mimeType)
        {
            parts.Add(new Part
            {
                name = fieldName,
                bytes = contents ?? new byte[0],
                fileName = fileName ?? fieldName + ".dat",
                mimeType = mimeType ?? "application/octet-stream"
            });
        }

        bool HasBinary { get { return parts.Exists(p => p.fileName != null); } }

        public Dictionary<string, string> headers
        {
            get
            {
                var h = new Dictionary<string, string>();
                h["Content-Type"] = HasBinary ? "multipart/form-data; boundary=\"" + boundary + "\"" : "application/x-www-form-urlencoded";
                return h;
            }
        }

        /// <summary>The body: URL-encoded fields, or multipart form data once binary data was added.</summary>
        public byte[] data
        {
            get
            {
                var body = new MemoryStream();
                if (!HasBinary)
                {
                    var text = new StringBuilder();
                    foreach (Part p in parts)
                    {
                        if (text.Length > 0) text.Append('&');
                        text.Append(WWW.EscapeURL(p.name)).Append('=').Append(WWW.EscapeURL(Encoding.UTF8.GetString(p.bytes)));
                    }
                    return Encoding.UTF8.GetBytes(text.ToString());
                }
                foreach (Part p in parts)
                {
                    string head = "--" + boundary + "\r\n"
                        + "Content-Type: " + (p.fileName != null ? p.mimeType : "text/plain; charset=\"utf-8\"") + "\r\n"
                        + "Content-disposition: form-data; name=\"" + p.name + "\""
                        + (p.fileName != null ? "; filename=\"" + p.fileName + "\"" : "") + "\r\n\r\n";
                    Write(body, head);
                    body.Write(p.bytes, 0, p.bytes.Length);
                    Write(body, "\r\n");
                }
                Write(body, "--" + boundary + "--\r\n");
                return body.ToArray();
            }
        }

        static void Write(Stream s, string text)
        {
            byte[] b = Encoding.UTF8.GetBytes(text);
            s.Write(b, 0, b.Length);
        }
    }
}
