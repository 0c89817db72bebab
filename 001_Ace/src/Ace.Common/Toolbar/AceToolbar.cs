/*
 * Arranges toolbar buttons in a row of square slots whose side equals the toolbar height. The
 * first button is pinned to the left edge, the last to the right edge, and the rest are centered
 * on evenly spaced points. The computed rectangles are cached in _viewList. The cache is rebuilt
 * only when a child is added or removed, a child's IsVisible changes, or the size changes by more
 * than 0.01. Hidden children are skipped but keep their index slot, so the remaining buttons do
 * not shift.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Xamarin.Forms;

namespace Ace.Common.Toolbar
{
    public class AceToolbar : Layout<AceToolbarButtonAbsoluteLayout>
    {
        private double _height;
        private double _width;
        private List<Tuple<View, Rectangle>> _viewList;

        // a button added, removed or shown/hidden needs a new layout
        protected override void OnChildAdded(Element child)
        {
            base.OnChildAdded(child);
            child.PropertyChanged += ChildPropertyChanged;
            _viewList = null;
        }

        protected override void OnChildRemoved(Element child)
        {
            base.OnChildRemoved(child);
            child.PropertyChanged -= ChildPropertyChanged;
            _viewList = null;
        }

        /// <summary>
        /// Only IsVisible changes invalidate the cache; other child property changes reuse the
        /// stored rectangles.
        /// </summary>
        private void ChildPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == IsVisibleProperty.PropertyName)
                _viewList = null;
        }

        protected override void LayoutChildren(double x, double y, double width, double height)
        {
            if (Children.Count == 0)
                return;

            // The 0.01 tolerance keeps tiny floating-point differences in repeated layout passes
            // from rebuilding the cache.
            if(Math.Abs(_width - width) > 0.01 || Math.Abs(_height - height) > 0.01)
                _viewList = null;

            _width = width;
            _height = height;

            // The spacing counts every child, visible or not. Width 300 with 4 children gives gap
            // 100; with a single child the gap is 0.
            var gap = Children.Count == 1 ? 0 : width/(Children.Count - 1);

            if (_viewList == null)
            {
                _viewList = NaiveLayout(x, y, height, gap);
            }

            foreach (var viewRect in _viewList)
            {
                LayoutChildIntoBoundingRegion(viewRect.Item1, viewRect.Item2);
            }
        }

        private List<Tuple<View, Rectangle>> NaiveLayout(double x, double y, double height, double gap)
        {
            var list = new List<Tuple<View, Rectangle>>();

            for (int i = 0; i < Children.Count; i++)
            {
                var child = Children[i];

                if (child.IsVisible)
                {
                    double left = 0;

                    // For width 300, height 40 and 4 children, child 0 starts at x, child 1 at 100
                    // - 20 = 80, child 2 at 180, and the last child at 300 - 40 = 260, so it ends
                    // flush with the right edge.
                    if (i == 0)
                        left = x;
                    else if (i == Children.Count - 1)
                        left = gap*i + x - height;
                    else
                        left = gap*i + x - (height/2);

                    // The vertical offset term is always zero, so every slot starts at y and is
                    // height by height.
                    var rect = new Rectangle(left, ((height-height)/2)+y, height, height);

                    list.Add(new Tuple<View, Rectangle>(child, rect));
                }
            }

            return list;
        }
    }
}
