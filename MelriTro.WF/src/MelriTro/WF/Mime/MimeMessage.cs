/*
 * Builds MIME entities in memory and writes them out as text. A MimeBody holds header fields, a
 * body (either text or file bytes) and a tree of child parts. StoreBody writes the fields, then a
 * blank line, then either the body or each child part in turn, recursively, separated by the
 * boundary. MimeMessage adds setters for the top-level message headers. Content type, charset and
 * boundary are only combined when StoreBody runs, so setters may be called in any order.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace MelriTro.WF.Mime
{
    /// <summary>
    /// One MIME entity: header fields and a body, either text or the bytes of a file. A body of
    /// content type multipart/* is written as its parts, separated by the boundary.
    /// </summary>
    public class MimeBody
    {
        /// <summary>
        /// Fields are kept in the order they were set, and a name appears at most once, because
        /// SetFieldValue first removes every case-insensitive match.
        /// </summary>
        private readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
        private readonly List<MimeBody> parts = new List<MimeBody>();
        /// <summary>
        /// text and data exclude each other: SetText clears data, and ReadFromFile clears text.
        /// </summary>
        private string text;
        private byte[] data;
        /// <summary>
        /// The charset is added to Content-Type only for a non-multipart body, and it encodes the
        /// text when base64 is used.
        /// </summary>
        private string charset;
        private string boundary;

        /// <summary>
        /// theCharset is not used. Setting a field again moves it to the end of the written header.
        /// </summary>
        public void SetFieldValue(string name, string value, string theCharset)
        {
            fields.RemoveAll(f => string.Equals(f.Key, name, StringComparison.OrdinalIgnoreCase));
            fields.Add(new KeyValuePair<string, string>(name, value));
        }

        public string GetFieldValue(string name)
        {
            foreach (var f in fields)
            {
                if (string.Equals(f.Key, name, StringComparison.OrdinalIgnoreCase))
                    return f.Value;
            }
            return null;
        }

        public void SetContentType(string contentType)
        {
            SetFieldValue("Content-Type", contentType, null);
        }

        public void SetCharset(string theCharset)
        {
            charset = theCharset;
        }

        public void SetTransferEncoding(string encoding)
        {
            SetFieldValue("Content-Transfer-Encoding", encoding, null);
        }

        public void SetText(string theText)
        {
            text = theText;
            data = null;
        }

        public void ReadFromFile(string path)
        {
            data = File.ReadAllBytes(path);
            text = null;
        }

        /// <summary>
        /// A null boundary gets a new unique one.
        /// </summary>
        public void SetBoundary(string theBoundary)
        {
            // With "N" formatting the Guid contributes 32 hex digits and no hyphens.
            boundary = theBoundary ?? "----=_NextPart_" + Guid.NewGuid().ToString("N");
        }

        public MimeBody CreatePart()
        {
            MimeBody part = new MimeBody();
            parts.Add(part);
            return part;
        }

        public void StoreBody(StringBuilder output)
        {
            // Whether the body is multipart is decided at write time, so the content type can be
            // set after the parts are added.
            bool multipart = (GetFieldValue("Content-Type") ?? string.Empty).StartsWith("multipart/", StringComparison.OrdinalIgnoreCase);
            // The generated boundary is stored in the object, so writing the same body twice uses
            // the same boundary.
            if (multipart && boundary == null)
                SetBoundary(null);
            foreach (var f in fields)
            {
                string value = f.Value;
                if (f.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase))
                {
                    // For example, "text/html" with charset "utf-8" is written as text/html;
                    // charset="utf-8", while a multipart type gets the boundary on a folded line
                    // and no charset.
                    if (multipart)
                        value += ";\r\n\tboundary=\"" + boundary + "\"";
                    else if (charset != null)
                        value += "; charset=\"" + charset + "\"";
                }
                output.Append(f.Key).Append(": ").Append(value).Append("\r\n");
            }
            // This empty line ends the header fields, and the body starts after it.
            output.Append("\r\n");
            if (multipart)
            {
                foreach (MimeBody part in parts)
                {
                    output.Append("--").Append(boundary).Append("\r\n");
                    part.StoreBody(output);
                    output.Append("\r\n");
                }
                // The closing delimiter, with "--" after the boundary, ends the list of parts.
                output.Append("--").Append(boundary).Append("--\r\n");
            }
            else
            {
                // Encoding.GetEncoding throws for a charset name it does not know.
                byte[] bytes = data ?? Encoding.GetEncoding(charset ?? "utf-8").GetBytes(text ?? string.Empty);
                // Only base64 re-encodes the body, breaking lines every 76 characters. Any other
                // transfer encoding writes file bytes decoded as UTF-8, or the text unchanged.
                if (string.Equals(GetFieldValue("Content-Transfer-Encoding"), "base64", StringComparison.OrdinalIgnoreCase))
                    output.Append(Convert.ToBase64String(bytes, Base64FormattingOptions.InsertLineBreaks)).Append("\r\n");
                else
                    output.Append(data != null ? Encoding.UTF8.GetString(bytes) : text).Append("\r\n");
            }
        }
    }

    /// <summary>
    /// A MIME message (as in an .mht archive): a top-level entity with the message header fields.
    /// </summary>
    public class MimeMessage : MimeBody
    {
        public void SetDate()
        {
            // Uses local time. "zz" writes the offset hours with a sign and "00" is copied
            // literally, so UTC+2 gives "+0200"; any offset minutes are written as 00.
            SetFieldValue("Date", DateTime.Now.ToString("ddd, dd MMM yyyy HH:mm:ss zz00", CultureInfo.InvariantCulture), null);
        }

        public void Setversion()
        {
            SetFieldValue("MIME-Version", "1.0", null);
        }

        public void SetFrom(string from, string theCharset)
        {
            SetFieldValue("From", from, theCharset);
        }

        public void SetTo(string to, string theCharset)
        {
            SetFieldValue("To", to, theCharset);
        }

        public void SetSubject(string subject, string theCharset)
        {
            // A null subject still produces a header line, "Subject: " with nothing after it.
            SetFieldValue("Subject", subject ?? string.Empty, theCharset);
        }
    }
}
