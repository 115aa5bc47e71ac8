/*
 * Extension methods that drain one AsyncProducerConsumerQueue with background tasks.
 * CreateConsumers starts consumerCount copies of CreateConsumer on the same queue, so the items
 * are shared out and each item reaches exactly one worker.
 */
using Nito.AsyncEx;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Imports.Helpers
{
    /// <summary>
    /// Starts a fixed pool of workers that drain a producer/consumer queue.
    /// </summary>
    public static class AsyncProducerConsumerQueueHelper
    {
        /// <summary>
        /// Each worker loops until the queue is completed and empty, so the caller must call
        /// CompleteAdding or the returned tasks never finish. An exception from consumerFunc is
        /// reported and that worker goes on with the next item.
        /// </summary>
        public static IList<Task> CreateConsumers<T>(this AsyncProducerConsumerQueue<T> queue, Func<T, Task> consumerFunc, int consumerCount)
        {
            // ToList starts every worker now, because a lazy Select would start none until
            // enumerated. A count of zero returns an empty list and leaves the queue undrained,
            // and a negative count makes Enumerable.Range throw.
            return Enumerable.Range(0, consumerCount).Select(_ => CreateConsumer(queue, consumerFunc)).ToList();
        }

        public static Task CreateConsumer<T>(this AsyncProducerConsumerQueue<T> queue, Func<T, Task> consumerFunc)
        {
            return Task.Run(async () =>
            {
                // GetConsumingEnumerable waits synchronously for items, so Task.Run keeps that
                // blocking wait on a pool thread and off the caller's.
                foreach (var item in queue.GetConsumingEnumerable())
                {
                    try
                    {
                        await consumerFunc(item);
                    }
                    catch (Exception ex)
                    {
                        BugsnagHelper.Error(ex);
                    }
                }
            });
        }
    }
}
