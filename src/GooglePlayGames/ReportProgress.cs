namespace GooglePlayGames
{
    using System;
    using GooglePlayGames.BasicApi;
    using GooglePlayGames.OurUtils;
    using UnityEngine;

    /// <summary>
    /// Function for reporting progress.
    /// </summary>
    internal delegate void ReportProgress(string id, double progress, Action<bool> callback);
}
