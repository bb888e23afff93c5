/*
 * Holds one pending wait: a TimeData predicate, its start time, and its promise.
 */
namespace RSG
{
    internal class PredicateWait
    {
        public System.Func<TimeData, bool> predicate;
        public float timeStarted;
        public IPendingPromise pendingPromise;
        public TimeData timeData;
    }
}
