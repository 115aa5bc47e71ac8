using System.Threading.Tasks;

namespace Imports.Behaviors;

/// <summary>
///     Handles files dropped onto an element using <see cref="DragAndDropBehavior" />.
/// </summary>
public interface IDragDropHandler
{
  /// <summary>
  ///     Processes the dropped file.
  /// </summary>
  /// <param name="droppedFile">Path of the dropped file.</param>
  Task HandleDropAsync(string droppedFile);

  /// <summary>
  ///     Determines whether files may currently be dragged into the app.
  /// </summary>
  Task<bool> CanDragFilesIntoApp();
}
