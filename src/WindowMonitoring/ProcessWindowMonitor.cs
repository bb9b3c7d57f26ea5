/*
 * Polls a client process, found through ProcessLocator, on a background task. Every five seconds
 * it lists the windows of the process's threads. For each recognized, licensed table window it
 * posts a notification to the main form's panel, records the window in a shared handle registry
 * and rewrites its stored title. Connect captures settings and starts the loop. Disconnect only
 * cancels, and the loop notices at its next check, calls OnProcessExited and raises the
 * disconnected event through RaiseStopped. Subclasses can override the hooks for disabling, window
 * filtering, naming and process exit.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Diagnostics;
using BovadaHHGenerator;
using Components;
using Connections;
using Diagnostics2;
using Features;
using Handles;
using Interop;
using Logging;
using Microsoft.Practices.ServiceLocation;
using Modes;
using Notifications;
using Options;
using ProcessFinding;
using ProcessLocation;
using Records;
using ResourceKeys;
using Strings;
using TitleParsing;
using WindowReading;

namespace WindowMonitoring
{
    class ProcessWindowMonitor : ComponentBase, IConnection, IDisposable
    {
        protected bool isRunning;
        protected CancellationTokenSource cancellationSource;
        protected ProcessMode processMode;
        protected bool useFallback;
        protected readonly TitleFormatterContext windowReader;
        protected readonly ProcessLocator processLocator;
        /// <summary>
        /// This field is static, so every monitor instance shares one registry, and each
        /// constructor overwrites it with the service locator's current instance.
        /// </summary>
        protected static IHandleRegistry trackedWindowStore;
        protected Process currentProcess;
        /// <summary>
        /// Backing delegate for the disconnected event; it changes only through the
        /// compare-exchange loops in AddDisconnected and RemoveDisconnected.
        /// </summary>
        private EventHandler disconnected;

        public ProcessWindowMonitor()
        {
            this.windowReader = ServiceLocator.Current.GetInstance<TitleFormatterContext>();
            trackedWindowStore = ServiceLocator.Current.GetInstance<IHandleRegistry>();
            processLocator = ServiceLocator.Current.GetInstance<ProcessLocator>();
        }

        public bool IsConnected()
        {
            return isRunning;
        }

        public void AddDisconnected(EventHandler c)
        {
            EventHandler handler = this.disconnected;
            EventHandler handler2;
            // Combines onto a snapshot and publishes it with CompareExchange. If another thread
            // changed the field in the meantime, the returned value differs from the snapshot and
            // the loop retries with the newer list, so no subscriber is lost.
            do
            {
                handler2 = handler;
                EventHandler handler3 = (EventHandler)System.Delegate.Combine(handler2, c);
                handler = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.disconnected, handler3, handler2);
            } while (handler != handler2);
        }

        public void RemoveDisconnected(EventHandler c)
        {
            EventHandler handler = this.disconnected;
            EventHandler handler2;
            // Same retry pattern as AddDisconnected; removing a handler that isn't subscribed
            // leaves the list unchanged and the exchange still succeeds.
            do
            {
                handler2 = handler;
                EventHandler handler3 = (EventHandler)System.Delegate.Remove(handler2, c);
                handler = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.disconnected, handler3, handler2);
            } while (handler != handler2);
        }

        public void Dispose()
        {
        }

        public void Connect()
        {
            if (IsDisabled())
            {
                return;
            }
            // The source is replaced on every call, before the running check. The loop reads this
            // field, so an already running loop then checks the new source.
            cancellationSource = new CancellationTokenSource();

            if (isRunning)
            {
                return;
            }
            Logger.Info(LogCategories.Default(), this, String.Format(System.Globalization.CultureInfo.InvariantCulture, Resources.GetString(39962)));
            isRunning = true;
            // Both settings are captured once per Connect and form the service key used by
            // RegisterProcessHandler and BuildWindowName.
            processMode = AppSettings.ShowHandsInSplitScreen() ? ProcessMode.InOne : ProcessMode.Individual;
            useFallback = AppSettings.UseFallbackMode();
            // The token only stops the task from starting if it is already cancelled. A running
            // loop stops only at its own IsCancellationRequested checks.
            Task.Run(() => RunMonitor(), cancellationSource.Token);
        }

        public void Disconnect()
        {
            if (cancellationSource != null)
            {
                // This only signals the loop; isRunning stays true until the loop reaches a
                // cancellation check and calls RaiseStopped.
                cancellationSource.Cancel();
            }
        }

        protected virtual bool IsDisabled()
        {
            return !AppSettings.IsMonitoringEnabled();
        }

        protected virtual void MonitorLoop()
        {
            try
            {
                while (true)
                {
                    if (currentProcess == null || currentProcess.HasExited)
                    {
                        // OnProcessExited may run here and again just below when cancellation is
                        // pending, so overrides must tolerate repeated calls.
                        if (currentProcess != null && currentProcess.HasExited)
                            OnProcessExited();

                        if (cancellationSource.IsCancellationRequested)
                        {
                            // we dont want this receiver no more
                            OnProcessExited();
                            RaiseStopped();
                            return;
                        }

                        // figure out which process...
                        ClientProcessFinder processFinder = processLocator.Get<ClientProcessFinder>();
                        // With no finder, currentProcess is left unchanged and the five-second
                        // wait below follows.
                        if (processFinder != null)
                        {
                            // The previous process object is released before it is replaced.
                            currentProcess?.Dispose();
                            currentProcess = processFinder.FindProcess();
                        }

                        if (currentProcess == null || currentProcess.HasExited)
                        {
                            // Blocks this pool thread for five seconds before searching again.
                            Task.Delay(5000).Wait();
                            continue;
                        }
                    }

                    // Runs on every pass, not only when a new process has just been found.
                    RegisterProcessHandler();

                    var handles = new List<IntPtr>();

                    // Threads is cached by the process object; Refresh lists the threads started
                    // since the last pass.
                    currentProcess.Refresh();
                    foreach (ProcessThread thr in currentProcess.Threads)
                    {
                        // The callback returns true so enumeration continues through every window
                        // of the thread.
                        NativeMethods.EnumThreadWindows(thr.Id, (hWnd, lParam) => { handles.Add(hWnd); return true; }, IntPtr.Zero);
                    }

                    // This check fires only while the process is alive; if the process has exited,
                    // the check at the top of the next pass handles cancellation.
                    if (cancellationSource.IsCancellationRequested && currentProcess != null && !currentProcess.HasExited)
                    {
                        // we dont want this receiver no more
                        OnProcessExited();
                        RaiseStopped();
                        return;
                    }

                    foreach (var hWnd in handles)
                    {
                        string sWindowClassName = NativeMethods.GetWindowText(hWnd);
                        var summ = new ParsedWindowTitle(sWindowClassName);
                        HandleRecord trackedWindow = null;

                        // Windows whose records already have a label get their notification posted
                        // again on every pass, before and regardless of the checks below.
                        if (trackedWindowStore.Entries().ContainsKey(hWnd))
                        {
                            trackedWindow = trackedWindowStore.Entries()[hWnd];
                            if (trackedWindow != null && !string.IsNullOrEmpty(trackedWindow.GetLabel()))
                            {
                                var popupItem =
                                    new WindowNotification();
                                popupItem.SetText(trackedWindow.GetLabel());
                                popupItem.SetHandle(hWnd);
                                BovadaHHGenerator.MainForm.GetNotificationPanel().AddItem(popupItem);
                            }
                        }

                        if (!summ.IsRecognized())
                            continue;

                        // Processed records are skipped here, so the title rewrite happens at most
                        // once per record.
                        if(trackedWindow != null && trackedWindow.IsProcessed())
                            // we already processed this window
                            continue;

                        if (!ShouldTrackWindow(summ))
                            continue;

                        string sTableName = null;
                        // Cash windows need a table name read from the window; without one they
                        // are skipped before any record exists and retried on the next pass.
                        if (!summ.IsTournament())
                        {
                            sTableName = windowReader.ReadTableName(hWnd);
                            if (string.IsNullOrEmpty(sTableName))
                                continue;
                        }

                        var windowTitle = WindowNotification.BuildText(summ, sTableName);

                        var popupItem2 =
                            new WindowNotification();
                        popupItem2.SetText(windowTitle);
                        popupItem2.SetHandle(hWnd);
                        BovadaHHGenerator.MainForm.GetNotificationPanel().AddItem(popupItem2);

                        // New records start enabled only for cash windows. The update lambda makes
                        // this record replace any entry stored for the handle concurrently.
                        if (trackedWindow == null) {
                            trackedWindow = new HandleRecord();
                            trackedWindow.SetHandle(hWnd);
                            trackedWindow.SetClassName(sWindowClassName);
                            trackedWindow.SetTitle(sWindowClassName);
                            trackedWindow.SetLabel(windowTitle);
                            trackedWindow.SetEnabled(!summ.IsTournament());
                            trackedWindowStore.Entries().AddOrUpdate(hWnd, trackedWindow, (key, existingValue) => trackedWindow);
                        }

                        string outputClass = null;
                        if (summ.IsTournament())
                        {
                            // A tournament id that fails to parse leaves the number unset but
                            // doesn't stop processing. Empty tournament text does stop it, leaving
                            // the record disabled after its notification was posted.
                            outputClass = windowReader.ReadTournamentText(hWnd);
                            uint tournamentNumber;
                            if (uint.TryParse(summ.GetTournamentId(), out tournamentNumber))
                                windowReader.SetTournamentNumber(hWnd, tournamentNumber);
                            
                            if (string.IsNullOrEmpty(outputClass))
                                continue;
                        }

                        // Reached only by cash windows with a table name and tournament windows
                        // with text; UpdateWindowTitle then stores the new title and releases the
                        // handle in the registry.
                        trackedWindow.SetEnabled(true);
                        UpdateWindowTitle(hWnd, sWindowClassName);
                    }

                    Task.Delay(5000).Wait();
                }
            }
            catch (Exception e)
            {
                // Any exception ends the loop for good, and another Connect is needed to resume,
                // since RaiseStopped clears isRunning.
                Logger.Error(LogCategories.Default(), this, Resources.GetString(40024), e);

                // alert everyone that things are over
                OnProcessExited();
                RaiseStopped();
            }
        }

        protected virtual void RegisterProcessHandler()
        {
            trackedWindowStore.Clear();
            // The key combines the split-screen mode and fallback flag captured in Connect.
            HandleOptions fileDisplayWindowPlugin = ServiceLocator.Current.GetInstance<HandleOptions>(ResourceKeyBuilder.BuildKey(processMode, useFallback));
            trackedWindowStore.Register(fileDisplayWindowPlugin);
        }

        protected virtual void UpdateWindowTitle(IntPtr c, String e)
        {
            // The name comes from the HandleOptions resolved with the same key as the registered
            // one. For a handle missing from the registry it is computed and then dropped.
            String i = BuildWindowName(e, c);
            if (trackedWindowStore.Entries().ContainsKey(c))
            {
                var k = trackedWindowStore.Entries()[c];
                k.SetTitle(i);
                trackedWindowStore.Release(c);
            }
        }

        protected virtual string BuildWindowName(string c, IntPtr e)
        {
            HandleOptions i = ServiceLocator.Current.GetInstance<HandleOptions>(ResourceKeyBuilder.BuildKey(processMode, useFallback));
            String k = i.BuildWindowName(c, e);
            return k;
        }

        protected void RaiseStopped()
        {
            // Cleared before subscribers run, so they see IsConnected return false and may call
            // Connect again.
            isRunning = false;
            disconnected?.Invoke(this, EventArgs.Empty);
        }

        protected virtual bool ShouldTrackWindow(ParsedWindowTitle c)
        {
            if (c.IsTournament())
            {
                // Tournament and cash windows are checked against separate licensed features.
                return BovadaHHGenerator.FrmRegistration.IsLicensed(LicensedFeature.Tournament);
            }

            return BovadaHHGenerator.FrmRegistration.IsLicensed(LicensedFeature.Cash);
        }

        /// <summary>
        /// Empty hook, called on process exit, cancellation and failure, possibly more than once
        /// per stop.
        /// </summary>
        protected virtual void OnProcessExited()
        {
        }

        private void RunMonitor()
        {
            MonitorLoop();
        }
    }
}
