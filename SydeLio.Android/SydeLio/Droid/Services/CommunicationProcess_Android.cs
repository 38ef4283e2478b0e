using System.Threading;
using System.Threading.Tasks;
using Android.App;
using SydeLio.Tasks;

namespace SydeLio.Droid.Services
{
    /// <summary>
    /// Runs CommunicationTask: the one loop that sends requests to the display, so frames never interleave.
    /// </summary>
    [Service(Name = "sydelio.droid.services.CommunicationProcess_Android", Exported = false)]
    public class CommunicationProcess_Android : BgTaskService<CommunicationTask>
    {
        protected override string TAG => nameof(CommunicationProcess_Android);
        protected override CommunicationTask CreateTask() => new CommunicationTask();
        protected override Task Run(CommunicationTask task, CancellationToken token) => task.RunCommunication(token);
        protected override void Unsubscribe(CommunicationTask task) => task.Unsubscribe();
    }
}
