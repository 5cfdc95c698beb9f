using System;
using System.Collections.Specialized;
using System.Text;

namespace HttpOverStream.NamedPipe_Main.Helper
{
    /// <summary>
    /// The head of one HTTP message read from the pipe: the headers after its start line.
    /// </summary>
    public class HttpRequest
    {
        public NameValueCollection _headers = new NameValueCollection();

        /// <summary>
        /// Parses the head at the start of data. headerLength counts the head with its blank line,
        /// so data.Slice(headerLength) is the body. Throws FormatException when data holds no
        /// complete head.
        /// </summary>
        public static HttpRequest Capture(Span<byte> data, out int headerLength)
        {
            int end = -1;
            for (int i = 0; i + 3 < data.Length; i++)
            {
                if (data[i] == '\r' && data[i + 1] == '\n' && data[i + 2] == '\r' && data[i + 3] == '\n')
                {
                    end = i;
                    break;
                }
            }
            if (end < 0)
            {
                throw new FormatException("HTTP 标头不完整");
            }
            headerLength = end + 4;

            var request = new HttpRequest();
            string[] lines = Encoding.ASCII.GetString(data.Slice(0, end).ToArray()).Split(new[] { "\r\n" }, StringSplitOptions.None);
            for (int i = 1; i < lines.Length; i++)
            {
                int colon = lines[i].IndexOf(':');
                if (colon > 0)
                {
                    request._headers.Add(lines[i].Substring(0, colon).Trim(), lines[i].Substring(colon + 1).Trim());
                }
            }
            return request;
        }
    }
}
