/*
 * Guards service calls in two ways. A per-instance list of method names keeps a call with the same
 * name from starting while one is already running. A caller that finds its name already listed
 * gets an InProgress result without the service being run. Otherwise the service runs and the name
 * is then removed. A separate timed wait turns a hung or throwing task into a Failed result.
 * SyncObject is static, so every instance shares one lock while keeping its own name list.
 */
namespace mireza.Migration.MigrationProcess.Service
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using MelveVia.Grpc.Clients.Interfaces;
    using MelveVia.Grpc.Common.Models;
    using MelveVia.Grpc.Common.Models.Enums;
    using NLog;

    /// <summary>
    ///     A class for safely calling migration services and handling unexpected hanging or timeouts.
    /// </summary>
    public partial class SafeServiceCaller : ISafeServiceCaller
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private static readonly object SyncObject = new object();
        private readonly int maxTimeout;

        /// <summary>
        ///     A list of methodnames to prevent reentrancy since some services should not be reentered without waiting to finish.
        /// </summary>
        private readonly List<string> reEntranceFilter = new List<string>();

        public SafeServiceCaller(int maxTimeout)
        {
            this.maxTimeout = maxTimeout;
        }

        /// <summary>
        /// The check and the add happen under one lock, so two threads with the same name cannot
        /// both pass. For example, thread A adds "GetState"; thread B then finds it listed and gets
        /// InProgress.
        /// </summary>
        private ServiceCallResult<T> CallServiceWithReentranceFilter<T>(string name, Func<ServiceCallResult<T>> service)
        {
            ServiceCallResult<T> result;

            bool inFilter;
            lock (SyncObject)
            {
                inFilter = this.IsMethodInReentranceFilter(name);
                if (!inFilter)
                {
                    this.AddToReentranceFilter(name);
                }
            }

            if (inFilter)
            {
                // Value stays default(T) here, so callers must read State before Value.
                result = new ServiceCallResult<T> { State = ServiceCallState.InProgress };
            }
            else
            {
                result = service();
                // Removing the name lets the next call with that name run the service.
                this.RemoveFromReentranceFilter(name);
            }

            return result;
        }

        /// <summary>
        /// Waits up to waitTime milliseconds. Task.Wait(int) returns false on timeout, which gives
        /// Failed. If the task faulted, Wait throws, and the catch also maps that to Failed. A task
        /// that times out is not cancelled.
        /// </summary>
        private static ServiceCallResult<T> CheckAndGetResultAfterWaiting<T>(Task<T> task, int waitTime)
        {
            var result = new ServiceCallResult<T>();
            try
            {
                if (task.Wait(waitTime))
                {
                    result.State = ServiceCallState.Success;
                    result.Value = task.Result;
                }
                else
                {
                    result.State = ServiceCallState.Failed;
                    Logger.Warn("Service call failed to complete within the time limit. Please see below for more information.");
                }
            }
            catch (Exception e)
            {
                Logger.Error(e);
                result.State = ServiceCallState.Failed;
            }

            return result;
        }

        /// <summary>
        /// Monitor locks are reentrant, so taking SyncObject again inside the caller's lock does
        /// not deadlock. The Contains check makes a repeated add a no-op.
        /// </summary>
        private void AddToReentranceFilter(string name)
        {
            lock (SyncObject)
            {
                if (!this.reEntranceFilter.Contains(name))
                {
                    this.reEntranceFilter.Add(name);
                }
            }
        }

        private bool IsMethodInReentranceFilter(string name)
        {
            lock (SyncObject)
            {
                return this.reEntranceFilter.Contains(name);
            }
        }

        private void RemoveFromReentranceFilter(string name)
        {
            lock (SyncObject)
            {
                this.reEntranceFilter.Remove(name);
            }
        }
    }
}
