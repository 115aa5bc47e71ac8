// Stand-in for the Prism library: ViewModelLocator.AutoWireViewModel, which gives a view
// Imports.Views.X the view model Imports.ViewModels.XViewModel resolved from the container.
using System.Windows;
using CommonServiceLocator;

namespace Prism.Mvvm
{
    public static class ViewModelLocator
    {
        public static readonly DependencyProperty AutoWireViewModelProperty = DependencyProperty.RegisterAttached(
            "AutoWireViewModel",
            typeof(bool),
            typeof(ViewModelLocator),
            new PropertyMetadata(false, OnAutoWireViewModelChanged));

        public static bool GetAutoWireViewModel(DependencyObject element)
        {
            return (bool)element.GetValue(AutoWireViewModelProperty);
        }

        public static void SetAutoWireViewModel(DependencyObject element, bool value)
        {
            element.SetValue(AutoWireViewModelProperty, value);
        }

        /// <summary>
        /// Sets the DataContext at once, so that code right after InitializeComponent sees it.
        /// The view model comes from the container set up by PrismApplication, so registered
        /// singletons are shared between views.
        /// </summary>
        private static void OnAutoWireViewModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(bool)e.NewValue)
            {
                return;
            }

            var view = (FrameworkElement)d;
            var viewType = view.GetType();
            var viewModelType = viewType.Assembly.GetType(viewType.FullName.Replace(".Views.", ".ViewModels.") + "ViewModel");
            view.DataContext = ServiceLocator.Current.GetInstance(viewModelType);
        }
    }
}
