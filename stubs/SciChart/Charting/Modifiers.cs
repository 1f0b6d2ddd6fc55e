// Stands in for the SciChart chart library: chart modifiers (SciChart.Charting.ChartModifiers).
// They are plain controls holding their settings; with nothing drawn there is nothing for them
// to zoom, pan, select or trace, so their handlers do nothing unless a part overrides them.
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Core.Utility.Mouse;

namespace SciChart.Charting.ChartModifiers
{
    public abstract class ChartModifierBase : Control
    {
        public virtual void OnModifierMouseMove(ModifierMouseArgs e)
        {
        }

        public virtual void OnModifierMouseWheel(ModifierMouseArgs e)
        {
        }
    }

    /// <summary>Several modifiers set as a surface's one ChartModifier.</summary>
    [ContentProperty("ChildModifiers")]
    public class ModifierGroup : ChartModifierBase
    {
        public ModifierGroup()
        {
            ChildModifiers = new ObservableCollection<ChartModifierBase>();
            ChildModifiers.CollectionChanged += OnChildModifiersChanged;
        }

        public ObservableCollection<ChartModifierBase> ChildModifiers { get; private set; }

        protected override IEnumerator LogicalChildren
        {
            get { return ChildModifiers.GetEnumerator(); }
        }

        /// <summary>Children are logical children so that they take the group's DataContext.</summary>
        private void OnChildModifiersChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (object child in e.OldItems)
                {
                    RemoveLogicalChild(child);
                }
            }
            if (e.NewItems != null)
            {
                foreach (object child in e.NewItems)
                {
                    AddLogicalChild(child);
                }
            }
        }
    }

    /// <summary>Shows the series values under the mouse.</summary>
    public class RolloverModifier : ChartModifierBase
    {
    }

    /// <summary>Shows a crosshair at the mouse.</summary>
    public class CursorModifier : ChartModifierBase
    {
    }

    public class MouseWheelZoomModifier : ChartModifierBase
    {
        public static readonly DependencyProperty ActionTypeProperty = DependencyProperty.Register(
            "ActionType", typeof(ActionType), typeof(MouseWheelZoomModifier));

        public ActionType ActionType { get { return (ActionType)GetValue(ActionTypeProperty); } set { SetValue(ActionTypeProperty, value); } }
    }

    public class SeriesSelectionModifier : ChartModifierBase
    {
        /// <summary>Handles a click passed on from a linked chart.</summary>
        protected virtual void HandleSlaveMouseEvent(Point mousePoint)
        {
        }
    }

    /// <summary>Carries the view model of an annotation the user has just drawn.</summary>
    public class AnnotationCreationMVVMArgs : EventArgs
    {
        public AnnotationCreationMVVMArgs(IAnnotationViewModel newAnnotationViewModel)
        {
            NewAnnotationViewModel = newAnnotationViewModel;
        }

        public IAnnotationViewModel NewAnnotationViewModel { get; private set; }
    }
}
