/*
 * Keeps a user session going from an Android foreground service: each start command cancels any
 * running loop, starts a new one that calls UserService.StartSession every five minutes, and shows
 * an ongoing notification. OnDestroy cancels the loop through the shared token source. The service
 * is only started, never bound.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui;
using ProjectStoryBinMaker.Helpers;
using ProjectStoryBinMaker.Services;
using AndroidX.Core.App;
using Debug = System.Diagnostics.Debug;

namespace ProjectStoryBinMaker.Platforms.Android
{
    public class SessionBackgroundService : global::Android.App.Service
    {
        public const int ServiceNotificationId = 1001;
        /// <summary>
        /// Replaced on every start command and cancelled on the next start or on destroy.
        /// </summary>
        private CancellationTokenSource _cts;

        public override IBinder OnBind(Intent intent) => null;

        [return: GeneratedEnum]
        public override StartCommandResult OnStartCommand(Intent intent, [GeneratedEnum] StartCommandFlags flags, int startId)
        {
            // Without this, a repeated start would leave the old loop running beside the new one.
            _cts?.Cancel();
            _cts = new CancellationTokenSource();
            var token = _cts.Token;

            // Start background session logic
            Task.Run(async () =>
            {
                try
                {
                    // The token is taken before the task starts, so a later restart cancels this
                    // run's loop.
                    await StartSessionLoop(token);
                }
                catch (Exception ex)
                {
                    Debug.WriteLine($"Session error: {ex}");
                }
            });

            var notification = BuildNotification("Connected", "User session active");
            // A foreground service must post its notification under a nonzero id.
            StartForeground(ServiceNotificationId, notification);

            // Sticky asks the system to recreate the service after killing it, which calls
            // OnStartCommand again, possibly with a null intent.
            return StartCommandResult.Sticky;
        }

        private async Task StartSessionLoop(CancellationToken token)
        {
            // Resolved once per loop from the MAUI container; GetService yields null if
            // UserService is not registered.
            var userService = MauiApplication.Current.Services.GetService<UserService>();

            while (!token.IsCancellationRequested)
            {
                try
                {
                    await userService.StartSession();
                }
                catch (Exception ex)
                {
                    // A failed start is tried again after the interval.
                    Debug.WriteLine($"Session error: {ex}");
                }

                // Cancelling the token ends the delay with an OperationCanceledException, which
                // leaves the loop and is logged by the handler in OnStartCommand.
                await Task.Delay(TimeSpan.FromMinutes(5), token); // retry interval
            }
        }

        public override void OnDestroy()
        {
            _cts?.Cancel();
            base.OnDestroy();
        }

        private Notification BuildNotification(string title, string message)
        {
            // Android 8+ requires notification channel
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                var channel = new NotificationChannel(
                    "session_service_channel",
                    "Session Service",
                    NotificationImportance.Default);

                var manager = (NotificationManager)GetSystemService(NotificationService);
                // Creating a channel whose id already exists does not duplicate it, so calling
                // this on every start is harmless.
                manager.CreateNotificationChannel(channel);
            }

            var builder = new NotificationCompat.Builder(this, "session_service_channel")
                .SetContentTitle(title)
                .SetContentText(message)
                .SetOngoing(true); // Ensures notification stays

            return builder.Build();
        }
    }
}
