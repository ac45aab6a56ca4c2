/*
 * Plays the main app's ProxyCommander client: a ProxyCommanderClient whose RequestSender sends
 * each packet over the fixture's MainApp connection and returns the response message. Tests start
 * the client, initialize it, then invoke WinOsApiInterface methods by the hash of a lambda
 * expression and check the status and returned values. Connectivity reports are collected under a
 * lock because the test reads the list while the client may still be adding to it, and Dispose
 * stops the client after each test.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Taldaro.Engage.ProxyCommander.Client;
using Taldaro.Engage.ProxyCommander.Messaging.MessageModel.Request;
using Taldaro.Engage.ProxyCommander.Messaging.MessageModel.Response;
using Taldaro.Engage.RuntimeExecution.Core;
using Taldaro.Engage.WinOsApi.Api.Core;
using Taldaro.Engage.WinOsApi.DataType;
using Windows.Foundation.Collections;
using Xunit;

namespace Taldaro.Engage.JabraControl.Tests
{
    /// <summary>
    /// The main app's ProxyCommander client, talking to the program's server over the app service.
    /// </summary>
    [Collection("Program")]
    public sealed class ProxyCommanderTests : IDisposable
    {
        private readonly ProgramFixture program;
        private readonly ProxyCommanderClient client = new ProxyCommanderClient();
        private readonly RequestSender sender;
        private readonly List<bool> connectivity = new List<bool>();

        public ProxyCommanderTests(ProgramFixture program)
        {
            this.program = program;
            // Every packet is awaited through MainApp and only its response message is returned to
            // the client.
            sender = new RequestSender(async packet => (await program.MainApp.SendMessageAsync(packet)).Message);
            client.OnConnectivityChanged += connected => { lock (connectivity) { connectivity.Add(connected); } };
        }

        public void Dispose()
        {
            client.Stop();
        }

        /// <summary>
        /// The lambda is never run; only its method hash is sent, so the zeros inside it are
        /// placeholders and the real arguments are in parameters.
        /// </summary>
        private async Task<object> Invoke(System.Linq.Expressions.Expression<Action<WinOsApiInterface>> call, params object[] parameters)
        {
            var response = await ProgramFixture.Within(client.SendInvokeFunctionRequest(MethodInfoHelper.GetMethodHash(call), parameters));
            Assert.Equal(ProxyCommanderResponseStatus.Success, response.Status);
            // A successful call returns its value as the first entry of ReturnValues.
            return response.ReturnValues[0];
        }

        [Fact]
        public async Task Start_ReportsConnectedAndInitializesForInvokeFunction()
        {
            Assert.True(client.Start(sender));
            // Starting reports disconnected and then connected, two reports in that order.
            await ProgramFixture.Until(() => { lock (connectivity) { return connectivity.Count == 2; } });

            Assert.Equal(new[] { false, true }, connectivity);
            Assert.True(await ProgramFixture.Within(client.InitializeForInvokeFunction()));
        }

        [Fact]
        public async Task Stop_DuringAConnectivityCheck_EndsTheChecks()
        {
            // This sender's task never completes, so a connectivity check hangs when Stop is
            // called.
            client.Start(new RequestSender(packet => new TaskCompletionSource<ValueSet>().Task));
            client.Stop();
            program.TakeLogged();

            // Five seconds give a check time to run; none may log "Client not running" after Stop.
            await Task.Delay(5000);
            Assert.DoesNotContain(program.TakeLogged(), line => line.Contains("Client not running"));
        }

        /// <summary>
        /// The stand-in's own call that plays a user opening an app window.
        /// </summary>
        [DllImport("Taldaro.Engage.WinOS.dll", CharSet = CharSet.Unicode)]
        private static extern int openWindow(string title, int pid, int uwpAppPid, int type);

        [Fact]
        public async Task InvokeFunction_DrivesTheWindowsOfTheDesktop()
        {
            client.Start(sender);
            Assert.True(await ProgramFixture.Within(client.InitializeForInvokeFunction()));
            var pid = (int)await Invoke(api => api.GetCurrentProcessId());
            // Opens a window titled "Mail" for the process the program reports and keeps its
            // handle.
            var hwnd = openWindow("Mail", pid, pid, (int)UwpWindowType.UwpAppWindow);

            Assert.Null(await Invoke(api => api.OpenEngageKeepAliveWindow()));
            Assert.Equal("Mail", await Invoke(api => api.GetWindowTitle(0), hwnd));
            Assert.Equal(true, await Invoke(api => api.SetWindowPos(0, 0, 0, 0, 0), hwnd, 100, 200, 300, 400));
            Assert.Equal(true, await Invoke(api => api.ShowWindow(0, 0), hwnd, 5));
            Assert.Equal(true, await Invoke(api => api.MoveWindowBottomRightOnTop(0), hwnd));
            // A handle not opened here makes ShowWindow return false and GetWindowTitle return
            // null.
            Assert.Equal(false, await Invoke(api => api.ShowWindow(0, 0), hwnd + 100, 5));
            Assert.Null(await Invoke(api => api.GetWindowTitle(0), hwnd + 100));
        }

        [Fact]
        public async Task MismatchedRequests_AreRefused()
        {
            client.Start(sender);

            // A handshake from another client name is refused, as is an integrity check with
            // another signature.
            var handShake = await ProgramFixture.Within(sender.SendRequestAsync(new HandShakeRequest("AnotherClient", new Version("1.0"))));
            Assert.Equal(ProxyCommanderResponseStatus.Failed, handShake.Status);

            var integrity = await ProgramFixture.Within(client.SendVerifyInterfaceIntegrityRequest("EngageWinOsApiInterface", new Version("1.0"), "another signature"));
            Assert.Equal(ProxyCommanderResponseStatus.Failed, integrity.Status);

            // An unknown method hash gets no response object at all.
            Assert.Null(await ProgramFixture.Within(client.SendInvokeFunctionRequest("unknown method hash", new object[0])));
        }
    }
}
