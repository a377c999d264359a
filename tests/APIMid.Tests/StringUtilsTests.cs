using APIMid.Utils;
using Xunit;

namespace APIMid.Tests
{
    public class StringUtilsTests
    {
        // The login dialog accepts 1 (bare IPv4, saved as http), 2 (http) and 3 (https), and
        // rejects 0 (plain text) and -1 (a bad dotted address).
        [Theory]
        [InlineData("127.0.0.2", 1, "127.0.0.2", 80)]
        [InlineData("http://127.0.0.2:8080", 2, "127.0.0.2", 8080)]
        [InlineData("http://gateway.local:8081/", 2, "gateway.local", 8081)]
        [InlineData("https://127.0.0.2", 3, "127.0.0.2", 80)]
        [InlineData("127.0.0.300", -1, "127.0.0.300", 80)]
        [InlineData("127.0.0.99999", -1, "127.0.0.99999", 80)]
        [InlineData("gateway", 0, "gateway", 80)]
        public void IsHostAddr_ClassifiesTheLoginAddress(string input, int expected, string expectedAddr, int expectedPort)
        {
            int port = 80;
            string addr;

            int ret = StringUtils.IsHostAddr(input, ref port, out addr);

            Assert.Equal(expected, ret);
            Assert.Equal(expectedAddr, addr);
            Assert.Equal(expectedPort, port);
        }
    }
}
