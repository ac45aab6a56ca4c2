/*
 * Starts the program once for the "Program" collection and plays the main app at the other end of
 * its app service. The constructor routes Serilog into a queue, sets the package family name, then
 * calls InitializeConnection twice: first with no service offered, recording the logs and server
 * state, then after offering the service under that family name, keeping the connection the
 * program opens as MainApp. Every log line and every message the program sends to MainApp is
 * queued until a test takes it. Send, Within and Until give tests waits with a time limit.
 */
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using Serilog;
using Serilog.Core;
using Serilog.Events;
using Taldaro.Engage.JabraControl.ViewModels.AppService;
using Taldaro.Engage.ProxyCommander;
using Windows.ApplicationModel;
using Windows.ApplicationModel.AppService;
using Windows.Foundation.Collections;
using Xunit;

namespace Taldaro.Engage.JabraControl.Tests
{
    /// <summary>
    /// xUnit creates one ProgramFixture for all classes marked [Collection("Program")].
    /// </summary>
    [CollectionDefinition("Program")]
    public class ProgramCollection : ICollectionFixture<ProgramFixture>
    {
    }

    /// <summary>
    /// Plays the main app: starts the program the way MainWindow does, first with no app service offered, then with
    /// the service offered, and keeps the messages the program sends it.
    /// </summary>
    public sealed class ProgramFixture : ILogEventSink
    {
        public const string AppServiceName = "TaldaroEngageAppService";

        private readonly ConcurrentQueue<string> logged = new ConcurrentQueue<string>();
        private readonly ConcurrentQueue<ValueSet> fromProgram = new ConcurrentQueue<ValueSet>();

        public ProgramFixture()
        {
            // Debug level keeps the program's debug lines in the queue as well.
            Log.Logger = new LoggerConfiguration().MinimumLevel.Debug().WriteTo.Sink(this).CreateLogger();
            Package.Current.Id.FamilyName = "Taldaro.Engage_tests";

            // A constructor cannot await, so start-up is blocked on.
            AppServiceManager.Instance.InitializeConnection().GetAwaiter().GetResult();
            LoggedWithoutMainApp = TakeLogged();
            ServerRunningWithoutMainApp = ProxyCommanderServerManager.Instance.Main.Running;

            // The callback runs when the program connects; it keeps the connection and queues each
            // request the program sends.
            AppServiceConnection.Offer(Package.Current.Id.FamilyName, AppServiceName, connection =>
            {
                MainApp = connection;
                connection.RequestReceived += (sender, args) => fromProgram.Enqueue(args.Request.Message);
            });
            AppServiceManager.Instance.InitializeConnection().GetAwaiter().GetResult();
            LoggedAtStart = TakeLogged();
        }

        public string[] LoggedWithoutMainApp { get; }

        public bool ServerRunningWithoutMainApp { get; }

        public string[] LoggedAtStart { get; }

        public AppServiceConnection MainApp { get; private set; }

        /// <summary>
        /// What the program logged since the last call.
        /// </summary>
        public string[] TakeLogged() => Take(logged);

        /// <summary>
        /// RenderMessage fills in property values, so tests match against the final text.
        /// </summary>
        public void Emit(LogEvent logEvent) => logged.Enqueue(logEvent.RenderMessage());

        /// <summary>
        /// What the program sent the main app since the last call.
        /// </summary>
        public ValueSet[] TakeFromProgram() => Take(fromProgram);

        /// <summary>
        /// Dequeues until the queue is empty and returns an empty array if nothing was queued;
        /// items queued meanwhile land in this call or the next.
        /// </summary>
        private static T[] Take<T>(ConcurrentQueue<T> queue)
        {
            var taken = new System.Collections.Generic.List<T>();
            while (queue.TryDequeue(out var item)) { taken.Add(item); }
            return taken.ToArray();
        }

        /// <summary>
        /// Wraps one key and value into a ValueSet and returns the response's message.
        /// </summary>
        public async Task<ValueSet> Send(string key, object value)
        {
            var response = await Within(MainApp.SendMessageAsync(new ValueSet { { key, value } }));
            return response.Message;
        }

        /// <summary>
        /// If the delay finishes first a TimeoutException is thrown, though the task keeps running;
        /// otherwise awaiting the task returns its result or rethrows its exception.
        /// </summary>
        public static async Task<T> Within<T>(Task<T> task, int milliseconds = 30000)
        {
            if (await Task.WhenAny(task, Task.Delay(milliseconds)) != task)
            {
                throw new TimeoutException();
            }
            return await task;
        }

        /// <summary>
        /// Counts 20 ms per round instead of measuring time; with the default 5000 it throws at the
        /// check where the count reaches 5020, after 251 delays.
        /// </summary>
        public static async Task Until(Func<bool> condition, int milliseconds = 5000)
        {
            for (var waited = 0; !condition(); waited += 20)
            {
                if (waited > milliseconds) { throw new TimeoutException(); }
                await Task.Delay(20);
            }
        }
    }
}
