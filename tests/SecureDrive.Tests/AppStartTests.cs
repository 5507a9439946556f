using Xunit;

namespace SecureDrive.Tests
{
    public class AppStartTests
    {
        /// <summary>The app started on the phone as a new user would: log in, and the account's files are on the screen.</summary>
        [Fact]
        public void LoginShowsTheAccountFiles()
        {
            using var service = new Service();
            var screens = Phone.Run(service.Url, "type Username mario", "type Password password1", "tap ACCEDI");
            var after = screens.Substring(screens.LastIndexOf("> tap ACCEDI"));
            Assert.DoesNotContain("!! ", screens);
            Assert.Contains("-- FilePage", after);
            Assert.Contains("> Documenti", after);
            Assert.Contains("> benvenuto.txt", after);
        }
    }
}
