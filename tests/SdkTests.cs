using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Dorrovan.SDK;
using Xunit;

namespace Tests
{
    /// <summary>
    /// 003 (namespace Dorrovan.SDK): its legacy frames and replies, and each job against the device
    /// stand-in.
    /// </summary>
    public class SdkTests
    {
        private static byte[] Bytes(string s) => s.Select(c => (byte)c).ToArray();

        [Fact]
        public void CreateCmd_builds_the_legacy_frames_without_a_length_byte()
        {
            Assert.Equal(Bytes("\x02M\rDECWDE\x7f\x7f\x7f\x7f\x7f\x7f\x7f" + "1\x03"), Protocols.CreateCmd(2, "DECWDE", "1", CommendTypes.Menu));
            Assert.Equal(Bytes("\x02R\rINFTYP\x03"), Protocols.CreateCmd(2, "INFTYP", "ignored", CommendTypes.Read));
            Assert.Equal(Bytes("\u0002D\rOTS000C\x03"), Protocols.CreateCmd(2, "OTS", "OCR&END12345", CommendTypes.Download));
            Assert.Equal(Bytes("\x02T\rFIL" + "ABC0512345\x03"), Protocols.CreateCmd(2, "FIL", "ABC0512345", CommendTypes.T));
            Assert.Equal(Bytes("\x02W\rWRT\xC0\xA8\x01\x0A\x03"), Protocols.CreateCmd(2, "WRT", "\xC0\xA8\x01\x0A", CommendTypes.WCommand));
        }

        [Fact]
        public void CommendResponse_parses_each_reply_form_and_the_failure_codes()
        {
            var ts = TimeSpan.Zero;
            var read = new CommendResponse("INFTYP", "Read", 16, "\x06INFTYP\x7f\x7f\x7f" + "FV300\r", ts);
            Assert.Equal((1, "FV300"), (read.Result, read.Value));
            Assert.Equal(0, new CommendResponse("INFTYP", "Read", 10, "\x06INFTYPFV\r", ts).Result);
            var get = new CommendResponse("SNH", "Get", 5, "\x06SN1\r", ts);
            Assert.Equal((1, "SN1"), (get.Result, get.Value));
            Assert.Equal(0, new CommendResponse("SNH", "Get", 3, "\x15x\r", ts).Result);
            Assert.Equal((1, "text"), (new CommendResponse("FIL", "T", 6, "\x15text\r", ts).Result, new CommendResponse("FIL", "T", 6, "\x06text\r", ts).Value));
            Assert.Equal("15", new CommendResponse("DECWDE", "Menu", 2, "\x15\r", ts).Value);
            var none = new CommendResponse("SFL", "Get", -1, "", ts);
            Assert.Equal((-1, "No return data received"), (none.Result, none.Value));
            var unsent = new CommendResponse(-2, ts);
            Assert.Equal((-2, "Data send failure "), (unsent.Result, unsent.Value));
        }

        [Fact]
        public void IsBytesInIndex_matches_only_a_whole_tag_at_the_index()
        {
            var bytes = Bytes("STARAW");
            Assert.True(CommonUtils.IsBytesInIndex(bytes, 3, Bytes("RAW")));
            Assert.False(CommonUtils.IsBytesInIndex(bytes, 2, Bytes("RAW")));
            Assert.False(CommonUtils.IsBytesInIndex(bytes, 4, Bytes("RAW")));
        }
    }
}
