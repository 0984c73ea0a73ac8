using PrivoDor.Policies;
using Xunit;

namespace PrivoDor.Tests
{
    public class PoliciesTests
    {
        [Fact]
        public void UnreadablePolicyFallsBackToTheDefault()
        {
            RegistryConfig config = new RegistryConfig("SoftwareTokens", false);

            Assert.Equal(30, config.GetPolicy("NoSuchPolicy", 30, out _, out _));
            Assert.False(new SoftwareTokenSettings().IsDisableDeleteTokensEnabled());
        }
    }
}
