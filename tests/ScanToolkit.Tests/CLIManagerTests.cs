using Xunit;

namespace ScanToolkit.Tests
{
    public class CLIManagerTests
    {
        [Fact]
        public void Placeholder() { Assert.True(true); }
    }
}
