/*
 * Unit tests for helpers that need no running tray app: parsing a reply head with
 * HttpRequest.Capture, reading prefs through the current-profile key, deep comparison of UserInfo
 * values, and the time tolerance of NamedPipeClientHelper.IsWithin. Each test builds its input
 * inline, and the prefs test removes its file in a finally block.
 */
using HttpOverStream.NamedPipe_Main.Helper;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using QuataLix.Client.Data;
using QuataLix.Client.Helper;
using System;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace QuataLix.Client.Tests
{
    public class HelperTests
    {
        [Fact]
        public void Capture_parses_the_head_up_to_the_blank_line()
        {
            // The head ends at the CRLF CRLF pair; the chunk length line and five data bytes after
            // it are the body, which Capture must not consume.
            byte[] reply = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: application/json\r\nTransfer-Encoding: chunked\r\n\r\n5\r\n{...}");
            // headerLength is the offset of the first body byte, so the bytes from there on must
            // be exactly the chunk line and its data.
            var head = HttpRequest.Capture(reply, out int headerLength);

            Assert.Equal("5\r\n{...}", Encoding.ASCII.GetString(reply, headerLength, reply.Length - headerLength));
            // Lowercase lookup still finds Transfer-Encoding, and a header that is absent gives
            // null rather than an empty array.
            Assert.Equal(new[] { "chunked" }, head._headers.GetValues("transfer-encoding"));
            Assert.Null(head._headers.GetValues("Content-Length"));
            // A head without the closing blank line is rejected with FormatException instead of
            // being taken as complete.
            Assert.Throws<FormatException>(() => HttpRequest.Capture(Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: 2\r\n"), out _));
        }

        [Fact]
        public void ReadPrefs_follows_the_current_key_to_the_prefs()
        {
            // On Linux the fixed Windows path is a file name in the working directory.
            string path = Path.Combine(Environment.CurrentDirectory, "C:\\ProgramData\\Pellerel\\server-state.conf");
            // Both the current-profile pointer and each profile are Base64 of UTF-8 text, so the
            // reader decodes the key name first and then the JSON that key names.
            string Base64(string text) => Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
            // Two profiles make sure the choice follows _current-profile and not the first entry;
            // the old ControlURL must not come back.
            File.WriteAllText(path, new JObject
            {
                ["_machinekey"] = "x",
                ["_current-profile"] = Base64("profile-2001"),
                ["profile-1001"] = Base64(@"{""ControlURL"": ""https://old.example""}"),
                ["profile-2001"] = Base64(@"{""ControlURL"": ""https://new.example"", ""WantRunning"": true, ""Config"": {""NodeID"": ""nSELF2""}}"),
            }.ToString());
            try
            {
                var prefs = new PrefsHelper().ReadPrefs();
                Assert.Equal("https://new.example", prefs.ControlURL);
                Assert.True(prefs.WantRunning);
                Assert.Equal("nSELF2", prefs.Config.NodeID);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void UserInfoComparer_compares_every_field_and_the_profile_deeply()
        {
            const string json = @"{""ID"": ""1001"", ""Name"": ""alice@acme.example"", ""Key"": ""profile-1001"", ""NodeID"": ""nSELF"",
                ""UserProfile"": {""ID"": ""1001"", ""DisplayName"": ""Alice"", ""Roles"": [""admin""]}}";
            // Two separate deserializations give distinct instances, so Equals has to compare
            // values, not references.
            var a = JsonConvert.DeserializeObject<UserInfo>(json);
            var b = JsonConvert.DeserializeObject<UserInfo>(json);
            var comparer = new UserInfoComparer();

            Assert.True(comparer.Equals(a, b));
            Assert.Equal(comparer.GetHashCode(a), comparer.GetHashCode(b));
            // Distinct groups by GetHashCode before calling Equals, so both must agree for a
            // single item to survive.
            Assert.Single(new[] { a, b }.Distinct(comparer));
            Assert.False(comparer.Equals(a, null));

            // Changing only the contents of the nested Roles array must break equality.
            b.UserProfile.Roles = new object[] { "member" };
            Assert.False(comparer.Equals(a, b));
            // A null profile on one side is unequal; null on both sides is equal.
            b.UserProfile = null;
            Assert.False(comparer.Equals(a, b));
            a.UserProfile = null;
            Assert.True(comparer.Equals(a, b));
        }

        [Fact]
        public void IsWithin_allows_six_seconds_either_way()
        {
            var helper = new NamedPipeClientHelper();
            // A gap of 6000 is within in either order and 6001 is not, so the bound is inclusive.
            Assert.True(helper.IsWithin(10000, 16000));
            Assert.True(helper.IsWithin(16000, 10000));
            Assert.False(helper.IsWithin(10000, 16001));
        }
    }
}
