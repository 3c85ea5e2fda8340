/*
 * Shares a problem report by building an Android send intent with the subject and description. Log
 * files are attached as FileProvider content URIs, and the intent is started from whichever
 * activity is on top. The number of log files decides whether a single-send or multi-send action
 * is used.
 */
using Android.OS;
using Android.Support.V4.Content;
using MvvmCross.Platforms.Android;
using System.Collections.Generic;
using System.Linq;
using Brimeto.BRANELOR.PuckApp.UI.Common.Abstractions;
using Uri = Android.Net.Uri;
using File = Java.IO.File;
using Android.Content;

namespace Brimeto.BRANELOR.PuckApp.UI.Droid
{
    public class ProblemReporter : IProblemReporter
    {
        private IMvxAndroidCurrentTopActivity _topActivity;

        public ProblemReporter(IMvxAndroidCurrentTopActivity topActivity)
        {
            _topActivity = topActivity;
        }

        public void Send(string subject, string description, IEnumerable<string> logFileAbsolutePaths)
        {
            _ = _topActivity.Activity;
            var intent = new Intent();
            intent.SetType("text/plain");
            intent.PutExtra(Intent.ExtraSubject, subject);
            intent.PutExtra(Intent.ExtraText, description);
            // Lets the receiving app read the attached content URIs; without this it could not
            // open the log files.
            intent.SetFlags(ActivityFlags.GrantReadUriPermission);

            // Materialized once so the count check and the attachment use the same URI list.
            var logFileUris = logFileAbsolutePaths.Select(full => ConvertAbsolutePathToProviderUri(full)).ToList();

            switch (logFileUris.Count)
            {
                case 0:
                    intent.SetAction(Intent.ActionSend);
                    break;
                case 1:
                    intent.PutExtra(Intent.ExtraStream, logFileUris.Single());
                    intent.SetAction(Intent.ActionSend);
                    break;
                // Two or more files need the multiple-send action with a parcelable list under the
                // stream extra.
                default:
                    intent.SetAction(Intent.ActionSendMultiple);
                    intent.PutParcelableArrayListExtra(Intent.ExtraStream, logFileUris);
                    break;
            }

            _topActivity.Activity.StartActivity(intent);
        }

        private IParcelable ConvertAbsolutePathToProviderUri(string fullPath)
        {
            // The authority must match a FileProvider declared in the app manifest, and the path
            // must lie inside that provider's configured roots.
            return FileProvider.GetUriForFile(
               _topActivity.Activity,
               "com.brimeto.gnssstatus.files",
               new File(fullPath));
        }
    }
}
