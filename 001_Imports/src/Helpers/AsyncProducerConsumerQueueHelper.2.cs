using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Nito.AsyncEx;

namespace Imports.Helpers
{
    /// <summary>
    /// Starts a fixed pool of workers that drain a producer/consumer queue.
    /// </summary>
    public static class AsyncProducerConsumerQueueHelper
    {
        /// <summary>
        /// Each worker loops until the queue is completed and empty, so the caller must call
        /// CompleteAdding or the returned tasks never finish. An exception from consumerFunc ends
        /// that worker, and its remaining share is left to the others.
        /// </summary>
        public static IList<Task> CreateConsumers<T>(AsyncProducerConsumerQueue<T> q, Func<T, Task> consumerFunc, int numberOfConsumers)
        {
            var consumers = new List<Task>();
            for (var i = 0; i < numberOfConsumers; i++)
            {
                consumers.Add(Task.Run(async () =>
                {
                    while (await q.OutputAvailableAsync().ConfigureAwait(false))
                    {
                        var model = await q.DequeueAsync().ConfigureAwait(false);
                        await consumerFunc(model).ConfigureAwait(false);
                    }
                }));
            }
            return consumers;
        }
    }
}
