using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Enum;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace WPF.MDI
{
    /// <summary>
    /// The multi-document area. Its Children lie on a canvas (Topmost ones on a canvas above the
    /// others); maximized children fill the area and minimized ones line up along its bottom edge.
    /// A dialog child covers everything while it is set, and the windows that children were
    /// detached into are kept in list_detach_window.
    /// </summary>
    public class MdiContainer : Control
    {
        /// <summary>
        /// Set by the workspace module before any container is made. The containers and their
        /// children publish on the MDI channels through it, and the workspace container listens on
        /// AddWidgetToMdi and CloseMdiChildByWidgetContainer.
        /// </summary>
        public static IEventPlatformFactory EventPlatformFactory { get; set; }

        public static readonly DependencyProperty DialogMdiChildProperty =
            DependencyProperty.Register("DialogMdiChild", typeof(MdiChild), typeof(MdiContainer),
                new PropertyMetadata(null, OnDialogMdiChildChanged));

        private static ResourceDictionary resources;

        /// <summary>
        /// Windows that children of this container were detached into; each one holds its own
        /// container with that single child.
        /// </summary>
        public List<DetachWindow> list_detach_window = new List<DetachWindow>();

        /// <summary>
        /// True: when the area changes size, normal children are moved and sized in proportion.
        /// </summary>
        public bool IsAutoResize { get; set; }

        /// <summary>
        /// Raised when a tab is dragged out of a child: the first child is the one it left, the
        /// second the new child it will sit in, before the tab moves there.
        /// </summary>
        public event Action<MdiChild, MdiChild> Splitted;

        private readonly bool isDetachHost;
        private readonly Canvas canvas;
        private readonly Canvas topCanvas;
        private readonly Grid dialogLayer;
        private MdiChild activeChild;

        public MdiContainer()
            : this(false)
        {
        }

        /// <summary>
        /// A detach host is the container inside a DetachWindow: it takes no part in the channels.
        /// </summary>
        internal MdiContainer(bool isDetachHost)
        {
            this.isDetachHost = isDetachHost;
            Template = (ControlTemplate)Resource("MdiContainerTemplate");
            ApplyTemplate();
            canvas = (Canvas)GetTemplateChild("PART_Canvas");
            topCanvas = (Canvas)GetTemplateChild("PART_TopCanvas");
            dialogLayer = (Grid)GetTemplateChild("PART_DialogLayer");

            Children.CollectionChanged += Children_CollectionChanged;
            SizeChanged += MdiContainer_SizeChanged;
            canvas.MouseLeftButtonDown += Canvas_MouseLeftButtonDown;

            if (!isDetachHost && EventPlatformFactory != null)
            {
                EventPlatformFactory.FetchEventPlatform(EventPlatformChannelEnum.AddWidgetToMdi).Subscribe(OnAddWidgetToMdi);
                EventPlatformFactory.FetchEventPlatform(EventPlatformChannelEnum.CloseMdiChildByWidgetContainer).Subscribe(OnCloseMdiChildByWidgetContainer);
            }
        }

        public ObservableCollection<MdiChild> Children { get; } = new ObservableCollection<MdiChild>();

        /// <summary>
        /// The child shown as a modal dialog over the area; null hides the dialog layer.
        /// </summary>
        public MdiChild DialogMdiChild
        {
            get { return (MdiChild)GetValue(DialogMdiChildProperty); }
            set { SetValue(DialogMdiChildProperty, value); }
        }

        internal static object Resource(string key)
        {
            if (resources == null)
            {
                resources = (ResourceDictionary)Application.LoadComponent(new Uri("/WPF.MDI;component/src/Themes/Generic.xaml", UriKind.Relative));
            }
            return resources[key];
        }

        /// <summary>
        /// Publishes on one of the MDI channels; nothing happens while no factory is set.
        /// </summary>
        internal static void Publish(EventPlatformChannelEnum channel, object message)
        {
            EventPlatformFactory?.FetchEventPlatform(channel).Publish(message);
        }

        internal void RaiseSplitted(MdiChild source, MdiChild child)
        {
            Splitted?.Invoke(source, child);
        }

        /// <summary>
        /// Brings the child to the front of its layer; when it becomes the active child, the
        /// workspace hears of it on SetMdiChildFocus.
        /// </summary>
        internal void Activate(MdiChild child)
        {
            if (child.Host != this || child == DialogMdiChild)
            {
                return;
            }
            BringToFront(child);
            if (activeChild != child)
            {
                if (activeChild != null)
                {
                    activeChild.IsActive = false;
                }
                activeChild = child;
                child.IsActive = true;
                child.PublishFocus();
            }
        }

        /// <summary>
        /// A Topmost child lies on the upper canvas, the others on the lower one.
        /// </summary>
        internal void Place(MdiChild child)
        {
            Canvas target = child.Topmost ? topCanvas : canvas;
            Canvas other = child.Topmost ? canvas : topCanvas;
            other.Children.Remove(child);
            if (!target.Children.Contains(child))
            {
                target.Children.Add(child);
            }
        }

        /// <summary>
        /// Minimized children line up from the bottom-left corner, row above row.
        /// </summary>
        internal void ArrangeMinimized()
        {
            int perRow = Math.Max(1, (int)(ActualWidth / MdiChild.MinimizedWidth));
            int i = 0;
            foreach (MdiChild child in Children.Where(c => c.WindowState == WindowState.Minimized))
            {
                Canvas.SetLeft(child, (i % perRow) * MdiChild.MinimizedWidth);
                Canvas.SetTop(child, Math.Max(0, ActualHeight - (i / perRow + 1) * MdiChild.MinimizedHeight));
                i++;
            }
        }

        /// <summary>
        /// Every child this container reaches: its own, the detached ones and the dialog.
        /// </summary>
        internal IEnumerable<MdiChild> AllChildren()
        {
            IEnumerable<MdiChild> all = Children.Concat(list_detach_window.Where(dw => dw.container != null).SelectMany(dw => dw.container.Children));
            return DialogMdiChild == null ? all : all.Concat(new[] { DialogMdiChild });
        }

        private void BringToFront(MdiChild child)
        {
            if (child.Parent is Panel panel)
            {
                int max = panel.Children.OfType<UIElement>().Where(e => e != child).Select(Panel.GetZIndex).DefaultIfEmpty(0).Max();
                if (Panel.GetZIndex(child) <= max)
                {
                    Panel.SetZIndex(child, max + 1);
                }
            }
        }

        private void Children_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                foreach (MdiChild child in canvas.Children.OfType<MdiChild>().Concat(topCanvas.Children.OfType<MdiChild>()).ToList())
                {
                    UnhostChild(child);
                }
            }
            if (e.OldItems != null)
            {
                foreach (MdiChild child in e.OldItems)
                {
                    UnhostChild(child);
                }
            }
            if (e.NewItems != null)
            {
                foreach (MdiChild child in e.NewItems)
                {
                    HostChild(child);
                }
            }
            ArrangeMinimized();
        }

        private void HostChild(MdiChild child)
        {
            child.Host = this;
            if (child.Container == null && !isDetachHost)
            {
                child.Container = this;
            }
            // A child placed nowhere yet cascades from the top-left corner.
            if (double.IsNaN(Canvas.GetLeft(child)) || double.IsNaN(Canvas.GetTop(child)))
            {
                double offset = (Children.Count - 1) % 10 * 24;
                Canvas.SetLeft(child, offset);
                Canvas.SetTop(child, offset);
            }
            Place(child);
            BringToFront(child);
            if (child.WindowState == WindowState.Maximized)
            {
                child.FitToHost();
            }
        }

        private void UnhostChild(MdiChild child)
        {
            canvas.Children.Remove(child);
            topCanvas.Children.Remove(child);
            if (child.Host == this)
            {
                child.Host = null;
            }
            if (activeChild == child)
            {
                activeChild.IsActive = false;
                activeChild = null;
            }
        }

        private void MdiContainer_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (IsAutoResize && e.PreviousSize.Width > 0 && e.PreviousSize.Height > 0)
            {
                double scaleX = e.NewSize.Width / e.PreviousSize.Width;
                double scaleY = e.NewSize.Height / e.PreviousSize.Height;
                foreach (MdiChild child in Children.Where(c => c.WindowState == WindowState.Normal))
                {
                    Point position = child.Position;
                    child.Width = child.ActualWidth * scaleX;
                    child.Height = child.ActualHeight * scaleY;
                    child.Position = new Point(position.X * scaleX, position.Y * scaleY);
                }
            }
            foreach (MdiChild child in Children.Where(c => c.WindowState == WindowState.Maximized))
            {
                child.FitToHost();
            }
            ArrangeMinimized();
        }

        /// <summary>
        /// A double click on the empty area asks the workspace to open a page.
        /// </summary>
        private void Canvas_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 2 && e.OriginalSource == canvas && !isDetachHost)
            {
                Publish(EventPlatformChannelEnum.OpenPageByMdiContainer, new EventPlatformArgs(this, Guid.Empty));
            }
        }

        /// <summary>
        /// A widget built by the workspace for a child's AddTab arrives here; the child whose
        /// guid it carries takes it as a new tab.
        /// </summary>
        private void OnAddWidgetToMdi(object obj)
        {
            if (obj is EventPlatformArgs args && args.Args is AddWidgetData data && data.Widget != null)
            {
                Dispatcher.Invoke(new Action(() =>
                {
                    MdiChild child = AllChildren().FirstOrDefault(c => c.ChildGuid == data.Guid);
                    if (child != null)
                    {
                        child.AddContent(data.Widget, data.MenuContext);
                        if (data.NeedSelectAfterAdd)
                        {
                            child.SelectWidgetTab(data.Widget);
                        }
                    }
                }));
            }
        }

        /// <summary>
        /// Before the workspace loads another layout every child closes, the detached ones with
        /// their windows.
        /// </summary>
        private void OnCloseMdiChildByWidgetContainer(object obj)
        {
            Dispatcher.Invoke(new Action(() =>
            {
                foreach (DetachWindow dw in list_detach_window.ToList())
                {
                    dw.Close();
                }
                foreach (MdiChild child in Children.ToList())
                {
                    child.closeButton_Click(null, null);
                }
            }));
        }

        private static void OnDialogMdiChildChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var container = (MdiContainer)d;
            container.dialogLayer.Children.Clear();
            if (e.OldValue is MdiChild oldChild && oldChild.Host == container)
            {
                oldChild.Host = null;
            }
            if (e.NewValue is MdiChild newChild)
            {
                newChild.HorizontalAlignment = HorizontalAlignment.Center;
                newChild.VerticalAlignment = VerticalAlignment.Center;
                newChild.Host = container;
                container.dialogLayer.Children.Add(newChild);
                container.dialogLayer.Visibility = Visibility.Visible;
            }
            else
            {
                container.dialogLayer.Visibility = Visibility.Collapsed;
            }
        }
    }
}
