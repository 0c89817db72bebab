/*
 * Draws a horizontal progress bar as a single BoxView whose width is Progress times the available
 * width. The bar's color comes from the first entry in BarColorsAndIntervals whose range From to
 * To, excluding To, contains Progress. If no entry matches, BarColor is used. Any property change
 * forces a new layout, so both color and width are recomputed after every change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace Ace.Common.ProgressBar
{
    public class AceProgressBar : Layout<View>
    {
        public static readonly BindableProperty ProgressProperty = BindableProperty.Create(nameof(Progress),  typeof(double), typeof(AceProgressBar), 0.0, BindingMode.OneWay);
        public static readonly BindableProperty BarColorProperty = BindableProperty.Create(nameof(BarColor), typeof(Color), typeof(AceProgressBar), Color.Black, BindingMode.OneWay);
	    public static readonly BindableProperty BarColorsAndIntervalsProperty = BindableProperty.Create(nameof(BarColorsAndIntervals), typeof(List<AceProgressBarInterval>), typeof(AceProgressBar), null, BindingMode.OneWay);

        public AceProgressBar()
        {
            BackgroundColor = Color.White;
            // A fresh list is assigned so LayoutChildren can read Count without a null check.
            // Adding to this list in place raises no property change, so the new entries take
            // effect on the next layout pass.
            BarColorsAndIntervals = new List<AceProgressBarInterval>();
            Children.Add(new BoxView());
        }

        public double Progress
        {
            get { return (double)GetValue(ProgressProperty); }
            set { SetValue(ProgressProperty, value); }
        }

        public Color BarColor
        {
            get { return (Color)GetValue(BarColorProperty); }
            set { SetValue(BarColorProperty, value); }
        }

        public List<AceProgressBarInterval> BarColorsAndIntervals
        {
            get { return (List<AceProgressBarInterval>)GetValue(BarColorsAndIntervalsProperty); }
            set { SetValue(BarColorsAndIntervalsProperty, value); }
        }

        protected override void LayoutChildren(double x, double y, double width, double height)
        {
            // Layout proceeds only while exactly the one BoxView added in the constructor is
            // present.
            if (Children.Count != 1)
                return;

            var progBar = (BoxView)Children[0];
            if (BarColorsAndIntervals.Count == 0)
            {
                progBar.Color = BarColor;
            }
            else
            {
                // The first matching interval wins when intervals overlap. Because To is
                // exclusive, Progress 1.0 with an interval from 0 to 1 falls back to BarColor.
                var i = BarColorsAndIntervals.FirstOrDefault(b => b.From <= Progress && b.To > Progress);
                if (i == null)
                {
                    progBar.Color = BarColor;
                }
                else
                {
                    progBar.Color = i.BarColor;
                }
            }


            // Progress acts as a fraction of the width: 0.5 on a 300-wide bar gives a 150-wide
            // box.
            progBar.Layout(new Rectangle(0, 0, width*Progress, height));
        }

        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);
 
            // This makes changes to Progress, BarColor or the interval list redraw the bar
            // immediately.
            ForceLayout();
        }
    }

    public class AceProgressBarInterval
    {
        public double From { get; set; }
        public double To { get; set; }
        public Color BarColor { get; set; }
    }

}
