using System.Threading;
using System.Threading.Tasks;
using Android.App;
using SydeLio.Tasks;

namespace SydeLio.Droid.Services
{
    /// <summary>
    /// Runs ConnectionTask: start-up auto-connect, connect and reconnect. Stopping it drops the link.
    /// </summary>
    [Service(Name = "sydelio.droid.services.ProcessConnection_Android", Exported = false)]
    public class ProcessConnection_Android : BgTaskService<ConnectionTask>
    {
        protected override string TAG => nameof(ProcessConnection_Android);
        protected override ConnectionTask CreateTask() => new ConnectionTask();
        protected override Task Run(ConnectionTask task, CancellationToken token) => task.RunConnection(token);
        protected override void Unsubscribe(ConnectionTask task) => task.Unsubscribe();
    }
}
