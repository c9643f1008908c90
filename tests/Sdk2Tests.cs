using Dorrovan.SDK2;
using Xunit;

namespace Tests
{
    public class Sdk2Tests
    {
        [Fact]
        public void CreateCmd_frames_a_menu_command_with_its_length()
        {
            var frame = Protocols.CreateCmd(0, "DECWDE", "1", CommandTypes.Menu);
            Assert.Equal(new byte[] { 2, (byte)'M', 13, 8, (byte)'D', (byte)'E', (byte)'C', (byte)'W', (byte)'D', (byte)'E', (byte)'1', 3 }, frame);
        }
    }
}
