using Legion.Haller;
using Xunit;

namespace JalnoVia.Tests
{
    public class InternationalizationTests
    {
        [Fact]
        public void FindsTheTextOfAKeyAndReturnsAMissingKeyAsItIs()
        {
            Internationalization.Instance.Initialize();

            Assert.Equal("Restore default", Internationalization.FindString("Legion.RestoreToDefault"));
            Assert.Equal("Disable", "Legion.Action.Disable".FindString());
            Assert.Equal("Legion.NoSuchKey", Internationalization.FindString("Legion.NoSuchKey"));
        }
    }
}
