// Stand-in for Prism's regions (Prism.Regions): a view registered for a region name is shown in
// each content control that bears that name.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Prism.Ioc;

namespace Prism.Regions
{
    public interface IRegionManager
    {
        IRegionManager RegisterViewWithRegion(string regionName, Type viewType);
    }

    public class RegionManager : IRegionManager
    {
        public static readonly DependencyProperty RegionNameProperty =
            DependencyProperty.RegisterAttached("RegionName", typeof(string), typeof(RegionManager),
                new PropertyMetadata(null, OnRegionNameChanged));

        /// <summary>
        /// One view type per region name (a later registration replaces it), and the controls that
        /// bear each name, held weakly so that closed windows can go. Only the methods that meet a
        /// control name its type, so registering views needs no WPF control type (as under Mono).
        /// </summary>
        private static readonly Dictionary<string, Type> views = new Dictionary<string, Type>();
        private static readonly Dictionary<string, List<WeakReference>> regions = new Dictionary<string, List<WeakReference>>();

        public static string GetRegionName(DependencyObject regionTarget)
        {
            return (string)regionTarget.GetValue(RegionNameProperty);
        }

        public static void SetRegionName(DependencyObject regionTarget, string regionName)
        {
            regionTarget.SetValue(RegionNameProperty, regionName);
        }

        /// <summary>
        /// Fills every living control of that name that shows nothing yet; controls named later are
        /// filled as they get the name.
        /// </summary>
        public IRegionManager RegisterViewWithRegion(string regionName, Type viewType)
        {
            views[regionName] = viewType;
            if (regions.TryGetValue(regionName, out List<WeakReference> controls))
            {
                Fill(controls, viewType);
            }
            return this;
        }

        private static void Fill(List<WeakReference> controls, Type viewType)
        {
            controls.RemoveAll(r => !r.IsAlive);
            foreach (WeakReference reference in controls)
            {
                if (reference.Target is ContentControl control && control.Content == null)
                {
                    control.Content = CreateView(viewType);
                }
            }
        }

        private static void OnRegionNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is ContentControl control) || !(e.NewValue is string regionName))
            {
                return;
            }
            if (!regions.TryGetValue(regionName, out List<WeakReference> controls))
            {
                controls = new List<WeakReference>();
                regions.Add(regionName, controls);
            }
            controls.Add(new WeakReference(control));
            if (views.TryGetValue(regionName, out Type viewType))
            {
                control.Content = CreateView(viewType);
            }
        }

        private static object CreateView(Type viewType)
        {
            return ContainerLocator.Container != null
                ? ContainerLocator.Container.Resolve(viewType)
                : Activator.CreateInstance(viewType);
        }
    }
}
