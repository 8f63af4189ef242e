/*
 * Watches a dead letter queue on a dedicated long-running task and reports each message it takes
 * from it. Initialize starts the task, which fetches the queue from QueueHelper and runs
 * ListenQueue. Each received message has its headers logged and is passed, with its body as a
 * string, to subscribers of OnDeadLetterRecived. Subscriptions use a lock-free compare-and-swap
 * loop, so handlers can be added or removed while the listener thread raises the event. Dispose
 * releases the queue and sets a stop flag that the loop reads before each receive.
 */
using NLog;
using PoweredBy.Domain.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Messaging;
using System.Threading;
using System.Threading.Tasks;

namespace PoweredBy.MigrationService.Common.MSMQ
{
    /// <summary>
    /// Listens on the transactional dead letter queue and notifies about dead lettered messages
    /// </summary>
    public class DeadLetterQueueMonitor : IDeadLetterQueueMonitor, IDisposable
    {
        #region Properties
        /// <summary>
        /// Set by Dispose. The listen loop checks it only before starting the next receive, so the
        /// flag by itself does not interrupt a receive already waiting.
        /// </summary>
        private bool shouldStop = false;
        private MessageQueue Queue;

        /// <summary>
        /// Backing delegate for OnDeadLetterRecived. It is null until a handler is added and is
        /// written only through the CompareExchange loops below.
        /// </summary>
        private DeadLetterRecivedEventHandler OnDeadLetterRecivedEvent;

        #endregion

        #region Constructors
        public DeadLetterQueueMonitor()
        {
        }

        #endregion

        #region Statics
        private static readonly Logger logger = LogManager.GetLogger(nameof(DeadLetterQueueMonitor));
        #endregion 

        /// <summary>
        /// Returns at once. Queue is assigned on the background task, so it stays null until that
        /// task has run.
        /// </summary>
        public void Initialize()
        {
            Task.Factory.StartNew(() =>
            {
                Queue = QueueHelper.GetTransactionalDeadLetterQueue();
                ListenQueue();
            }, TaskCreationOptions.LongRunning);
        }

        public void ListenQueue()
        {
            int failCount = 0;
            // Stops after 1000 counted failures. With a 5-second pause per failure, that is at
            // least 5000 seconds, about 83 minutes, of errors before listening ends.
            while (failCount < 1000 && !shouldStop)
            {
                try
                {

                    // Blocks for up to 10 seconds and removes the message it returns. An empty
                    // queue ends in an IOTimeout exception rather than a null result.
                    Message msg = Queue.Receive(new TimeSpan(0, 0, 10));

                    if (msg != null)
                    {
                        List<HeaderInfo> receivedHeaders = QueueHelper.ExtractHeaders(msg);
                        string serializedMessage = QueueHelper.GetSerializedStringFromStream(msg.BodyStream);
                        logger.Info("Dead Message Recived, Header: {0}", string.Join(", ", receivedHeaders.Select(p => String.Format("{0}:{1}", p.Key, p.Value))));

                        // Copied to a local so that a handler removed on another thread between
                        // the null check and the call cannot leave a null delegate to invoke.
                        DeadLetterRecivedEventHandler del = OnDeadLetterRecivedEvent;
                        if (del != null)
                            del(this, new DeadLetterRecivedEventArgs()
                            {
                                HeaderMesssage = receivedHeaders,
                                SerializedJsonMessage = serializedMessage
                            });
                    }
                }
                catch (MessageQueueException ex)
                {
                    // A timeout only means no message arrived within 10 seconds, so it is neither
                    // logged nor counted as a failure.
                    if (ex.MessageQueueErrorCode != MessageQueueErrorCode.IOTimeout)
                    {
                        logger.Error("MQ Queue Exception {0}", ex);
                        Thread.Sleep(5*1000);
                        failCount++;
                    }
                }
                catch (Exception ex)
                {
                    logger.Error(string.Format("other Exception {0}", ex));
                    Thread.Sleep(5 * 1000);
                    failCount++;
                }
            }
        }

        /// <summary>
        /// Notifies that a message has been dead lettered
        /// </summary>
        public event DeadLetterRecivedEventHandler OnDeadLetterRecived
        {
            add
            {
                // Reads the field, combines, then swaps only if the field still holds what was
                // read. If another thread changed it in the meantime, CompareExchange returns the
                // newer value and the loop retries with it.
                DeadLetterRecivedEventHandler handler = OnDeadLetterRecivedEvent;
                DeadLetterRecivedEventHandler original;
                do
                {
                    original = handler;
                    DeadLetterRecivedEventHandler combined = (DeadLetterRecivedEventHandler)Delegate.Combine(original, value);
                    handler = System.Threading.Interlocked.CompareExchange<DeadLetterRecivedEventHandler>(ref OnDeadLetterRecivedEvent, combined, original);
                } while (handler != original);
            }
            remove
            {
                DeadLetterRecivedEventHandler handler = OnDeadLetterRecivedEvent;
                DeadLetterRecivedEventHandler original;
                do
                {
                    original = handler;
                    // Delegate.Remove returns null when the last handler is removed, which leaves
                    // the event with no subscribers.
                    DeadLetterRecivedEventHandler remaining = (DeadLetterRecivedEventHandler)Delegate.Remove(original, value);
                    handler = System.Threading.Interlocked.CompareExchange<DeadLetterRecivedEventHandler>(ref OnDeadLetterRecivedEvent, remaining, original);
                } while (handler != original);
            }
        }

        public void Dispose()
        {
            if (Queue != null)
                Queue.Dispose();
            shouldStop = true;
        }
    }
}
