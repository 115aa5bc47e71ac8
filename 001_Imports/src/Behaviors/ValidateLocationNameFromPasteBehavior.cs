/*
 * On each text change of the attached TextBox, finds the enclosing element through
 * FindVisualParentByType with "DataGrid". If that element's DataContext is an ImportModel, it asks
 * the model to check that the location id exists in the current project. The handler lives only
 * between OnAttached and OnDetaching.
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
    public class ValidateLocationNameFromPasteBehavior : Behavior<TextBox>
    {
        public IVeldalinClient VeldalinClient { get; set; }

        public IApplicationState ApplicationState { get; set; }

        public IEnumerable<GlobalSettingModel> GlobalSettings { get; set; }

        protected override void OnAttached()
        {
            base.OnAttached();
            if (AssociatedObject != null)
            {
                AssociatedObject.TextChanged += ValidateLocation;
            }
        }

        protected override void OnDetaching()
        {
            if (AssociatedObject != null)
            {
                AssociatedObject.TextChanged -= ValidateLocation;
            }
            base.OnDetaching();
        }

        private void ValidateLocation(object sender, TextChangedEventArgs e)
        {
            // A sender of another type, no enclosing element or a non-ImportModel DataContext end
            // the handler with no check.
            if (!(sender is TextBox textBox)) { return; }

            var parent = textBox.FindVisualParentByType<FrameworkElement>("DataGrid");
            if (parent == null) { return; }
            if(!(parent.DataContext is ImportModel importModel)) return;

            // ApplicationState must be assigned before text changes arrive, since its Project is
            // read unguarded.
            importModel.CheckLocationIdExists(VeldalinClient, ApplicationState.Project);
        }
    }
}
