using System.Threading;
using System.Threading.Tasks;
using Android.App;
using SydeLio.Tasks;

namespace SydeLio.Droid.Services
{
    /// <summary>
    /// Runs TripManagerTask: records the trip from the live data while connected.
    /// </summary>
    [Service(Name = "sydelio.droid.services.TripProcess_Android", Exported = false)]
    public class TripProcess_Android : BgTaskService<TripManagerTask>
    {
        protected override string TAG => nameof(TripProcess_Android);
        protected override TripManagerTask CreateTask() => new TripManagerTask();
        protected override Task Run(TripManagerTask task, CancellationToken token) => task.RunTripManager(token);
        protected override void Unsubscribe(TripManagerTask task) => task.Unsubscribe();
    }
}
