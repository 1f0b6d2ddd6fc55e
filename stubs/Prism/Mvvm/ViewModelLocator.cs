// Stand-in for Prism's ViewModelLocator (Prism.Mvvm): the AutoWireViewModel attached property that
// gives a view its view model by the naming convention.
using System;
using System.Windows;
using Prism.Ioc;

namespace Prism.Mvvm
{
    public static class ViewModelLocator
    {
        public static readonly DependencyProperty AutoWireViewModelProperty =
            DependencyProperty.RegisterAttached("AutoWireViewModel", typeof(bool), typeof(ViewModelLocator),
                new PropertyMetadata(false, OnAutoWireViewModelChanged));

        public static bool GetAutoWireViewModel(DependencyObject obj)
        {
            return (bool)obj.GetValue(AutoWireViewModelProperty);
        }

        public static void SetAutoWireViewModel(DependencyObject obj, bool value)
        {
            obj.SetValue(AutoWireViewModelProperty, value);
        }

        /// <summary>
        /// N.Views.XView gets N.ViewModels.XViewModel and N.Views.X gets N.ViewModels.XViewModel,
        /// from the view's assembly, built by the container. A view with no such type is left alone.
        /// </summary>
        private static void OnAutoWireViewModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(bool)e.NewValue || !(d is FrameworkElement view))
            {
                return;
            }
            Type viewType = view.GetType();
            string name = viewType.FullName.Replace(".Views.", ".ViewModels.");
            name += name.EndsWith("View") ? "Model" : "ViewModel";
            Type viewModelType = viewType.Assembly.GetType(name);
            if (viewModelType == null)
            {
                return;
            }
            view.DataContext = ContainerLocator.Container != null
                ? ContainerLocator.Container.Resolve(viewModelType)
                : Activator.CreateInstance(viewModelType);
        }
    }
}
