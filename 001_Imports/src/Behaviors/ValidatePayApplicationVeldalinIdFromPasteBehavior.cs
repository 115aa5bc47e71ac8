/*
 * Checks, on every text change of the attached TextBox, that the enclosing
 * ImportPayApplicationModel's pay application exists in the current project. The model is the
 * DataContext of the element that FindVisualParentByType returns for "DataGrid". While attached,
 * the behavior also listens to the shared LanguageManager and refreshes the box's bindings when a
 * language property other than IsRTL changes.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Xaml.Behaviors;
using Imports.Managers;
using Imports.Models.Settings;
using Imports.Utilities;
using Veldalin.Api;
using Veldalin.Imports.Models;

namespace Imports.Behaviors
{
    public class ValidatePayApplicationVeldalinIdFromPasteBehavior : Behavior<TextBox>
    {
        public IVeldalinClient VeldalinClient { get; set; }

        public IApplicationState ApplicationState { get; set; }

        public IEnumerable<GlobalSettingModel> GlobalSettings { get; set; }

        protected override void OnAttached()
        {
            base.OnAttached();
            if (AssociatedObject != null)
            {
                AssociatedObject.TextChanged += ValidatePaymentApplicationNumber;
                // The singleton LanguageManager keeps a reference to this handler, so OnDetaching
                // removes it alongside the TextChanged handler.
                LanguageManager.Instance.PropertyChanged += LanguageManager_PropertyChanged;
            }
        }

        protected override void OnDetaching()
        {
            if (AssociatedObject != null)
            {
                AssociatedObject.TextChanged -= ValidatePaymentApplicationNumber;
                LanguageManager.Instance.PropertyChanged -= LanguageManager_PropertyChanged;
            }
            base.OnDetaching();
        }

        private void LanguageManager_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // A change to IsRTL alone leaves the bindings as they are; every other property name
            // triggers the refresh.
            if (AssociatedObject != null && e.PropertyName != nameof(LanguageManager.IsRTL))
            {
                WindowHelper.UpdateBindingSources(AssociatedObject);
            }
        }

        private void ValidatePaymentApplicationNumber(object sender, TextChangedEventArgs e)
        {
            // Any other sender type, no enclosing element or another DataContext type end the
            // handler before the check.
            if (!(sender is TextBox textBox)) { return; }

            var parent = textBox.FindVisualParentByType<FrameworkElement>("DataGrid");
            if (parent == null) { return; }
            if (!(parent.DataContext is ImportPayApplicationModel importModel)) return;

            // Reads ApplicationState.Project without a null test, so ApplicationState must be set
            // first.
            importModel.CheckPayApplicationExists(VeldalinClient, ApplicationState.Project);
        }
    }
}
