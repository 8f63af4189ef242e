/*
 * Runs one PowerShell command asynchronously in a caller-supplied runspace and hands its output
 * and error records to subscribers on the thread behind an ISynchronizeInvoke. The constructor
 * builds the pipeline and hooks the output and error DataReady events. Start launches the
 * pipeline. Each batch read on the pipeline's thread is marshalled through UIThreadInvoker to
 * InvokeDataReady or InvokeErrorReady, and to InvokeDataEnd once output ends; these call whatever
 * handlers the three events hold. The pipeline thread blocks until the marshalled call finishes,
 * unless Stop has set the shared stop signal, which releases that wait.
 */
namespace mireza.Migration.PowerShell
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Management.Automation;
    using System.Management.Automation.Runspaces;
    using System.Threading;

    public class PipelineExecutor
    {
        /// <summary>
        /// Backing fields for the three events. The add and remove accessors swap them lock-free,
        /// and the Invoke methods read one snapshot of each.
        /// </summary>
        private DataReadyDelegate dataReadyCallback = null;

        private DataEndDelegate dataEndCallback = null;

        private ErrorReadyDelegate errorReadyCallback = null;

        /// <summary>
        /// Marshals callbacks to its own thread. UIThreadInvoker calls BeginInvoke on it with no
        /// null check, so it must be set before any data arrives.
        /// </summary>
        private ISynchronizeInvoke invoker = null;

        private Pipeline pipeline = null;

        /// <summary>
        /// Built once in the constructor so every BeginInvoke passes the same delegate, which
        /// targets the private Invoke methods rather than the public events.
        /// </summary>
        private DataReadyDelegate DataReadyInvoker;

        private DataEndDelegate DataEndInvoker;

        private ErrorReadyDelegate ErrorReadyInvoker;

        /// <summary>
        /// Manual-reset and never reset here. After Stop, every later UIThreadInvoker wait ends at
        /// once unless its call has already completed.
        /// </summary>
        private ManualResetEvent StopSignal;

        /// <summary>
        /// Slot 0 is overwritten with each call's completion handle and slot 1 holds StopSignal.
        /// WaitAny returns the lowest signalled index, so a completed call wins over a set stop
        /// signal.
        /// </summary>
        private WaitHandle[] WaitQueue;

        public PipelineExecutor(Runspace runSpace, ISynchronizeInvoke invoker, string command)
        {
            this.invoker = invoker;
            this.DataReadyInvoker = new DataReadyDelegate(this.InvokeDataReady);
            this.DataEndInvoker = new DataEndDelegate(this.InvokeDataEnd);
            this.ErrorReadyInvoker = new ErrorReadyDelegate(this.InvokeErrorReady);
            this.StopSignal = new ManualResetEvent(false);
            this.WaitQueue = new WaitHandle[] { null, this.StopSignal };
            // The command text becomes the pipeline's first command; the optional Out-String is
            // appended after it.
            this.pipeline = runSpace.CreatePipeline(command);

            // No Results or Format Returned
            if (command.IndexOf("|", StringComparison.InvariantCultureIgnoreCase) == -1)
            {
                // Any '|' anywhere in the text, including inside quotes, skips this step. For
                // example, "Get-Service" gets Out-String -Stream appended and yields lines of
                // text, while "Get-Service | Select Name" is left to return its own objects.
                Command cmd = new Command("Out-String");
                // The Stream switch makes Out-String emit each line as its own string, so
                // subscribers can get output line by line instead of as one string at the end.
                cmd.Parameters.Add("Stream");
                this.pipeline.Commands.Add(cmd);
            }

            // We want to pass data to user as soon as it is available
            this.pipeline.Output.DataReady += new EventHandler(this.OutputDataReady);
            // Error records get the same treatment through ErrorDataReady, on the pipeline's
            // thread.
            this.pipeline.Error.DataReady += new EventHandler(this.ErrorDataReady);
        }

        /// <summary>
        /// Raised once OutputDataReady finds the output stream at its end.
        /// </summary>
        public delegate void DataEndDelegate(PipelineExecutor sender);

        public delegate void DataReadyDelegate(PipelineExecutor sender, ICollection<PSObject> data);

        // Delegate event for Error
        public delegate void ErrorReadyDelegate(PipelineExecutor sender, ICollection<object> data);

        /// <summary>
        /// DataReady
        /// </summary>
        public event DataReadyDelegate OnDataReady
        {
            // Lock-free add: reads the current list, combines in the new handler, and publishes it
            // only if the field still holds what was read. If another thread changed the field,
            // the loop retries with the fresher value. Combining with a null field yields the new
            // handler alone.
            add
            {
                DataReadyDelegate handler = this.dataReadyCallback;
                DataReadyDelegate comparand;
                do
                {
                    comparand = handler;
                    DataReadyDelegate combined = (DataReadyDelegate)Delegate.Combine(comparand, value);
                    handler = System.Threading.Interlocked.CompareExchange<DataReadyDelegate>(ref this.dataReadyCallback, combined, comparand);
                }
                while (handler != comparand);
            }

            // Same retry loop with Delegate.Remove. Removing a handler that is not subscribed
            // leaves the list as it was, and removing the last one leaves null.
            remove
            {
                DataReadyDelegate handler = this.dataReadyCallback;
                DataReadyDelegate comparand;
                do
                {
                    comparand = handler;
                    DataReadyDelegate remaining = (DataReadyDelegate)Delegate.Remove(comparand, value);
                    handler = System.Threading.Interlocked.CompareExchange<DataReadyDelegate>(ref this.dataReadyCallback, remaining, comparand);
                }
                while (handler != comparand);
            }
        }

        /// <summary>
        /// DataEnd
        /// </summary>
        public event DataEndDelegate OnDataEnd
        {
            // Same compare-and-swap loops as OnDataReady, here for the end-of-output handlers.
            add
            {
                DataEndDelegate handler = this.dataEndCallback;
                DataEndDelegate comparand;
                do
                {
                    comparand = handler;
                    DataEndDelegate combined = (DataEndDelegate)Delegate.Combine(comparand, value);
                    handler = System.Threading.Interlocked.CompareExchange<DataEndDelegate>(ref this.dataEndCallback, combined, comparand);
                }
                while (handler != comparand);
            }

            remove
            {
                DataEndDelegate handler = this.dataEndCallback;
                DataEndDelegate comparand;
                do
                {
                    comparand = handler;
                    DataEndDelegate remaining = (DataEndDelegate)Delegate.Remove(comparand, value);
                    handler = System.Threading.Interlocked.CompareExchange<DataEndDelegate>(ref this.dataEndCallback, remaining, comparand);
                }
                while (handler != comparand);
            }
        }

        // Event OnErrorReady ***********************
        /// <summary>
        /// OnErrorReady
        /// </summary>
        public event ErrorReadyDelegate OnErrorReady
        {
            // Same lock-free add and remove loops as the other two events, for the error handlers.
            add
            {
                ErrorReadyDelegate handler = this.errorReadyCallback;
                ErrorReadyDelegate comparand;
                do
                {
                    comparand = handler;
                    ErrorReadyDelegate combined = (ErrorReadyDelegate)Delegate.Combine(comparand, value);
                    handler = System.Threading.Interlocked.CompareExchange<ErrorReadyDelegate>(ref this.errorReadyCallback, combined, comparand);
                }
                while (handler != comparand);
            }

            remove
            {
                ErrorReadyDelegate handler = this.errorReadyCallback;
                ErrorReadyDelegate comparand;
                do
                {
                    comparand = handler;
                    ErrorReadyDelegate remaining = (ErrorReadyDelegate)Delegate.Remove(comparand, value);
                    handler = System.Threading.Interlocked.CompareExchange<ErrorReadyDelegate>(ref this.errorReadyCallback, remaining, comparand);
                }
                while (handler != comparand);
            }
        }

        /// <summary>
        /// Exposes the underlying pipeline, for example so callers can read its state; Start and
        /// Stop act on this same object.
        /// </summary>
        public Pipeline Pipeline
        {
            get
            {
                return this.pipeline;
            }
        }

        /// <summary>
        /// Runs on the pipeline's thread. NonBlockingRead takes only the error records already
        /// buffered, and an empty read is dropped. A non-empty batch blocks this thread until the
        /// subscribers finish or Stop is called.
        /// </summary>
        private void ErrorDataReady(object sender, EventArgs e)
        {
            Collection<object> PsObjects = this.pipeline.Error.NonBlockingRead();
            if (PsObjects.Count > 0)
            {
                this.UIThreadInvoker(this.ErrorReadyInvoker, new object[] { this, PsObjects });
            }
        }

        // Method to Start PowerShell Script Asynchronously
        public void Start()
        {
            // Only a pipeline that has never run is started, so repeated calls do nothing.
            if (this.pipeline.PipelineStateInfo.State == PipelineState.NotStarted)
            {
                // Closing input first tells the pipeline that no input objects will be written, so
                // the asynchronous run does not wait for any.
                this.pipeline.Input.Close();
                this.pipeline.InvokeAsync();
            }
        }

        // Method to Stop PowerShell Script Execution Asynchronously
        public void Stop()
        {
            // The signal is set before the pipeline is stopped. A pipeline thread blocked in
            // UIThreadInvoker is then released and can wind down while Stop waits for the
            // pipeline.
            this.StopSignal.Set();
            this.pipeline.Stop();
        }

        // To Call back into UI thread I used 'Synchronize.Invoke' rather than using 'Dispatcher'
        // because we do not have UI Framework assemblyside.
        private object UIThreadInvoker(Delegate method, object[] args)
        {
            // Queues the call on the invoker's thread and returns at once with a handle that is
            // signalled when the call completes.
            IAsyncResult asyncResult = this.invoker.BeginInvoke(method, args);

            this.WaitQueue[0] = asyncResult.AsyncWaitHandle;
            // Waits for whichever comes first: index 0 when the call completes, or index 1 when
            // StopSignal is set.
            int index = WaitHandle.WaitAny(this.WaitQueue);

            // Stop signal has been set, so do not end invoke
            if (index != 0)
            {
                // EndInvoke is skipped and null is returned; nothing here cancels the queued call.
                return null;
            }

            // Returns the delegate's result, which is null for the three void Invoke methods;
            // callers ignore it.
            return this.invoker.EndInvoke(asyncResult);
        }

        // To Process Output from Pipeline (on Event OutputDataReady)
        private void OutputDataReady(object sender, EventArgs e)
        {
            // Takes only the objects buffered right now, without blocking. The event can fire with
            // nothing left to read, hence the count check.
            Collection<PSObject> PsObjects = this.pipeline.Output.NonBlockingRead();
            if (PsObjects.Count > 0)
            {
                this.UIThreadInvoker(this.DataReadyInvoker, new object[] { this, PsObjects });
            }

            // Checked after the batch is delivered, so the last objects reach subscribers before
            // the end notice.
            if (this.pipeline.Output.EndOfPipeline)
            {
                this.UIThreadInvoker(this.DataEndInvoker, new object[] { this });
            }
        }

        // Data-Ready for OnDataReady event
        private void InvokeDataReady(PipelineExecutor sender, ICollection<PSObject> data)
        {
            // Reading the field once into a local means a handler removed on another thread
            // between the null check and the call cannot leave a null to invoke.
            DataReadyDelegate callback = this.dataReadyCallback;
            if (callback != null)
            {
                callback(sender, data);
            }
        }

        // End-Data for OnDataEnd event
        private void InvokeDataEnd(PipelineExecutor sender)
        {
            // Same single-read snapshot as InvokeDataReady.
            DataEndDelegate callback = this.dataEndCallback;
            if (callback != null)
            {
                callback(sender);
            }
        }

        // Error for OnErrorReady event ******************************
        private void InvokeErrorReady(PipelineExecutor sender, ICollection<object> data)
        {
            // Same single-read snapshot, for the error handlers.
            ErrorReadyDelegate callback = this.errorReadyCallback;
            if (callback != null)
            {
                callback(sender, data);
            }
        }
    }
}
