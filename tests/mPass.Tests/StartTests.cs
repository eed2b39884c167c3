using System;
using System.Threading.Tasks;
using mPass.Views;
using Xunit;
using static mPass.Tests.AppHarness;

namespace mPass.Tests
{
    public class StartTests
    {
        // A new phone shows the walkthrough first; Application.Properties keep counting starts across a restart.
        [Fact]
        public async Task NewPhoneShowsWalkthroughAndCountsStarts()
        {
            await Start();
            await WaitPage<WalkthroughPage>();
            var app = await Restart();
            await WaitPage<WalkthroughPage>();
            Assert.Equal(2, Convert.ToInt32(app.Properties["counter"]));
        }
    }
}
