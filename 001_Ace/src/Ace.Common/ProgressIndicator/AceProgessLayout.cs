/*
 * Lays out a step indicator. AceProgressStep children become 24-unit squares placed along the
 * width by their StepIndex. AceProgressLine children become 2-unit-high bars centered vertically.
 * A line marked IsDone runs from the start to the current step; any other line runs from just past
 * the current step to the right edge, or to the last step when FutureAtEdge is false.
 * NumberOfSteps, CurrentStepIndex and LastStepIndex feed every position, so they must be set
 * before layout.
 */
using System;
using System.Collections.Generic;
using Ace.Common.Badge;
using Xamarin.Forms;

namespace Ace.Common.ProgressIndicator
{
    public class AceProgessLayout : Layout<View>
    {
        private const int StepSize = 24;
        private const int LineHeight = 2;

        public int CurrentStepIndex { get; set; }
        public int LastStepIndex { get; set; }
        public bool DoneAtEdge { get; set; }
        public bool FutureAtEdge { get; set; }

        public int NumberOfSteps { get; set; }

        protected override void LayoutChildren(double x, double y, double width, double height)
        {
            foreach (var viewRect in NaiveLayout(x, y, width, height, Children))
            {
                LayoutChildIntoBoundingRegion(viewRect.Item1, viewRect.Item2);
            }
        }

        public List<Tuple<View, Rectangle>> NaiveLayout(double x, double y, double width, double height, IList<View> children)
        {
            var list = new List<Tuple<View, Rectangle>>();

            // The width is split evenly per step: width 300 with 4 steps gives a gap of 75.
            // NumberOfSteps 0 divides by zero in double arithmetic and gives infinity.
            double gap = (width) / NumberOfSteps;

            foreach (var child in Children)
            {
                // A child that is neither a step nor a line is laid out at Rectangle.Zero.
                Rectangle rect = Rectangle.Zero;

                var step = child as AceProgressStep;
                if (step != null)
                {
                    // StepSize/2 is integer division, giving 12. Step 2 with gap 75 starts at 12 +
                    // 150 = 162.
                    var left = (StepSize/2) + (gap*step.StepIndex);
                    var top = (height - StepSize)/2 + y;

                    rect = new Rectangle(left, top, StepSize, StepSize);
                }

                var line = child as AceProgressLine;
                if (line != null)
                {
                    double left = 0;
                    var top = (height - LineHeight)/2 + y;
                      
                    double right;
                    if (line.IsDone)
                    {
                        if(!DoneAtEdge)
                            left = StepSize; //skip circle

                        // The third Rectangle argument is a width, so this computes the length up
                        // to the current step. With DoneAtEdge false, CurrentStepIndex 2 and gap
                        // 75, the line starts at 24 and is 12 + 150 - 24 = 138 long.
                        right = (StepSize/2) + gap*CurrentStepIndex - left;
                    }
                    else
                    {
                        var space = (StepSize/2);
                        // With CurrentStepIndex 2 and gap 75, the future line starts at 24 + 12 +
                        // 150 = 186, so on a 300-wide layout it is 114 long when it runs to the
                        // edge.
                        left = StepSize + space + gap*(CurrentStepIndex);//skip circle
                        right = width - left;

                        // This ends the line at the step before LastStepIndex. With LastStepIndex
                        // 4 and the numbers above, the length is 24 + 225 - 186 = 63.
                        if (!FutureAtEdge)
                        {
                            //move future left to match the last current circle
                            right = StepSize + gap*(LastStepIndex-1) - left;
                        }
                    }

                    rect = new Rectangle(left, top, right, LineHeight);
                }

                list.Add(new Tuple<View, Rectangle>(child, rect));
            }

            return list;
        }
    }
}
