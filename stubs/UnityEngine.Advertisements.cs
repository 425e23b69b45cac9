// Stand-in for Unity's ads service (UnityEngine.Advertisements), which cannot be reached here: no
// video plays; showing one writes a line and reports it finished to the caller.
using System;

namespace UnityEngine.Advertisements
{
    public enum ShowResult { Failed, Skipped, Finished }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback;
    }

    public static class Advertisement
    {
        static bool initialized;

        public static void Initialize(string gameId) => initialized = true;

        public static bool IsReady() => initialized;

        public static void Show(string placementId, ShowOptions options)
        {
            Console.WriteLine("Ad: the video for " + placementId + " was shown");
            options.resultCallback(ShowResult.Finished);
        }
    }
}
