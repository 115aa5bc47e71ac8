/*
 * Runs a contractor id check whenever the attached TextBox's text changes, for any reason. It
 * finds the enclosing element through FindVisualParentByType with "DataGrid". If that element's
 * DataContext is an ImportBasePrimeContractModel, it asks that model to check the contractor id
 * against the current project. The client, application state and settings set on the behavior are
 * passed straight through.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Xaml.Behaviors;
using Imports.Models.Settings;
using Imports.Utilities;
using Veldalin.Api;
using Veldalin.Imports.Models;

namespace Imports.Behaviors
{
    public class ValidateCompanyNameFromPasteBehavior : Behavior<TextBox>
    {
        public IVeldalinClient VeldalinClient { get; set; }

        public IApplicationState ApplicationState { get; set; }

        public IEnumerable<GlobalSettingModel> GlobalSettings { get; set; }

        /// <summary>
        /// The handler is subscribed only when a TextBox is present, and OnDetaching removes it
        /// under the same null test.
        /// </summary>
        protected override void OnAttached()
        {
            base.OnAttached();
            if (AssociatedObject != null)
            {
                AssociatedObject.TextChanged += ValidateCompanyName;
            }
        }

        protected override void OnDetaching()
        {
            if (AssociatedObject != null)
            {
                AssociatedObject.TextChanged -= ValidateCompanyName;
            }
            base.OnDetaching();
        }

        private void ValidateCompanyName(object sender, TextChangedEventArgs e)
        {
            // A sender that is not a TextBox, no enclosing element, or a DataContext of another
            // type each end the handler without a check.
            if (!(sender is TextBox textBox)) { return; }

            var parent = textBox.FindVisualParentByType<FrameworkElement>("DataGrid");
            if (parent == null) { return; }
            if (!(parent.DataContext is ImportBasePrimeContractModel importModel)) return;

            importModel.CheckContractorIdExists(VeldalinClient, ApplicationState.Project, typeof(ImportBasePrimeContractModel), GlobalSettings);
        }
    }
}
