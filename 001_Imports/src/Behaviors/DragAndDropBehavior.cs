using System;
using System.Windows;
using Bugsnag;
using Imports.Helpers;

namespace Imports.Behaviors;

/// <summary>
///     Attached property used for implementing drag and drop behavior.
/// </summary>
public static class DragAndDropBehavior
{
  /// <summary>
  ///     Using a DependencyProperty as the backing store for DragDropHandler. This enables animation, styling, binding, etc.
  /// </summary>
  public static DependencyProperty DragDropHandlerProperty { get; } = DependencyProperty.RegisterAttached(
    "DragDropHandler",
    typeof(IDragDropHandler),
    typeof(DragAndDropBehavior),
    new PropertyMetadata(default(IDragDropHandler), DragDropHandlerCallback)
  );

  /// <summary>
  ///     Sets up the event handlers on the UIElement bound to the property.
  /// </summary>
  /// <param name="dependencyObject">The bound DependencyObject.</param>
  /// <param name="e">EventArgs defining the changes to the DependencyProperty.</param>
  private static void DragDropHandlerCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
  {
    // The attached property is only expected on UIElements; a DependencyObject that is not a
    // UIElement throws an InvalidCastException here.
    var uiElement = (UIElement)dependencyObject;

    // Removing the handlers before adding them means a change of handler value never subscribes
    // the same static handler twice, so one drop never runs HandleDropAsync more than once.
    uiElement.DragOver -= _UiElementOnDragOver;
    uiElement.Drop -= _UiElementOnDrop;

    // The handlers are static and look up the current IDragDropHandler on each event, so a later
    // value takes effect without subscribing again.
    uiElement.DragOver += _UiElementOnDragOver;
    uiElement.Drop += _UiElementOnDrop;
  }

  /// <summary>
  ///     Gets the drag drop handler.
  /// </summary>
  /// <param name="d">The d.</param>
  /// <returns>IDragDropHandler.</returns>
  public static IDragDropHandler GetDragDropHandler(DependencyObject d) =>
    (IDragDropHandler)d.GetValue(DragDropHandlerProperty);

  /// <summary>
  ///     Sets the drag drop handler.
  /// </summary>
  /// <param name="d">The d.</param>
  /// <param name="value">The drag drop handler.</param>
  public static void SetDragDropHandler(DependencyObject d, IDragDropHandler value)
  {
    d.SetValue(DragDropHandlerProperty, value);
  }

  /// <summary>
  ///     Runs during the DragOver event. Determines if we are hovering over the UIElement. If so, we set the effects to Copy.
  /// </summary>
  /// <param name="sender">The event sender.</param>
  /// <param name="dragEventArgs">Extra data about the event.</param>
  private static void _UiElementOnDragOver(object sender, DragEventArgs dragEventArgs)
  {
    // Any exception must be caught here; otherwise it would surface on the dispatcher and could
    // end the process.
    try
    {
      // If the data isn't a file, we cannot use it.
      if (!dragEventArgs.Data.GetDataPresent(DataFormats.FileDrop))
      {
        dragEventArgs.Effects = DragDropEffects.None;
        return;
      }

      var files = (string[])dragEventArgs.Data.GetData(DataFormats.FileDrop);

      // Only a single file may be dragged in. A drag carrying two or more paths shows the None
      // effect.
      if (files == null || files.Length > 1)
      {
        dragEventArgs.Effects = DragDropEffects.None;
        return;
      }

      var handler = GetDragDropHandler(sender as UIElement);

      // WPF reads Effects and Handled as soon as this handler returns, so the check is waited for
      // here rather than awaited.
      if (!handler.CanDragFilesIntoApp().GetAwaiter().GetResult())
      {
        dragEventArgs.Effects = DragDropEffects.None;
        return;
      }

      dragEventArgs.Effects = DragDropEffects.Copy;
    }
    catch (Exception e)
    {
      // Errors are reported rather than rethrown, so a failing handler leaves whatever Effects was
      // already set.
      BugsnagHelper.Error(e);
    }
    finally
    {
      // If this isn't set (even when we set Effects to None), the Prohibited effect is applied instead.
      dragEventArgs.Handled = true;
    }
  }

  /// <summary>
  ///     Runs during the Drop event. Determines if we are hovering over the UIElement. If so, we process the files.
  /// </summary>
  /// <param name="sender">The event sender.</param>
  /// <param name="dragEventArgs">Extra data about the event.</param>
  private static async void _UiElementOnDrop(object sender, DragEventArgs dragEventArgs)
  {
    // Drop repeats the DragOver checks because a drop can arrive without a prior DragOver that
    // passed them.
    try
    {
      var element = sender as UIElement;

      if (!dragEventArgs.Data.GetDataPresent(DataFormats.FileDrop))
      {
        return;
      }

      var files = (string[])dragEventArgs.Data.GetData(DataFormats.FileDrop);

      // An empty array is rejected here as well, so files[0] below always exists.
      if (files == null || files.Length != 1)
      {
        return;
      }

      var handler = GetDragDropHandler(element);
      // The handler receives only the path; reading and validating the file is its job.
      await handler.HandleDropAsync(files[0]);
    }
    catch (Exception ex)
    {
      BugsnagHelper.Error(ex);
    }
  }
}
