#region using

using System.Threading.Tasks;
using Xunit;

#endregion

namespace GaltaDor.Tests
{
    public class StartTests
    {
        [Fact]
        public async Task AppStartsOnLoginPageAndStoredLoginOpensShell()
        {
            await using var f = await PhoneFixture.StartAsync();
            Assert.Contains("(LoginView)", f.Screen());

            await f.Act("type", "Email or Mobile", "alex.morgan@example.com");
            await f.Phone.Run("type 2 1234");
            await f.Act("tap", "Sig In");
            f.StartPhone();

            var tabs = f.Screen().Split('\n')[^1];
            Assert.Contains("*Bcard*", tabs);
            Assert.Contains("Contacts", tabs);
            Assert.DoesNotContain("Home", tabs);
        }
    }
}
