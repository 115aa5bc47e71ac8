/*
 * Whenever the attached TextBox's text changes, finds the enclosing element through
 * FindVisualParentByType with "DataGrid". If that element's DataContext is an
 * ImportSubcontractorUserAccountModel, it asks the model to confirm the user does not yet exist in
 * the current project. OnDetaching removes the handler that OnAttached added.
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
    public class ValidateSubcontractorEmailFromPasteBehavior : Behavior<TextBox>
    {
        public IVeldalinClient VeldalinClient { get; set; }

        public IApplicationState ApplicationState { get; set; }

        public IEnumerable<GlobalSettingModel> GlobalSettings { get; set; }

        protected override void OnAttached()
        {
            base.OnAttached();
            if (AssociatedObject != null)
            {
                AssociatedObject.TextChanged += ValidateEmail;
            }
        }

        protected override void OnDetaching()
        {
            if (AssociatedObject != null)
            {
                AssociatedObject.TextChanged -= ValidateEmail;
            }
            base.OnDetaching();
        }

        private void ValidateEmail(object sender, TextChangedEventArgs e)
        {
            // Non-TextBox senders, a missing parent element and other DataContext types all end
            // the handler quietly.
            if (!(sender is TextBox textBox)) { return; }

            var parent = textBox.FindVisualParentByType<FrameworkElement>("DataGrid");
            if (parent == null) { return; }
            if (!(parent.DataContext is ImportSubcontractorUserAccountModel importModel)) return;

            // ApplicationState must be set before text changes arrive, because its Project is
            // passed unguarded.
            importModel.CheckUserDoesNotExist(VeldalinClient, ApplicationState.Project);
        }
    }
}
