// Stand-in for Unity Ads (UnityEngine.Advertisements), an ad service: the "video" placement is always ready;
// a shown video prints that it plays and ends, Finished, on the next frame.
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
        public static bool IsReady(string placementId) => placementId == "video";

        public static void Show(string placementId, ShowOptions showOptions)
        {
            Console.WriteLine("Advertisement: " + placementId + " plays");
            PlayerLoop.Later(() =>
            {
                Console.WriteLine("Advertisement: " + placementId + " finished");
                showOptions.resultCallback?.Invoke(ShowResult.Finished);
            });
        }
    }
}
