/*
 * Wraps messenger subscription and unsubscription with per-class counters. These flag a class that
 * subscribes twice or unsubscribes more often than it subscribed, by logging a warning and, in
 * debug mode, showing a toast. Subscribe runs the caller's registration code under a shared lock.
 * Unsubscribe removes every registration of the recipient from the default WeakReferenceMessenger
 * under the same lock.
 */
using System;
using System.Collections.Generic;
using SydeLio.Views;

namespace SydeLio.Utils
{
    public static class MessagingCenterHelper
    {
        static object MessagingCenterSubscriptionLock = new object();

        /// <summary>
        /// Running total across all classes; Unsubscribe decrements it even when a per-class
        /// warning fires, so it can fall below zero.
        /// </summary>
        static int subscribers = 0;
        static Dictionary<string, int> subscribersCounter = new Dictionary<string, int>();

        public static void Subscribe(string className, Action subscriptionFunction)
        {
            Log.Debug(className + " start subscribe");

            lock (MessagingCenterSubscriptionLock) {
                subscriptionFunction();
            }

            if (!subscribersCounter.ContainsKey(className))
            {
                subscribersCounter.Add(className, 0);
            }

            // The count still rises on a repeat, so a second Subscribe for one class reports (2),
            // and one Unsubscribe brings it back to 1.
            subscribersCounter[className]++;

            if (subscribersCounter[className] > 1) {
                var subscribe_error = $"WARNING: {className} subscribing too many times ({subscribersCounter[className]})";
                Util.sendInfoLogMessage(subscribe_error);

                if (App.isDebugMode)
                    Util.ToastAlert(subscribe_error);
            }

            Util.sendInfoLogMessage($"{className} finish subscribe (total: {++subscribers})");
        }

        public static void Unsubscribe(string className, object recipient)
        {
            Log.Debug(className + " start unsubscribe");

            lock (MessagingCenterSubscriptionLock) {
                // UnregisterAll removes every message registration of this recipient, not only
                // those made in one Subscribe call.
                CommunityToolkit.Mvvm.Messaging.WeakReferenceMessenger.Default.UnregisterAll(recipient);
            }

            if (!subscribersCounter.ContainsKey(className))
            {
                var subscribe_error = $"WARNING: {className} unsubscribing without having been subscribed";
                Util.sendInfoLogMessage(subscribe_error);

                if (App.isDebugMode)
                    Util.ToastAlert(subscribe_error);
            }
            else if (subscribersCounter[className] < 1)
            {
                var subscribe_error = $"WARNING: {className} unsubscribing too many times ({subscribersCounter[className]})";
                Util.sendInfoLogMessage(subscribe_error);

                if (App.isDebugMode)
                    Util.ToastAlert(subscribe_error);
            }
            else
            {
                subscribersCounter[className]--;
            }

            Util.sendInfoLogMessage($"{className} finish unsubscribe (total: {--subscribers})");
        }
    }
}
