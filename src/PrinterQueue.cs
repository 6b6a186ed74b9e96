using System.Collections.Generic;
using System.Timers;

namespace com.dorbeza.meposconnect
{

    /// <summary>
    /// Static queues shared by every instance: receipts and callbacks are enqueued and dequeued
    /// together under LOCK, so their positions stay paired.
    /// </summary>
    public class PrinterQueue
    {
        private const int DELAY_PERIOD = 200;

        private static Queue<MePOSReceipt> QUEUE = new Queue<MePOSReceipt>();
        private static Queue<MePOSPrinterCallback> CALLBACK_QUEUE = new Queue<MePOSPrinterCallback>();
        private static Timer QUEUE_TIMER;
        private static readonly object LOCK = new object();
        private MePOSPrinterController mePOSPrinterController;

        /// <summary>
        /// Public and static so the controller can set it; one flag covers every printer queue in
        /// the process.
        /// </summary>
        public static bool IS_PRINTING = false;
        private static int numberOfRetries = 0;
        /// <summary>
        /// At 200 ms per tick, 30 retries gives up after about six seconds of busy or empty ticks.
        /// </summary>
        private static int MAX_NUM_RETRIES = 30;

        public PrinterQueue(MePOSPrinterController controller)
        {
            this.mePOSPrinterController = controller;
        }

        public int addToQueue(MePOSReceipt receipt)
        {
            return addToQueue(receipt, null);
        }

        public int addToQueue(MePOSReceipt receipt, MePOSPrinterCallback callback)
        {
            int retVal = 1;

            try
            {
                lock (LOCK)
                {
                    QUEUE.Enqueue(receipt);
                    // A stub callback keeps the callback queue the same length as the receipt queue.
                    CALLBACK_QUEUE.Enqueue(callback != null ? callback : new StubPrinterCallback());

                    // A timer that is pending or running goes on to this receipt, so that only one
                    // tick runs at a time.
                    if (QUEUE_TIMER == null)
                    {
                        scheduleTimer();
                    }
                }

                retVal = 0;
            }
            catch (System.Exception)
            {
                retVal = 1;
            }

            return retVal;
        }

        public void TimerCallback(object source, ElapsedEventArgs e)
        {
            MePOSPrinterCallback cb = null;
            try
            {
                // Blocks the timer thread on the async busy check and print, so one tick handles a
                // whole job.
                if (QUEUE.Count > 0 && !IS_PRINTING && !mePOSPrinterController.isPrinterBusy().Result)
                {
                    MePOSReceipt r;
                    lock (LOCK)
                    {
                        r = QUEUE.Dequeue();
                        cb = CALLBACK_QUEUE.Dequeue();
                    }

                    mePOSPrinterController.print(r, cb).Wait();
                    numberOfRetries = 0;
                }
                else
                {
                    ++numberOfRetries;
                    // After too many failed ticks, the first receipt is dropped and its callback
                    // receives an error.
                    if (numberOfRetries > MAX_NUM_RETRIES)
                    {
                        sendPrinterError();
                    }
                }
            }
            catch (System.Exception)
            {
                // A failed print notifies the callback of its own receipt; any other exception
                // drops the first queued receipt and notifies its callback.
                if (cb != null)
                {
                    mePOSPrinterController.notifyPrinterError(cb, new MePOSException("Printer is not responding."));
                }
                else
                {
                    sendPrinterError();
                }
            }
            // Runs after either branch, so the timer keeps going while receipts remain and stops
            // once the queue is empty. Only here, under LOCK, does a tick replace or drop the
            // timer, so addToQueue never sees it missing while a tick runs, and starts no second
            // one.
            lock (LOCK)
            {
                if (QUEUE.Count > 0)
                {
                    scheduleTimer();
                }
                else
                {
                    disposeTimer();
                }
            }
        }

        private void disposeTimer()
        {
            if (QUEUE_TIMER != null)
            {
                QUEUE_TIMER.Dispose();
                QUEUE_TIMER = null;
            }
        }

        /// <summary>
        /// Disposing first makes sure only one one-shot timer is ever pending.
        /// </summary>
        private void scheduleTimer()
        {
            disposeTimer();
            if (QUEUE_TIMER == null)
            {
                QUEUE_TIMER = new Timer(DELAY_PERIOD);
                QUEUE_TIMER.Elapsed += new ElapsedEventHandler(TimerCallback);
                // One-shot: each tick decides whether to schedule the next.
                QUEUE_TIMER.AutoReset = false;
                QUEUE_TIMER.Start();
            }
        }

        private void sendPrinterError()
        {
            numberOfRetries = 0;

            lock (LOCK)
            {
                if (QUEUE.Count > 0)
                {
                    QUEUE.Dequeue();
                    mePOSPrinterController.notifyPrinterError(
                            CALLBACK_QUEUE.Dequeue(),
                            new MePOSException("Printer is not responding.")
                            );
                }
            }
        }
    }
}
