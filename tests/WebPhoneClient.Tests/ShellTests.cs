using System.Threading.Tasks;
using Brimerix.LocalSettings;
using Brimerix.Patterns;
using Brimerix.WebPhoneClient;
using Brimerix.WebPhoneClient.UI;
using Windows.Foundation.Collections;
using Xunit;

namespace WebPhoneClient.Tests
{
    public class ShellTests
    {
        [Fact]
        public async Task ThemeIsStoredAndAnnounced()
        {
            using (var frontEnd = new FrontEndPlayer())
            {
                frontEnd.Resolve<AppThemeController>();
                await frontEnd.OpenMain();
                int changes = 0;
                System.Action onChange = () => changes++;
                ThemeChanger.ThemeChanged += onChange;
                try
                {
                    var reply = await frontEnd.Call("ThemeControl", "SetTheme", new ValueSet { { "param1", "Dark" } });

                    Assert.Equal("Success", reply["result"]);
                    Assert.Equal("Dark", Singleton<LocalSettings>.Instance.Get("Theme", ""));
                    Assert.Equal(1, changes);
                }
                finally
                {
                    ThemeChanger.ThemeChanged -= onChange;
                }
            }
        }
    }
}
