// Stand-in for the company backend (see README.md): reads the request bodies the backend accepts,
// multipart/form-data (fields and file parts) and application/x-www-form-urlencoded.
using System;
using System.Collections.Generic;
using System.Text;

namespace Backend
{
    /// <summary>One part of a multipart/form-data body.</summary>
    internal sealed class FormPart
    {
        public string Name;
        /// <summary>Null for a plain field, the given name (possibly "") for a file part.</summary>
        public string FileName;
        public string ContentType;
        public byte[] Data;

        public bool IsFile { get { return FileName != null; } }

        public string Text { get { return Encoding.UTF8.GetString(Data); } }
    }

    internal static class FormParser
    {
        /// <summary>
        /// Returns the value of one parameter of a header value such as
        /// <c>multipart/form-data; boundary="abc"</c>, unquoted, or null.
        /// </summary>
        public static string HeaderParameter(string headerValue, string parameter)
        {
            if (headerValue == null) return null;
            foreach (string piece in SplitParameters(headerValue))
            {
                int eq = piece.IndexOf('=');
                if (eq <= 0) continue;
                string key = piece.Substring(0, eq).Trim();
                if (string.Equals(key, parameter, StringComparison.OrdinalIgnoreCase))
                {
                    return Unquote(piece.Substring(eq + 1).Trim());
                }
            }
            return null;
        }

        /// <summary>True when the media type (before any ';') equals the given one, ignoring case.</summary>
        public static bool IsMediaType(string contentType, string mediaType)
        {
            if (string.IsNullOrEmpty(contentType)) return false;
            int semi = contentType.IndexOf(';');
            string media = (semi >= 0 ? contentType.Substring(0, semi) : contentType).Trim();
            return string.Equals(media, mediaType, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Splits a multipart/form-data body into its parts. Throws FormatException when the body
        /// does not hold the boundary.
        /// </summary>
        public static List<FormPart> ParseMultipart(byte[] body, string boundary)
        {
            if (string.IsNullOrEmpty(boundary)) throw new FormatException("multipart body without boundary");
            byte[] delimiter = Encoding.ASCII.GetBytes("--" + boundary);
            var parts = new List<FormPart>();

            int pos = IndexOf(body, delimiter, 0);
            if (pos < 0) throw new FormatException("boundary not found in multipart body");
            pos += delimiter.Length;

            while (true)
            {
                // "--" right after a delimiter closes the body.
                if (pos + 1 < body.Length && body[pos] == (byte)'-' && body[pos + 1] == (byte)'-') break;
                // Skip transport padding and the line break that ends the delimiter line.
                while (pos < body.Length && (body[pos] == (byte)' ' || body[pos] == (byte)'\t')) pos++;
                if (pos < body.Length && body[pos] == (byte)'\r') pos++;
                if (pos < body.Length && body[pos] == (byte)'\n') pos++;
                if (pos >= body.Length) break;

                int next = IndexOf(body, delimiter, pos);
                if (next < 0) throw new FormatException("multipart body not closed");
                // The line break before the next delimiter belongs to the delimiter, not the data.
                int end = next;
                if (end > pos && body[end - 1] == (byte)'\n') end--;
                if (end > pos && body[end - 1] == (byte)'\r') end--;

                parts.Add(ParsePart(body, pos, end));
                pos = next + delimiter.Length;
            }
            return parts;
        }

        /// <summary>Parses an application/x-www-form-urlencoded body (or query string).</summary>
        public static Dictionary<string, string> ParseUrlEncoded(string text)
        {
            var result = new Dictionary<string, string>(StringComparer.Ordinal);
            if (string.IsNullOrEmpty(text)) return result;
            foreach (string pair in text.Split('&'))
            {
                if (pair.Length == 0) continue;
                int eq = pair.IndexOf('=');
                string key = eq >= 0 ? pair.Substring(0, eq) : pair;
                string value = eq >= 0 ? pair.Substring(eq + 1) : "";
                result[Decode(key)] = Decode(value);
            }
            return result;
        }

        private static string Decode(string s)
        {
            return Uri.UnescapeDataString(s.Replace('+', ' '));
        }

        private static FormPart ParsePart(byte[] body, int start, int end)
        {
            // Headers end at the first empty line.
            int headerEnd = -1, dataStart = -1;
            for (int i = start; i < end; i++)
            {
                if (body[i] == (byte)'\n')
                {
                    if (i + 1 < end && body[i + 1] == (byte)'\n') { headerEnd = i; dataStart = i + 2; break; }
                    if (i + 2 < end && body[i + 1] == (byte)'\r' && body[i + 2] == (byte)'\n') { headerEnd = i; dataStart = i + 3; break; }
                }
            }
            // A part that starts with an empty line has no headers.
            if (end - start >= 2 && body[start] == (byte)'\r' && body[start + 1] == (byte)'\n') { headerEnd = start; dataStart = start + 2; }
            else if (end - start >= 1 && body[start] == (byte)'\n') { headerEnd = start; dataStart = start + 1; }
            if (headerEnd < 0) { headerEnd = end; dataStart = end; }

            var part = new FormPart { ContentType = "" };
            string headerText = Encoding.UTF8.GetString(body, start, headerEnd - start);
            foreach (string rawLine in headerText.Split('\n'))
            {
                string line = rawLine.TrimEnd('\r');
                int colon = line.IndexOf(':');
                if (colon <= 0) continue;
                string name = line.Substring(0, colon).Trim();
                string value = line.Substring(colon + 1).Trim();
                if (string.Equals(name, "Content-Disposition", StringComparison.OrdinalIgnoreCase))
                {
                    part.Name = HeaderParameter(value, "name");
                    string star = HeaderParameter(value, "filename*");
                    part.FileName = star != null ? DecodeExtendedValue(star) : HeaderParameter(value, "filename");
                }
                else if (string.Equals(name, "Content-Type", StringComparison.OrdinalIgnoreCase))
                {
                    part.ContentType = value;
                }
            }
            part.Data = new byte[end - dataStart];
            Buffer.BlockCopy(body, dataStart, part.Data, 0, part.Data.Length);
            return part;
        }

        /// <summary>RFC 5987 value: charset'language'percent-encoded.</summary>
        private static string DecodeExtendedValue(string value)
        {
            int first = value.IndexOf('\'');
            int second = first >= 0 ? value.IndexOf('\'', first + 1) : -1;
            if (second < 0) return value;
            string charset = value.Substring(0, first);
            string encoded = value.Substring(second + 1);
            Encoding enc;
            try { enc = Encoding.GetEncoding(charset); } catch (ArgumentException) { enc = Encoding.UTF8; }
            var bytes = new List<byte>();
            for (int i = 0; i < encoded.Length; i++)
            {
                if (encoded[i] == '%' && i + 2 < encoded.Length)
                {
                    bytes.Add(Convert.ToByte(encoded.Substring(i + 1, 2), 16));
                    i += 2;
                }
                else
                {
                    bytes.AddRange(Encoding.UTF8.GetBytes(encoded[i].ToString()));
                }
            }
            return enc.GetString(bytes.ToArray());
        }

        /// <summary>Splits on ';' outside double quotes.</summary>
        private static List<string> SplitParameters(string value)
        {
            var pieces = new List<string>();
            var current = new StringBuilder();
            bool quoted = false;
            for (int i = 0; i < value.Length; i++)
            {
                char c = value[i];
                if (quoted && c == '\\' && i + 1 < value.Length) { current.Append(c).Append(value[++i]); continue; }
                if (c == '"') quoted = !quoted;
                if (c == ';' && !quoted) { pieces.Add(current.ToString()); current.Clear(); continue; }
                current.Append(c);
            }
            pieces.Add(current.ToString());
            return pieces;
        }

        private static string Unquote(string value)
        {
            if (value.Length >= 2 && value[0] == '"' && value[value.Length - 1] == '"')
            {
                var sb = new StringBuilder();
                for (int i = 1; i < value.Length - 1; i++)
                {
                    if (value[i] == '\\' && i + 1 < value.Length - 1) i++;
                    sb.Append(value[i]);
                }
                return sb.ToString();
            }
            return value;
        }

        private static int IndexOf(byte[] haystack, byte[] needle, int start)
        {
            int i = ((ReadOnlySpan<byte>)haystack).Slice(start).IndexOf((ReadOnlySpan<byte>)needle);
            return i >= 0 ? start + i : -1;
        }
    }
}
