/*
 * Creates schedule resources in a project through the API and writes the resulting ids, or errors,
 * back onto the import models. UploadScheduleResourcesAsync gathers every distinct resource name
 * that valid models still lack an id for and seeds each with a null response in a concurrent
 * dictionary. It then has eight consumers upload the names in parallel, each filling in its own
 * entry. UpdateModelsWithResources then takes that dictionary. It copies successful ids into each
 * model's ResourceIds and marks a model with a missing or failed resource, plus the subtrees of
 * its parentless children, as errored.
 */
using Imports.Properties;
using Nito.AsyncEx;
using Veldalin.Api;
using Veldalin.Api.Exceptions;
using Veldalin.Api.Models;
using Veldalin.Api.Wrappers;
using Veldalin.Imports.Models;
using Veldalin.Imports.Models.ErrorMessages;
using Veldalin.Imports.Utilities;
using Veldalin.Utilities.Extensions;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ErrorMessage = Veldalin.Imports.Models.ErrorMessages.ErrorMessage;

namespace Imports.Helpers
{
    public class ScheduleResourceUploadHelper : IScheduleResourceUploadHelper
    {
        /// <summary>
        /// Consumer count handed to the queue helper, which sets how many names are uploaded in
        /// parallel.
        /// </summary>
        private const int _NUMBER_OF_CONSUMERS = 8;

        private readonly IVeldalinClient _veldalinClient;

        public ScheduleResourceUploadHelper(IVeldalinClient veldalinClient)
        {
            _veldalinClient = veldalinClient;
        }

        public async Task<IDictionary<string, IVeldalinResponse<ScheduleResource>>> UploadScheduleResourcesAsync(IEnumerable<ImportScheduleModel> importModels, long projectId)
        {
            var listOfResources = _GetListOfResources(importModels);
            // _CreateProcessingTasks is awaited first to enqueue every name and obtain the
            // consumer tasks, and WhenAll then waits for every consumer to end. By that point the
            // dictionary has been filled in place; a name whose upload threw a non-Veldalin
            // exception keeps its null value.
            await Task.WhenAll(await _CreateProcessingTasks(projectId, listOfResources)).ConfigureAwait(false);

            return listOfResources;
        }

        /// <summary>
        /// Updates the import models with the resources, or marks them as failed if there is a failure
        /// </summary>
        /// <param name="importModels">All of the import models</param>
        /// <param name="resourcesDictionary">The dictionary of resources that were uploaded</param>
        public void UpdateModelsWithResources(IEnumerable<ImportScheduleModel> importModels, IDictionary<string, IVeldalinResponse<ScheduleResource>> resourcesDictionary)
        {
            // Every model is checked, valid or not, and only names not yet in its ResourceIds are
            // looked up.
            foreach (var task in importModels)
            {
                foreach (var res in CharacterFixer.SplitField(task.Resources, ',').Where(res => !task.ResourceIds.ContainsKey(res)))
                {
                    // Default message, kept when the name was never queued or its failed response
                    // carries no message text.
                    var errorMessage = Imports.Properties.Resources.ErrorMessageResourceNotCreated;

                    // Since the resource was not correctly added in the id dictionary, one of the uploads failed
                    if (resourcesDictionary.ContainsKey(res))
                    {
                        var response = resourcesDictionary[res];

                        // A response counts as success only when it is marked successful and
                        // carries a positive id; a null entry means the upload threw a
                        // non-Veldalin exception or never ran.
                        if (response?.IsSuccessful == true && response.ResponseObject?.Id > 0)
                        {
                            // Success: the created id is stored and the loop moves on to this
                            // model's next resource name.
                            task.ResourceIds.AddIfValueNotNull(res, response.ResponseObject.Id);
                            continue;
                        }

                        if (!string.IsNullOrWhiteSpace(response?.Error?.Message))
                        {
                            errorMessage = response.Error.Message;
                        }
                    }

                    // Tag the task as failed, as well as all its children
                    var scheduleResourceError = new UploadErrorMessage("Resource", string.Join(" | ", new[] { errorMessage }));
                    // parentError goes to children whose ParentId is unset and, through
                    // _MarkErroredAndChildren, to all of their descendants.
                    var parentError = new UploadErrorMessage(string.Empty, Imports.Properties.Resources.ErrorMessageParentScheduleTaskInvalid);

                    _MarkAsError(scheduleResourceError, task);

                    foreach (var child in task.Children)
                    {
                        // Children that already have a ParentId are left untouched.
                        if (!child.ParentId.HasValue)
                        {
                            _MarkErroredAndChildren(parentError, child);
                        }
                    }

                    // The model is finished after its first failed resource, so one call gives it
                    // at most one resource error even if several names failed.
                    break;
                }
            }
        }

        /// <summary>
        /// Creates the schedule resource uploading and the producer consumer queue. Mutates resourceDictionary
        /// </summary>
        /// <param name="projectId">Project Id</param>
        /// <param name="resourceDictionary">The conncurrent dictionary of created resources</param>
        /// <returns>The consumer tasks</returns>
        private async Task<IList<Task>> _CreateProcessingTasks(long projectId, ConcurrentDictionary<string, IVeldalinResponse<ScheduleResource>> resourceDictionary)
        {
            var queue = new AsyncProducerConsumerQueue<string>();
            var tasks = AsyncProducerConsumerQueueHelper.CreateConsumers(
                queue,
                scheduleResource => _UploadScheduleResourcesAsync(scheduleResource, projectId, resourceDictionary),
                _NUMBER_OF_CONSUMERS);

            // Only the keys are queued; each consumer writes its result back under the same key.
            foreach (var resource in resourceDictionary.Keys)
            {
                await queue.EnqueueAsync(resource).ConfigureAwait(false);
            }

            // Marks the queue as finished so that consumers dequeuing from an empty queue stop
            // waiting; without it the caller's WhenAll would not complete.
            queue.CompleteAdding();

            return tasks;
        }

        /// <summary>
        /// Runs once per queued name. TryUpdate with a comparison value of null replaces only the
        /// seeded null. A VeldalinException becomes an error response carrying the server's
        /// message, while any other exception is only reported and the entry stays null.
        /// </summary>
        private async Task _UploadScheduleResourcesAsync(string resource, long projectId, ConcurrentDictionary<string, IVeldalinResponse<ScheduleResource>> resourceDictionary)
        {
            try
            {
                var response = await _veldalinClient.ScheduleResources.CreateScheduleResourceAsync(projectId, _CreateScheduleResourceBody(resource)).ConfigureAwait(false);
                resourceDictionary.TryUpdate(resource, response, null);
            }
            catch (VeldalinException pex)
            {
                resourceDictionary.TryUpdate(resource, _CreateVeldalinResponseShim(pex), null);
                BugsnagHelper.Error(pex);
            }
            catch (Exception ex)
            {
                BugsnagHelper.Error(ex);
            }
        }

        #region Private Static

        private static ScheduleResourceBody _CreateScheduleResourceBody(string resource)
        {
            return new ScheduleResourceBody()
            {
                Name = resource
            };
        }

        /// <summary>
        /// Builds the key set from valid models only and skips names a model already has an id for.
        /// The Where filter runs lazily inside the loop, so a name added earlier, even from the
        /// same field, is skipped. Example: if the fields split into A,B and B,C, the keys are A, B
        /// and C, each mapped to null.
        /// </summary>
        private static ConcurrentDictionary<string, IVeldalinResponse<ScheduleResource>> _GetListOfResources(IEnumerable<ImportScheduleModel> scheduleTasks)
        {
            var listOfResources = new ConcurrentDictionary<string, IVeldalinResponse<ScheduleResource>>();

            foreach (var task in scheduleTasks.Where(st => st.IsValid))
            {
                foreach (var res in CharacterFixer.SplitField(task.Resources, ',').Where(res => !listOfResources.ContainsKey(res) && !task.ResourceIds.ContainsKey(res)))
                {
                    // Both factories yield null, which stands for "not uploaded yet" until a
                    // consumer replaces it.
                    listOfResources.AddOrUpdate(res, _ => null, (_, __) => null);
                }
            }

            return listOfResources;
        }

        /// <summary>
        /// Adds the message only when none with the same text exists, so a model reached from
        /// several paths does not collect duplicates.
        /// </summary>
        private static void _MarkAsError(UploadErrorMessage uploadErrorMessage, ImportScheduleModel model)
        {
            model.IsSuccessfulResponse = false;
            if (model.ErrorMessages.All(em => em.Message != uploadErrorMessage.Message))
            {
                model.ErrorMessages.Add(uploadErrorMessage);
            }
        }

        /// <summary>
        /// Recurses through Children, giving the model and every descendant the same message.
        /// </summary>
        private static void _MarkErroredAndChildren(UploadErrorMessage uploadErrorMessage, ImportScheduleModel model)
        {
            _MarkAsError(uploadErrorMessage, model);

            foreach (var child in model.Children)
            {
                _MarkErroredAndChildren(uploadErrorMessage, child);
            }
        }

        /// <summary>
        /// Wraps the exception's message and status code in an error response so
        /// UpdateModelsWithResources can show the server's message. If building it throws, the
        /// error is reported and null is returned, which leaves the dictionary entry at null.
        /// </summary>
        private static VeldalinResponse<ScheduleResource> _CreateVeldalinResponseShim(VeldalinException ex)
        {
            try
            {
                return new VeldalinResponse<ScheduleResource>
                {
                    Error = new Error
                    {
                        Message = ex.Message
                    },
                    StatusCode = ex.StatusCode,
                    Status = default(ResponseStatus)
                };
            }
            catch (Exception ex2)
            {
                BugsnagHelper.Error(ex2);
            }

            return null;
        }
        #endregion Private Static
    }
}
