/*
 * Re-runs the project setup check for the enclosing ImportModel whenever the attached TextBox's
 * text changes. The model is taken from the DataContext of the element that FindVisualParentByType
 * returns for "DataGrid". The behavior needs only the client and global settings. While attached,
 * it also listens to LanguageManager to refresh bindings on language changes.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Xaml.Behaviors;
using Imports.Managers;
using Imports.Models.Settings;
using Imports.Utilities;
using Veldalin.Api;

namespace Imports.Behaviors
{
    public class ValidateMethodNumberFromPasteBehavior : Behavior<TextBox>
    {
        public IVeldalinClient VeldalinClient { get; set; }

        public IEnumerable<GlobalSettingModel> GlobalSettings { get; set; }

        protected override void OnAttached()
        {
            base.OnAttached();
            if (AssociatedObject != null)
            {
                AssociatedObject.TextChanged += ValidateMethodNumber;
                // This subscribes to a process-wide instance, so the matching removal in
                // OnDetaching is what lets the behavior be released.
                LanguageManager.Instance.PropertyChanged += LanguageManager_PropertyChanged;
            }
        }

        protected override void OnDetaching()
        {
            if (AssociatedObject != null)
            {
                AssociatedObject.TextChanged -= ValidateMethodNumber;
                LanguageManager.Instance.PropertyChanged -= LanguageManager_PropertyChanged;
            }
            base.OnDetaching();
        }

        private void LanguageManager_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Refreshes the TextBox's binding sources through WindowHelper for every
            // LanguageManager property except IsRTL.
            if (AssociatedObject != null && e.PropertyName != nameof(LanguageManager.IsRTL))
            {
                WindowHelper.UpdateBindingSources(AssociatedObject);
            }
        }

        private void ValidateMethodNumber(object sender, TextChangedEventArgs e)
        {
            // Without a TextBox sender, an enclosing element and an ImportModel DataContext,
            // nothing is checked.
            if (!(sender is TextBox textBox)) { return; }

            var parent = textBox.FindVisualParentByType<FrameworkElement>("DataGrid");
            if (parent == null) { return; }
            if (!(parent.DataContext is ImportModel importModel)) return;

            importModel.CheckProjectIsSetup(VeldalinClient, GlobalSettings);
        }
    }
}
