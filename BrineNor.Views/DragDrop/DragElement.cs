/*
 * Adds drag-and-drop behavior to WPF elements through two attached bool properties, IsSource and
 * IsTarget. Setting either one to true creates a DragElement for that element, stores it in a
 * static map and hooks mouse or drag events to it. Setting it back to false unhooks those events
 * and removes the entry. As a source, a press followed by a move past the system drag distance
 * asks the element's DataContext, as an IDragSource, for data and runs a WPF drag. As a target,
 * the DataContext, as an IDropTarget, picks the effect on each drag-over and receives the drop,
 * while a TargetAdorner marks the hovered element.
 */
using BrineNor.ViewModels.DragDrop;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using Vector = System.Windows.Vector;

namespace BrineNor.Views.DragDrop
{
    public class DragElement
    {
        /// <summary>
        /// The element this instance was created for. Its DataContext is read on each event, so a
        /// DataContext swapped later is picked up.
        /// </summary>
        private readonly FrameworkElement element;
        /// <summary>
        /// The adorner currently shown and the element it sits on. Both are set together in
        /// TargetDragOver and cleared when hoverElement is reset to null.
        /// </summary>
        private TargetAdorner hoverAdorner;
        private FrameworkElement hoverElement;
        /// <summary>
        /// True between a mouse press and either a release or a started drag. Mouse moves are
        /// ignored unless it is set.
        /// </summary>
        private bool isSource;
        private Point sourcePosition;

        public DragElement(FrameworkElement element)
        {
            this.element = element ?? throw new ArgumentNullException(nameof(element));
        }

#region static
        /// <summary>
        /// One DragElement per element and role. The stored instance is needed later to detach
        /// exactly the delegates that were attached.
        /// </summary>
        private static readonly Dictionary<FrameworkElement, DragElement> SourceDragElements = new Dictionary<FrameworkElement, DragElement>();
        private static readonly Dictionary<FrameworkElement, DragElement> TargetDragElements = new Dictionary<FrameworkElement, DragElement>();
        public static readonly DependencyProperty IsSourceProperty = DependencyProperty.RegisterAttached("IsSource", typeof(bool), typeof(DragElement), new PropertyMetadata(OnIsSourcePropertyChanged));
        public static readonly DependencyProperty IsTargetProperty = DependencyProperty.RegisterAttached("IsTarget", typeof(bool), typeof(DragElement), new PropertyMetadata(OnIsTargetPropertyChanged));

        public static bool GetIsSource(FrameworkElement element)
        {
            ArgumentNullException.ThrowIfNull(element, nameof(element));
            return (bool)element.GetValue(IsSourceProperty);
        }

        public static bool GetIsTarget(FrameworkElement element)
        {
            ArgumentNullException.ThrowIfNull(element, nameof(element));
            return (bool)element.GetValue(IsTargetProperty);
        }

        public static void SetIsSource(FrameworkElement element, bool value)
        {
            ArgumentNullException.ThrowIfNull(element, nameof(element));
            element.SetValue(IsSourceProperty, value);
        }

        public static void SetIsTarget(FrameworkElement element, bool value)
        {
            ArgumentNullException.ThrowIfNull(element, nameof(element));
            element.SetValue(IsTargetProperty, value);
        }

        /// <summary>
        /// Maps view-model flags to WPF flags. All maps straight to All; otherwise Copy and Move
        /// map by name and Scroll maps to Link. Flags outside these three are dropped, so
        /// Copy|Scroll gives Copy|Link.
        /// </summary>
        private static DragDropEffects Convert(DragEffects effects)
        {
            if (effects == DragEffects.All)
            {
                return DragDropEffects.All;
            }

            var type = DragDropEffects.None;
            if (effects.HasFlag(DragEffects.Copy))
            {
                type |= DragDropEffects.Copy;
            }

            if (effects.HasFlag(DragEffects.Move))
            {
                type |= DragDropEffects.Move;
            }

            if (effects.HasFlag(DragEffects.Scroll))
            {
                type |= DragDropEffects.Link;
            }

            return type;
        }
        /// <summary>
        /// Inverse of the overload above, with Link mapping back to Scroll, so Copy, Move and
        /// Scroll survive a round trip.
        /// </summary>
        private static DragEffects Convert(DragDropEffects effects)
        {
            if (effects == DragDropEffects.All)
            {
                return DragEffects.All;
            }

            var type = DragEffects.None;
            if (effects.HasFlag(DragDropEffects.Copy))
            {
                type |= DragEffects.Copy;
            }

            if (effects.HasFlag(DragDropEffects.Move))
            {
                type |= DragEffects.Move;
            }

            if (effects.HasFlag(DragDropEffects.Link))
            {
                type |= DragEffects.Scroll;
            }

            return type;
        }

        private static void OnIsSourcePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not FrameworkElement element)
            {
                return;
            }

            // Detaches first, using the stored instance, so that changing from true to false
            // removes the handlers added earlier.
            if ((bool)e.OldValue && SourceDragElements.TryGetValue(element, out var dragElement))
            {
                element.MouseDown -= dragElement.SourceMouseDown;
                element.MouseMove -= dragElement.SourceMouseMove;
                element.MouseUp -= dragElement.SourceMouseUp;

                _ = SourceDragElements.Remove(element);
            }

            // The map check keeps a repeated true from adding a second set of handlers to the same
            // element.
            if ((bool)e.NewValue && !SourceDragElements.TryGetValue(element, out _))
            {
                dragElement = new DragElement(element);

                SourceDragElements.Add(element, dragElement);

                element.MouseDown += dragElement.SourceMouseDown;
                element.MouseMove += dragElement.SourceMouseMove;
                element.MouseUp += dragElement.SourceMouseUp;
            }
        }

        private static void OnIsTargetPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not FrameworkElement element)
            {
                return;
            }

            // Same pattern as the source side. It also turns AllowDrop off so WPF stops raising
            // drag events here.
            if ((bool)e.OldValue && TargetDragElements.TryGetValue(element, out var dragElement))
            {
                element.AllowDrop = false;

                element.DragEnter -= dragElement.TargetDragEnter;
                element.DragOver -= dragElement.TargetDragOver;
                element.DragLeave -= dragElement.TargetDragLeave;
                element.Drop -= dragElement.TargetDrop;

                _ = TargetDragElements.Remove(element);
            }

            if ((bool)e.NewValue && !TargetDragElements.TryGetValue(element, out _))
            {
                dragElement = new DragElement(element);

                TargetDragElements.Add(element, dragElement);

                // WPF raises DragEnter, DragOver, DragLeave and Drop only on elements with
                // AllowDrop set.
                element.AllowDrop = true;

                element.DragEnter += dragElement.TargetDragEnter;
                element.DragOver += dragElement.TargetDragOver;
                element.DragLeave += dragElement.TargetDragLeave;
                element.Drop += dragElement.TargetDrop;
            }
        }
#endregion

#region source
        private void SourceMouseDown(object sender, MouseButtonEventArgs e)
        {
            this.isSource = true;
            // The press position, relative to the element, is the origin for the drag-distance
            // test in SourceMouseMove.
            this.sourcePosition = e.GetPosition(this.element);
        }

        private void SourceMouseMove(object sender, MouseEventArgs e)
        {
            if (!this.isSource)
            {
                return;
            }

            var point = e.GetPosition(this.element);
            // For example, a press at (10,10) and a move to (15,11) gives diff (-5,-1). With a
            // horizontal threshold of 4, |-5| > 4 and a drag starts.
            Vector diff = this.sourcePosition - point;
            if (Math.Abs(diff.X) > SystemParameters.MinimumHorizontalDragDistance || Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance)
            {
                // Only an IDragSource DataContext can start a drag. A null drag-data result starts
                // nothing and leaves isSource set, so each later move past the threshold asks
                // again until the button is released.
                if (this.element.DataContext is IDragSource dragSource)
                {
                    var dragData = dragSource.GetDragData(out var effects);
                    if (dragData != null)
                    {
                        // DoDragDrop returns only once the drop completes or is cancelled. Its
                        // result is the final effect, which is converted back and reported to the
                        // source.
                        var result = System.Windows.DragDrop.DoDragDrop(this.element, dragData, Convert(effects));
                        dragSource.OnDragCompleted(Convert(result));

                        this.isSource = false;
                    }
                }
            }
        }

        private void SourceMouseUp(object sender, MouseButtonEventArgs e)
        {
            this.isSource = false;
        }
#endregion

#region target
        private void TargetDragEnter(object sender, System.Windows.DragEventArgs e)
        {
            // Entering clears any leftover adorner and reports no effect. The real effect is
            // decided by the DragOver that follows.
            if (this.hoverElement != null)
            {
                AdornerLayer.GetAdornerLayer(this.hoverElement)?.Remove(this.hoverAdorner);

                this.hoverElement = null;
            }

            e.Effects = DragDropEffects.None;
            // Marking the event handled keeps the routed event from reaching ancestor handlers
            // that could override the effect.
            e.Handled = true;
        }

        private void TargetDragLeave(object sender, System.Windows.DragEventArgs e)
        {
            // Leaving removes the adorner so the highlight does not outlive the hover.
            if (this.hoverElement != null)
            {
                AdornerLayer.GetAdornerLayer(this.hoverElement)?.Remove(this.hoverAdorner);

                this.hoverElement = null;
            }

            e.Effects = DragDropEffects.None;
            e.Handled = true;
        }

        private void TargetDragOver(object sender, System.Windows.DragEventArgs e)
        {
            if (this.element.DataContext is IDropTarget dropTarget)
            {
                // The DragObject carries the drag data and the event's current effects, converted
                // to DragEffects. The target's answer, converted back, becomes the shown effect.
                var result = dropTarget.OnDragOver(new DragObject(e.Data, Convert(e.Effects)));
                var effects = Convert(result);
                if (effects != DragDropEffects.None)
                {
                    // An adorner is created only when the hovered element changes. Repeated
                    // DragOver events on the same element keep the existing one rather than
                    // stacking new ones.
                    if (sender is FrameworkElement element && element != this.hoverElement)
                    {
                        if (this.hoverElement != null)
                        {
                            AdornerLayer.GetAdornerLayer(this.hoverElement)?.Remove(this.hoverAdorner);
                        }

                        this.hoverElement = element;
                        // Green 1-pixel pen with 5-pixel corner marks.
                        this.hoverAdorner = new TargetAdorner(this.hoverElement, new System.Windows.Media.Pen(System.Windows.Media.Brushes.Green, 1), 5);

                        AdornerLayer.GetAdornerLayer(this.hoverElement)?.Add(this.hoverAdorner);
                    }

                    e.Effects = effects;
                    e.Handled = true;
                    return;
                }
            }

            // Reached when the DataContext is not an IDropTarget or it answers None. The highlight
            // is removed and the drop is refused.
            if (this.hoverElement != null)
            {
                AdornerLayer.GetAdornerLayer(this.hoverElement)?.Remove(this.hoverAdorner);

                this.hoverElement = null;
            }

            e.Effects = DragDropEffects.None;
            e.Handled = true;
        }

        private void TargetDrop(object sender, System.Windows.DragEventArgs e)
        {
            // The adorner is removed before OnDrop so it is gone however the drop turns out.
            if (this.hoverElement != null)
            {
                AdornerLayer.GetAdornerLayer(this.hoverElement)?.Remove(this.hoverAdorner);

                this.hoverElement = null;
            }

            if (this.element.DataContext is IDropTarget dropTarget)
            {
                var result = dropTarget.OnDrop(new DragObject(e.Data, Convert(e.Effects)));
                var effects = Convert(result);
                // The event is marked handled only when the target accepts with an effect other
                // than None. Otherwise Drop keeps routing to ancestors.
                if (effects != DragDropEffects.None)
                {
                    e.Handled = true;
                }
            }
        }
        #endregion

        #region DragObject
        /// <summary>
        /// Wraps the WPF IDataObject so the view model sees drag data through IDragObject and
        /// DragEffects. GetData, GetDataPresent and GetFormats pass straight through.
        /// </summary>
        private sealed class DragObject : IDragObject
        {
            private readonly IDataObject dataObject;

            public DragObject(IDataObject dataObject, DragEffects effects)
            {
                this.Effects = effects;
                this.dataObject = dataObject ?? throw new ArgumentNullException(nameof(dataObject));
            }

            public DragEffects Effects { get; }

            public object GetData(string format)
            {
                return this.dataObject.GetData(format);
            }

            public bool GetDataPresent(string format)
            {
                return this.dataObject.GetDataPresent(format);
            }

            public string[] GetFormats()
            {
                return this.dataObject.GetFormats();
            }
        }
        #endregion
    }
}
