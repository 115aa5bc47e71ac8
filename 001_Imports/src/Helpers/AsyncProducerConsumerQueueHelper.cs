using Nito.AsyncEx;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Imports.Helpers
{
    public static class AsyncProducerConsumerQueueHelper
    {
        public static IList<Task> CreateConsumers<T>(this AsyncProducerConsumerQueue<T> queue, Func<T, Task> consumerFunc, int consumerCount)
        {
            return Enumerable.Range(0, consumerCount).Select(_ => CreateConsumer(queue, consumerFunc)).ToList();
        }

        public static Task CreateConsumer<T>(this AsyncProducerConsumerQueue<T> queue, Func<T, Task> consumerFunc)
        {
            return Task.Run(async () =>
            {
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
