// Stand-in for the Windows app-service API (Windows.ApplicationModel.AppService), which exists only on Windows.
// It joins the program and the main app inside one process: the main app's side offers a service under a package
// family and a name, the program's side opens a connection to it, and each side's messages raise RequestReceived
// on the other. Only the members that src/ calls, plus Offer and Dispose for the main app's side.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Foundation.Collections;

namespace Windows.Foundation
{
    public delegate void TypedEventHandler<TSender, TResult>(TSender sender, TResult args);
}

namespace Windows.Foundation.Collections
{
    /// <summary>
    /// The string-keyed values that cross an app-service connection.
    /// </summary>
    public sealed class ValueSet : Dictionary<string, object>
    {
    }
}

namespace Windows.ApplicationModel.AppService
{
    public enum AppServiceConnectionStatus
    {
        Success,
        AppServiceUnavailable
    }

    public enum AppServiceResponseStatus
    {
        Success,
        Failure
    }

    public enum AppServiceClosedStatus
    {
        Completed,
        Canceled
    }

    public sealed class AppServiceConnection : IDisposable
    {
        private static readonly Dictionary<string, Action<AppServiceConnection>> offeredServices = new Dictionary<string, Action<AppServiceConnection>>();

        private AppServiceConnection peer;

        public string PackageFamilyName { get; set; }

        public string AppServiceName { get; set; }

        public event TypedEventHandler<AppServiceConnection, AppServiceRequestReceivedEventArgs> RequestReceived;

        public event TypedEventHandler<AppServiceConnection, AppServiceClosedEventArgs> ServiceClosed;

        /// <summary>
        /// The main app's side: offers a service under its package family and name; each connection opened to it is
        /// handed to connected. A null connected withdraws the offer.
        /// </summary>
        public static void Offer(string packageFamilyName, string appServiceName, Action<AppServiceConnection> connected)
        {
            lock (offeredServices)
            {
                offeredServices.Remove(packageFamilyName + "/" + appServiceName);
                if (connected != null)
                {
                    offeredServices.Add(packageFamilyName + "/" + appServiceName, connected);
                }
            }
        }

        public Task<AppServiceConnectionStatus> OpenAsync()
        {
            Action<AppServiceConnection> connected;
            lock (offeredServices)
            {
                if (!offeredServices.TryGetValue(PackageFamilyName + "/" + AppServiceName, out connected))
                {
                    return Task.FromResult(AppServiceConnectionStatus.AppServiceUnavailable);
                }
            }

            peer = new AppServiceConnection { PackageFamilyName = PackageFamilyName, AppServiceName = AppServiceName, peer = this };
            connected(peer);
            return Task.FromResult(AppServiceConnectionStatus.Success);
        }

        /// <summary>
        /// Raises RequestReceived on the other side and completes with the message it responded with, or with an empty
        /// message once its handler and every deferral it took have ended without a response.
        /// </summary>
        public async Task<AppServiceResponse> SendMessageAsync(ValueSet message)
        {
            var receiver = peer;
            if (receiver == null)
            {
                return new AppServiceResponse(null, AppServiceResponseStatus.Failure);
            }

            var request = new AppServiceRequest(message);
            var args = new AppServiceRequestReceivedEventArgs(request);
            try
            {
                receiver.RequestReceived?.Invoke(receiver, args);
            }
            finally
            {
                args.HandlerEnded();
            }

            return new AppServiceResponse(await request.Response, AppServiceResponseStatus.Success);
        }

        /// <summary>
        /// Closing one side raises ServiceClosed on the other.
        /// </summary>
        public void Dispose()
        {
            var other = peer;
            peer = null;
            if (other != null)
            {
                other.peer = null;
                other.ServiceClosed?.Invoke(other, new AppServiceClosedEventArgs(AppServiceClosedStatus.Completed));
            }
        }
    }

    public sealed class AppServiceRequest
    {
        private readonly TaskCompletionSource<ValueSet> response = new TaskCompletionSource<ValueSet>();

        internal AppServiceRequest(ValueSet message)
        {
            Message = message;
        }

        public ValueSet Message { get; }

        internal Task<ValueSet> Response => response.Task;

        public Task<AppServiceResponseStatus> SendResponseAsync(ValueSet message)
        {
            return Task.FromResult(response.TrySetResult(message) ? AppServiceResponseStatus.Success : AppServiceResponseStatus.Failure);
        }

        internal void CompleteWithoutResponse()
        {
            response.TrySetResult(new ValueSet());
        }
    }

    public sealed class AppServiceRequestReceivedEventArgs
    {
        // The handler counts as one open hold on the request until it returns.
        private int openHolds = 1;

        internal AppServiceRequestReceivedEventArgs(AppServiceRequest request)
        {
            Request = request;
        }

        public AppServiceRequest Request { get; }

        public AppServiceDeferral GetDeferral()
        {
            Interlocked.Increment(ref openHolds);
            return new AppServiceDeferral(HandlerEnded);
        }

        internal void HandlerEnded()
        {
            if (Interlocked.Decrement(ref openHolds) == 0)
            {
                Request.CompleteWithoutResponse();
            }
        }
    }

    public sealed class AppServiceDeferral
    {
        private Action complete;

        internal AppServiceDeferral(Action complete)
        {
            this.complete = complete;
        }

        public void Complete()
        {
            Interlocked.Exchange(ref complete, null)?.Invoke();
        }
    }

    public sealed class AppServiceResponse
    {
        internal AppServiceResponse(ValueSet message, AppServiceResponseStatus status)
        {
            Message = message;
            Status = status;
        }

        public ValueSet Message { get; }

        public AppServiceResponseStatus Status { get; }
    }

    public sealed class AppServiceClosedEventArgs
    {
        internal AppServiceClosedEventArgs(AppServiceClosedStatus status)
        {
            Status = status;
        }

        public AppServiceClosedStatus Status { get; }
    }
}
