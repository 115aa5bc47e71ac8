/*
 * Re-runs the project setup check for the enclosing ImportModel each time the attached TextBox's
 * text changes. That model is the DataContext of the element that FindVisualParentByType returns
 * for "DataGrid". Only the client and the global settings are needed, so no application state is
 * held. The behavior also follows LanguageManager changes so it can refresh the box's bindings.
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
    public class ValidateJobNumberFromPasteBehavior : Behavior<TextBox>
    {
        public IVeldalinClient VeldalinClient { get; set; }

        public IEnumerable<GlobalSettingModel> GlobalSettings { get; set; }

        protected override void OnAttached()
        {
            base.OnAttached();
            if (AssociatedObject != null)
            {
                AssociatedObject.TextChanged += ValidateJobNumber;
                // The LanguageManager singleton holds this handler until OnDetaching removes it,
                // keeping attach and detach symmetric.
                LanguageManager.Instance.PropertyChanged += LanguageManager_PropertyChanged;
            }
        }

        protected override void OnDetaching()
        {
            if (AssociatedObject != null)
            {
                AssociatedObject.TextChanged -= ValidateJobNumber;
                LanguageManager.Instance.PropertyChanged -= LanguageManager_PropertyChanged;
            }
            base.OnDetaching();
        }

        private void LanguageManager_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Every language property change other than IsRTL makes WindowHelper refresh the
            // TextBox's binding sources.
            if (AssociatedObject != null && e.PropertyName != nameof(LanguageManager.IsRTL))
            {
                WindowHelper.UpdateBindingSources(AssociatedObject);
            }
        }

        private void ValidateJobNumber(object sender, TextChangedEventArgs e)
        {
            // The check runs only when the sender is a TextBox inside an element whose DataContext
            // is an ImportModel; otherwise the change is ignored.
            if (!(sender is TextBox textBox)) { return; }

            var parent = textBox.FindVisualParentByType<FrameworkElement>("DataGrid");
            if (parent == null) { return; }
            if (!(parent.DataContext is ImportModel importModel)) return;

            importModel.CheckProjectIsSetup(VeldalinClient, GlobalSettings);
        }
    }
}
