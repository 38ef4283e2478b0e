using System;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using SydeLio.Utils;

namespace SydeLio.Droid.Services
{
    /// <summary>
    /// An Android service that hosts one shared background task. MainActivity starts it on every
    /// resume, so the task is created and run only once per service life; it is held here
    /// strongly because the messenger keeps only weak references to its recipients.
    /// </summary>
    public abstract class BgTaskService<T> : Service where T : class
    {
        private CancellationTokenSource cts;
        private T task;
        private Task loop;

        protected abstract string TAG { get; }
        protected abstract T CreateTask();
        protected abstract Task Run(T task, CancellationToken token);
        protected abstract void Unsubscribe(T task);

        public override IBinder OnBind(Intent intent) => null;

        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            if (loop == null || loop.IsCompleted)
            {
                // The task subscribes to its messages here, on the main thread; its loop runs on a pool thread.
                cts = new CancellationTokenSource();
                task = CreateTask();
                var token = cts.Token;
                var running = task;
                loop = Task.Run(async () =>
                {
                    try
                    {
                        await Run(running, token);
                    }
                    catch (OperationCanceledException)
                    {
                        Util.sendInfoLogMessage($"{TAG} task cancelled");
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex);
                    }
                });
                Util.sendInfoLogMessage($"{TAG} started");
            }
            return StartCommandResult.Sticky;
        }

        public override void OnDestroy()
        {
            cts?.Cancel();
            if (task != null)
                Unsubscribe(task);
            Util.sendInfoLogMessage($"{TAG} destroyed");
            base.OnDestroy();
        }
    }
}
