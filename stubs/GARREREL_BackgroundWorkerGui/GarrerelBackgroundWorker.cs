// Plain stand-in for the host program's worker (GARREREL_BackgroundWorkerGui, not served by any registry):
// a BackgroundWorker whose two completion handlers run in the order given, without a progress window.
using System.ComponentModel;

namespace GARREREL_BackgroundWorkerGui
{
    public class GarrerelBackgroundWorker : BackgroundWorker
    {
        public string Title { get; set; }

        public static GarrerelBackgroundWorker GenerateWorker(DoWorkEventHandler work, RunWorkerCompletedEventHandler completed,
            RunWorkerCompletedEventHandler afterCompleted, string title, bool isProgressModel = true)
        {
            GarrerelBackgroundWorker worker = new GarrerelBackgroundWorker { Title = title, WorkerReportsProgress = isProgressModel };
            worker.DoWork += work;
            worker.RunWorkerCompleted += completed;
            worker.RunWorkerCompleted += afterCompleted;
            return worker;
        }
    }
}
