/*
 * Checks the program's app service side through the shared ProgramFixture: how it started with and
 * without the main app offering the service, and how it answers messages. The fixture starts the
 * program once for the whole "Program" collection, so these tests read the logs and server state
 * it recorded at start-up rather than starting it again. Messages go out through program.Send,
 * which fails with a TimeoutException if no response arrives within 30 seconds.
 */
using System.Linq;
using System.Threading.Tasks;
using Taldaro.Engage.ProxyCommander;
using Taldaro.Engage.ViewModels.AppService;
using Xunit;

namespace Taldaro.Engage.JabraControl.Tests
{
    /// <summary>
    /// Joining this collection shares the single ProgramFixture, and xUnit does not run tests of
    /// one collection in parallel.
    /// </summary>
    [Collection("Program")]
    public class AppServiceTests
    {
        private readonly ProgramFixture program;

        public AppServiceTests(ProgramFixture program)
        {
            this.program = program;
        }

        [Fact]
        public void Start_WithMainApp_OpensConnectionAndStartsHeadsetsAndServer()
        {
            Assert.NotNull(program.MainApp);
            Assert.True(ProxyCommanderServerManager.Instance.Main.Running);
            Assert.DoesNotContain(program.LoggedAtStart, message => message.Contains("Failed to initialize"));
        }

        [Fact]
        public void Start_WithoutMainApp_LogsAndStartsNothing()
        {
            // Without the main app, start-up logs the failure, leaves the server stopped and
            // writes no RuntimeExecutor message.
            Assert.Contains("Failed to initialize headsets control service", program.LoggedWithoutMainApp);
            Assert.False(program.ServerRunningWithoutMainApp);
            Assert.DoesNotContain(program.LoggedWithoutMainApp, message => message.Contains("RuntimeExecutor"));
        }

        [Fact]
        public async Task CallUpdates_EachAnsweredWithTrue()
        {
            // Each of these seven requests, sent as its int value under "request", must be
            // answered with result true.
            foreach (var request in new[] { CallUpdateRequest.RingOn, CallUpdateRequest.RingOff, CallUpdateRequest.OffHook, CallUpdateRequest.OnHook,
                CallUpdateRequest.MuteOn, CallUpdateRequest.MuteOff, CallUpdateRequest.ResetDevice })
            {
                var response = await program.Send("request", (int)request);
                Assert.Equal(true, response["result"]);
            }
        }

        [Fact]
        public async Task UnmatchedAndMalformedMessages_GetNoResponse()
        {
            // Drains earlier log lines so the next check sees only what this unknown key caused.
            program.TakeLogged();
            Assert.Empty(await program.Send("unknown", 1));
            Assert.Contains("RequestReceived: Unhandled request.", program.TakeLogged());

            // The value must be an int; a string gets an empty response and a log line starting
            // "RequestReceived: Exception".
            Assert.Empty(await program.Send("request", "RingOn"));
            Assert.Contains(program.TakeLogged(), message => message.StartsWith("RequestReceived: Exception"));
        }
    }
}
