/*
 * Two abstract bases, one deriving from Control and one from UserControl, with the same linking
 * logic. On Loaded each walks up the logical Parent chain to the nearest ILinkWIndow and
 * subscribes to its link-channel, start-work and stop-work events. It then exposes that window's
 * CombineGUID and LinkChannel. On Unloaded it unsubscribes and drops the reference. Until a window
 * is found, and after unloading, CombineGUID is Guid.Empty and LinkChannel is None. Subclasses
 * implement the three hooks that those window events call.
 */
using Puzzle.Predefine.Enum;
using Puzzle.Predefine.Interfaces.Presentation;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Puzzle.Predefine.Domains.Presentation
{
    public abstract class ComponentControl : Control, IComponentControl
    {
        /// <summary>
        /// 繼承後相關訊號皆可直接使用
        /// </summary>
        protected ILinkWIndow ThisWindow { get; set; }
        public Guid CombineGUID
        {
            get
            {
                if (ThisWindow == null)
                {
                    return Guid.Empty;
                }
                else
                {
                    return ThisWindow.CombineGUID;
                }
            }
        }
        public LinkChannelEnum LinkChannel
        {
            get
            {
                if (ThisWindow == null)
                {
                    return LinkChannelEnum.None;
                }
                else
                {
                    return ThisWindow.LinkChannel;
                }
            }
        }

        public ComponentControl()
        {
            Loaded += ComponentControl_Loaded;
            Unloaded += ComponentControl_Unloaded;
        }

        /// <summary>
        /// Checks the element itself first, so a control that is its own ILinkWIndow returns
        /// itself. Otherwise it recurses through FrameworkElement.Parent, the logical parent. It
        /// returns null at the root or when a parent is not a FrameworkElement, so a link window
        /// above such a parent is never reached.
        /// </summary>
        public ILinkWIndow FindCombineControl(FrameworkElement frameworkElement)
        {
            if (frameworkElement is ILinkWIndow linkWIndow)
            {
                return linkWIndow;
            }
            else
            {
                if (frameworkElement.Parent == null)
                {
                    return null;
                }
                else if (frameworkElement.Parent is FrameworkElement frameworkElementParent)
                {
                    return FindCombineControl(frameworkElementParent);
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Removing the handlers stops the window from keeping this control alive through its
        /// delegates. Clearing ThisWindow makes the next Loaded search the tree again, since WPF
        /// can raise Loaded again after Unloaded.
        /// </summary>
        private void ComponentControl_Unloaded(object sender, RoutedEventArgs e)
        {
            if (ThisWindow != null)
            {
                ThisWindow.OnLinkChannelChanged -= LinkChannelChanged;
                ThisWindow.OnStartWork -= StartWork;
                ThisWindow.OnStopWork -= StopWork;
                ThisWindow = null;
            }
        }

        /// <summary>
        /// The search runs on every load, so a control moved under a different link window picks up
        /// that window's channel.
        /// </summary>
        private void ComponentControl_Loaded(object sender, RoutedEventArgs e)
        {
            ThisWindow = FindCombineControl(this);
            if (ThisWindow != null)
            {
                ThisWindow.OnLinkChannelChanged += LinkChannelChanged;
                ThisWindow.OnStartWork += StartWork;
                ThisWindow.OnStopWork += StopWork;
            }
        }

        /// <summary>
        /// Called from the window's events. LinkChannelChanged is the place to resubscribe using
        /// the new CombineGUID and LinkChannel.
        /// </summary>
        protected abstract void LinkChannelChanged();
        protected abstract void StartWork();
        protected abstract void StopWork();
    }
    /// <summary>
    /// 使用參考
    /// *FrameworkElement會繼承來自IComponentControl的通道資訊
    /// *取得通道資訊時可直接呼叫CombineGUID與LinkChannel相關變數
    /// *當LinkChannel發生變化時會觸發LinkChannelChanged(),可用來呼叫訂閱新訊息
    /// *若要使用StartWork與StopWork時請先複寫該方法。
    /// </summary>
    public abstract class ComponentUserControl : UserControl, IComponentControl
    {
        /// <summary>
        /// Same role as in ComponentControl: null until a link window is found on Loaded and
        /// cleared again on Unloaded.
        /// </summary>
        protected ILinkWIndow ThisWindow { get; set; }
        public Guid CombineGUID
        {
            get
            {
                if (ThisWindow == null)
                {
                    return Guid.Empty;
                }
                else
                {
                    return ThisWindow.CombineGUID;
                }
            }
        }
        public LinkChannelEnum LinkChannel
        {
            get
            {
                if (ThisWindow == null)
                {
                    return LinkChannelEnum.None;
                }
                else
                {
                    return ThisWindow.LinkChannel;
                }

            }
        }

        public ComponentUserControl()
        {
            Loaded += ComponentUserControl_Loaded;
            Unloaded += ComponentUserControl_Unloaded;

        }
        /// <summary>
        /// Same upward search as ComponentControl.FindCombineControl: the element itself, then each
        /// logical parent while it is a FrameworkElement.
        /// </summary>
        public ILinkWIndow FindCombineControl(FrameworkElement frameworkElement)
        {
            if (frameworkElement is ILinkWIndow linkWIndow)
            {
                return linkWIndow;
            }
            else
            {
                if (frameworkElement.Parent == null)
                {
                    return null;
                }
                else if (frameworkElement.Parent is FrameworkElement frameworkElementParent)
                {
                    return FindCombineControl(frameworkElementParent);
                }
                else
                {
                    return null;
                }
            }
        }

        private void ComponentUserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            if (ThisWindow != null)
            {
                ThisWindow.OnLinkChannelChanged -= LinkChannelChanged;
                ThisWindow.OnStartWork -= StartWork;
                ThisWindow.OnStopWork -= StopWork;
                ThisWindow = null;
            }
        }

        /// <summary>
        /// Resolves the window and attaches the three hooks on each load; the matching Unloaded
        /// handler detaches them.
        /// </summary>
        private void ComponentUserControl_Loaded(object sender, RoutedEventArgs e)
        {
            ThisWindow = FindCombineControl(this);
            if (ThisWindow != null)
            {
                ThisWindow.OnLinkChannelChanged += LinkChannelChanged;
                ThisWindow.OnStartWork += StartWork;
                ThisWindow.OnStopWork += StopWork;
            }
        }

        protected abstract void LinkChannelChanged();
        protected abstract void StartWork();
        protected abstract void StopWork();
    }
}
