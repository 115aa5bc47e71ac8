/*
 * Uploads flat custom segment rows to a company or to a project through the Veldalin API and
 * reports how many succeeded. Each public method keeps rows that have a Code or Description and
 * are IsValid, and converts them to request bodies. It feeds the bodies into an async queue that
 * several consumer tasks drain concurrently. Each consumer posts one body, marks the matching row
 * successful or records an error, and advances the shared progress under a lock. The results are
 * logged, reported to analytics and returned as a SyncResult.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Imports.Helpers;
using Imports.Models;
using Imports.Models.Converters;
using Imports.Utilities;
using Nito.AsyncEx;
using Veldalin.Api;
using Veldalin.Api.Exceptions;
using Veldalin.Api.Models.Segments;
using Veldalin.Imports.Models;
using Veldalin.Imports.Models.ErrorMessages;
using Serilog;
using Veldalin.Utilities.Analytics;

namespace Imports.Services.Uploaders
{
  public class CustomSegmentsFlatUploadService : UploadService<ImportSegmentItemFlatModel>
  {
    public CustomSegmentsFlatUploadService(IApplicationState applicationState, IToolService toolService,
      IVeldalinClient veldalinClient, IDispatcher dispatcher) : base(applicationState, toolService, veldalinClient,
      dispatcher)
    {
    }

    /// <summary>
    /// Awaits every company upload before counting. For example, with 5 rows where 1 fails, it
    /// returns 4 successes and that 1 row in the error list.
    /// </summary>
    public async Task<SyncResult<ImportSegmentItemFlatModel>> UploadCompanyImportAsync(long segmentId,
      IList<ImportSegmentItemFlatModel> importModels, long companyId, ProgressPayload progressPayload = null)
    {
      // Shared by all consumer tasks. The catch block below uses it, so any errors gathered before
      // an exception still appear in the result.
      var importModelsWithErrors = new List<ImportSegmentItemFlatModel>();

      try
      {
        // Rows with neither a Code nor a Description are skipped even when IsValid is true.
        var validImportSegmentItemList = importModels.Where(flatSegment =>
            (!string.IsNullOrWhiteSpace(flatSegment.Code) || !string.IsNullOrWhiteSpace(flatSegment.Description)) &&
            flatSegment.IsValid)
          .ToList();

        if (!validImportSegmentItemList.Any())
        {
          Log.Information(
            $"{nameof(CustomSegmentsFlatUploadService)}.{nameof(UploadCompanyImportAsync)}: there weren't any flat segments to be processed.");
          // Returns an empty result when nothing qualifies, so no queue or consumers are created.
          return new SyncResult<ImportSegmentItemFlatModel>();
        }

        var bodyArray = validImportSegmentItemList.Select(CustomSegmentFlatConverter.ConvertToSegmentItemBody)
          .ToList();

        // The inner await finishes once every body is enqueued and adding is completed. WhenAll
        // then waits for the consumers to drain the queue.
        await Task.WhenAll(await _CreateProcessingTasksByCompany(segmentId, validImportSegmentItemList, companyId,
            progressPayload,
            importModelsWithErrors, bodyArray))
          .ConfigureAwait(false);

        Log.Information(
          $"{nameof(CustomSegmentsFlatUploadService)}.{nameof(UploadCompanyImportAsync)}: Number of errors:{importModelsWithErrors.Count}, Number of valid import flat segments models:{importModels.Count}");
        _ReportUploadAnalytics(AnalyticsEvents.ImportsEvents.COMPANY_FLAT_SEGMENT_UPLOAD, importModels.Count,
          importModels.Count - importModelsWithErrors.Count, importModelsWithErrors.Count);
        // The success count is the total input minus rows marked in error. It is the same figure
        // sent to analytics above.
        return new SyncResult<ImportSegmentItemFlatModel>(importModels.Count - importModelsWithErrors.Count,
          importModelsWithErrors);
      }
      catch (Exception exception)
      {
        BugsnagHelper.Error(exception);
        // Any unexpected failure is reported, and the caller still receives the errors gathered so
        // far rather than an exception.
        return new SyncResult<ImportSegmentItemFlatModel>(importModels.Count - importModelsWithErrors.Count,
          importModelsWithErrors);
      }
    }

    /// <summary>
    /// Project counterpart of UploadCompanyImportAsync. It uses the same filtering, queueing and
    /// counting, but posts to the project endpoint with projectId; companyId is not used here.
    /// </summary>
    public async Task<SyncResult<ImportSegmentItemFlatModel>> UploadProjectImportAsync(long segmentId,
      IList<ImportSegmentItemFlatModel> importModels, long companyId, long projectId,
      ProgressPayload progressPayload = null)
    {
      var importModelsWithErrors = new List<ImportSegmentItemFlatModel>();

      try
      {
        var validImportSegmentItemList = importModels.Where(flatSegment =>
            (!string.IsNullOrWhiteSpace(flatSegment.Code) || !string.IsNullOrWhiteSpace(flatSegment.Description)) &&
            flatSegment.IsValid)
          .ToList();
        if (!validImportSegmentItemList.Any())
        {
          Log.Information(
            $"{nameof(CustomSegmentsFlatUploadService)}.{nameof(UploadProjectImportAsync)}: there weren't any flat segments to be processed.");
          return new SyncResult<ImportSegmentItemFlatModel>();
        }

        var bodyArray = validImportSegmentItemList.Select(CustomSegmentFlatConverter.ConvertToSegmentItemBody)
          .ToList();

        await Task.WhenAll(await _CreateProcessingTasksByProject(segmentId, validImportSegmentItemList, projectId,
            progressPayload,
            importModelsWithErrors, bodyArray))
          .ConfigureAwait(false);

        Log.Information(
          $"{nameof(CustomSegmentsFlatUploadService)}.{nameof(UploadProjectImportAsync)}: Number of errors:{importModelsWithErrors.Count}, Number of valid import flat segments models:{importModels.Count}");
        _ReportUploadAnalytics(AnalyticsEvents.ImportsEvents.PROJECT_FLAT_SEGMENT_UPLOAD, importModels.Count,
          importModels.Count - importModelsWithErrors.Count, importModelsWithErrors.Count);
        return new SyncResult<ImportSegmentItemFlatModel>(importModels.Count - importModelsWithErrors.Count,
          importModelsWithErrors);
      }
      catch (Exception exception)
      {
        BugsnagHelper.Error(exception);
        return new SyncResult<ImportSegmentItemFlatModel>(importModels.Count - importModelsWithErrors.Count,
          importModelsWithErrors);
      }
    }

    /// <summary>
    /// Consumer callback for one company body. It always finishes without throwing, because every
    /// path ends in a catch and the finally step advances progress.
    /// </summary>
    private async Task _UploadCompanyFlatSegmentsAsync(long segmentId, SegmentItemBody segmentItemBody,
      IList<ImportSegmentItemFlatModel> importSegmentItemFlatModels,
      IList<ImportSegmentItemFlatModel> importModelsWithErrors, long companyId,
      AsyncProducerConsumerQueue<SegmentItemBody> queue, ProgressPayload progressPayload,
      AsyncLock progressPayloadLock)
    {
      try
      {
        var response = await _veldalinClient.SegmentItems
          .CreateCompanySegmentItemAsync(companyId, segmentId, segmentItemBody)
          .ConfigureAwait(false);

        var fullResponseObject = response.ResponseObject;

        // A response can carry an Errors collection and still come back without an exception. That
        // case is treated as a failure.
        if (fullResponseObject.Errors?.Any() == true)
        {
          var errors = new List<string>();

          foreach (var error in fullResponseObject.Errors)
          {
            // Each error's Code parts are joined with " | " into a single message for the Code
            // column.
            var codeErrorMessage = new UploadErrorMessage("Code", string.Join(" | ", error.Code));

            // The row is found by matching Code against the body's Code, so the response is tied
            // to the one row with that code.
            _MarkAsError(
              importModelsWithErrors,
              codeErrorMessage,
              importSegmentItemFlatModels.Where(s => s.Code == segmentItemBody.Code).SingleOrDefault());
            errors.Add(codeErrorMessage?.DisplayMessage);
          }

          // The collected messages are thrown as a single WebException. The catch below then marks
          // the row again with the combined text.
          throw new WebException(string.Join("; ", errors));
        }

        // A retry on UploadPage sends again only the rows not marked successful.
        importSegmentItemFlatModels.Where(s => s.Code == segmentItemBody.Code).SingleOrDefault().IsSuccessfulResponse = true;
      }
      catch (WebException webException)
      {
        BugsnagHelper.Error(webException);
        _MarkAsError(importModelsWithErrors, new UploadErrorMessage("Code", webException.Message),
          importSegmentItemFlatModels.Where(s => s.Code == segmentItemBody.Code).SingleOrDefault());
      }
      catch (VeldalinException veldalinException)
      {
        // API-level failures are recorded on the row with the exception message.
        BugsnagHelper.Error(veldalinException);
        _MarkAsError(importModelsWithErrors, new UploadErrorMessage("Code", veldalinException.Message),
          importSegmentItemFlatModels.Where(s => s.Code == segmentItemBody.Code).SingleOrDefault());
      }
      catch (Exception exception)
      {
        BugsnagHelper.Error(exception);
        _MarkAsError(importModelsWithErrors, new UploadErrorMessage("Code", exception.Message),
          importSegmentItemFlatModels.Where(s => s.Code == segmentItemBody.Code).SingleOrDefault());
      }
      finally
      {
        // The lock serializes progress updates across consumers. Each update runs through the
        // dispatcher.
        using (await progressPayloadLock.LockAsync())
        {
          // Adds 1 per processed body, or TotalProgress when that is below 1. For example,
          // TotalProgress 50 adds 1 and TotalProgress 0.5 adds 0.5.
          await _dispatcher.InvokeAsync(() =>
            progressPayload.CurrentProgress +=
              Math.Min(1d, progressPayload.TotalProgress));
        }
      }
    }

    /// <summary>
    /// Starts _NUMBER_OF_CONSUMERS project consumers on a new queue, then enqueues every body. It
    /// returns the consumer tasks for the caller to await.
    /// </summary>
    private async Task<IList<Task>> _CreateProcessingTasksByProject(long segmentId,
      IList<ImportSegmentItemFlatModel> importModels, long projectId, ProgressPayload progressPayload,
      IList<ImportSegmentItemFlatModel> importModelsWithErrors, IList<SegmentItemBody> bodyArray)
    {
      // A new lock per import, so only consumers of this run contend for progress updates.
      var progressLock = new AsyncLock();

      var queue = new AsyncProducerConsumerQueue<SegmentItemBody>();
      // Consumers are created before any item is enqueued. This lets uploads begin while the
      // remaining bodies are still being added.
      var tasks = AsyncProducerConsumerQueueHelper.CreateConsumers(queue,
        segmentBody => _UploadProjectFlatSegmentsAsync(segmentId, segmentBody, importModels, importModelsWithErrors,
          projectId, queue, progressPayload, progressLock), _NUMBER_OF_CONSUMERS);

      foreach (var segmentBody in bodyArray)
      {
        await queue.EnqueueAsync(segmentBody).ConfigureAwait(false);
      }

      // Marks the Nito queue as complete. Once it is drained, consumers see no further items and
      // can finish; without this, WhenAll would keep waiting.
      queue.CompleteAdding();
      return tasks;
    }

    /// <summary>
    /// Company counterpart of _CreateProcessingTasksByProject. It uses the same queue setup and
    /// order, but each consumer calls _UploadCompanyFlatSegmentsAsync with companyId.
    /// </summary>
    private async Task<IList<Task>> _CreateProcessingTasksByCompany(long segmentId,
      IList<ImportSegmentItemFlatModel> importModels, long companyId, ProgressPayload progressPayload,
      IList<ImportSegmentItemFlatModel> importModelsWithErrors, IList<SegmentItemBody> bodyArray)
    {
      var progressLock = new AsyncLock();

      var queue = new AsyncProducerConsumerQueue<SegmentItemBody>();
      var tasks = AsyncProducerConsumerQueueHelper.CreateConsumers(queue,
        segmentBody => _UploadCompanyFlatSegmentsAsync(segmentId, segmentBody, importModels, importModelsWithErrors,
          companyId, queue, progressPayload, progressLock), _NUMBER_OF_CONSUMERS);

      foreach (var segmentBody in bodyArray)
      {
        await queue.EnqueueAsync(segmentBody).ConfigureAwait(false);
      }

      // Must follow the final enqueue; adding to the queue after completion is not allowed.
      queue.CompleteAdding();
      return tasks;
    }

    /// <summary>
    /// Consumer callback for one project body. It follows the same steps as the company version,
    /// but calls CreateProjectSegmentItemAsync with projectId.
    /// </summary>
    private async Task _UploadProjectFlatSegmentsAsync(long segmentId, SegmentItemBody segmentItemBody,
      IList<ImportSegmentItemFlatModel> importFlatSegmentsModels,
      IList<ImportSegmentItemFlatModel> importModelsWithErrors, long projectId,
      AsyncProducerConsumerQueue<SegmentItemBody> queue, ProgressPayload progressPayload,
      AsyncLock progressPayloadLock)
    {
      try
      {
        var response = await _veldalinClient.SegmentItems
          .CreateProjectSegmentItemAsync(projectId, segmentId, segmentItemBody)
          .ConfigureAwait(false);

        var fullResponseObject = response.ResponseObject;

        if (fullResponseObject.Errors?.Any() == true)
        {
          var errors = new List<string>();

          foreach (var error in fullResponseObject.Errors)
          {
            // The message is built per error from that error's Code parts.
            var codeErrorMessage = new UploadErrorMessage("Code", string.Join(" | ", error.Code));

            _MarkAsError(
              importModelsWithErrors,
              codeErrorMessage,
              importFlatSegmentsModels.Where(s => s.Code == segmentItemBody.Code).SingleOrDefault());
            errors.Add(codeErrorMessage?.DisplayMessage);
          }

          // The combined messages are thrown here. The WebException catch below only reports them,
          // so the row keeps the per-error marks made in this loop.
          throw new WebException(string.Join("; ", errors));
        }

        // Marks the row successful only when the response has no errors.
        importFlatSegmentsModels.Where(s => s.Code == segmentItemBody.Code).SingleOrDefault().IsSuccessfulResponse = true;
      }
      catch (WebException webException)
      {
        BugsnagHelper.Error(webException);
      }
      catch (Exception exception)
      {
        BugsnagHelper.Error(exception);
        // Any other exception is reported and recorded on the row whose Code matches this body.
        _MarkAsError(importModelsWithErrors, new UploadErrorMessage("Code", exception.Message),
          importFlatSegmentsModels.Where(x => x.Code == segmentItemBody.Code).SingleOrDefault());
      }
      finally
      {
        using (await progressPayloadLock.LockAsync())
        {
          // Same progress step as the company path, done under the shared lock through the
          // dispatcher.
          await _dispatcher.InvokeAsync(() =>
            progressPayload.CurrentProgress +=
              Math.Min(1d, progressPayload.TotalProgress));
        }
      }
    }
  }
}
