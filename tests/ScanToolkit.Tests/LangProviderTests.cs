using System.Collections.Generic;
using System.Globalization;
using ScanToolkit.Properties.Languages;
using Xunit;

namespace ScanToolkit.Tests
{
    public class LangProviderTests
    {
        [Fact]
        public void CultureSwitchesTextsAndTellsBindings()
        {
            var changed = new List<string>();
            LangProvider.Instance.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

            LangProvider.Culture = new CultureInfo("zh-CN");
            Assert.Equal("连接", LangProvider.Instance.SimpleServerConnect);
            Assert.Contains(nameof(LangProvider.SimpleServerConnect), changed);

            LangProvider.Culture = new CultureInfo("en");
            Assert.Equal("Connect", LangProvider.Instance.SimpleServerConnect);
        }
    }
}
