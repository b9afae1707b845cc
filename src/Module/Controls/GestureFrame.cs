/*
 * Hosts one piece of content inside two nested borders: an outer border that a translate transform
 * shifts for dragging, and an inner border that a layout transform scales for zoom. The mouse
 * handlers record the last pointer position and move the outer border by each drag delta. ZoomIn
 * and ZoomOut change a shared scale factor, which MeasureOverride then coerces and applies.
 * ArrangeOverride centers the outer border, and every arrange and every drag step clamps the shift
 * so the content's edges never come inside the frame.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Lorvalor.Client.Module.Controls
{
    /// <summary>
    /// Supports Pan and Zoom on a child control
    /// </summary>
    public class GestureFrame : Decorator
    {
        public enum ScaleLimit
        {
            None,

            /// <summary>
            /// Ratio of frame size to content size are equal to the smaller of the two available edges
            /// </summary>
            UniformToFill,
        
            /// <summary>
            /// Available frame size defines the content size. 
            /// </summary>
            Fill,
        
        }
        /// <summary>
        /// Guards the last drag point, which start, move and stop all read or replace.
        /// </summary>
        private readonly object _imageManipulationLastPointLock = new object();
        private GestureFrame.ScaleLimit _fill;
        /// <summary>
        /// Zoom level applied to both axes of the inner border's scale. A value of 1 means
        /// unscaled, and each zoom step multiplies or divides it by SCALE_WEIGHT.
        /// </summary>
        private double _scaleFactor = 1;
        /// <summary>
        /// Null while no drag is in progress, so MouseMove ignores movement until a start point is
        /// set.
        /// </summary>
        private Point? _imageManipulationLastPoint;
        private readonly Decorator _scaleBorder;
        private readonly Decorator _translateBorder;
        private bool _unlimitedSpace;
        /// <summary>
        /// Each zoom step scales by this value: zooming out from 1 gives 0.75, and zooming in from
        /// 1 gives about 1.333.
        /// </summary>
        private const double SCALE_WEIGHT = 0.75;

        public bool CanZoomIn { get; private set; }
        public bool CanZoomOut { get; private set; }

        public GestureFrame()
        {
            // Clipping hides the parts of the content that are shifted or scaled beyond the frame.
            ClipToBounds = true;

            _scaleBorder = new Border()
            {
                LayoutTransform = new ScaleTransform(1, 1, 0.5, 0.5),
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
            };
            _translateBorder = new Border()
            {
                 RenderTransform = new TranslateTransform(),
                Background = Brushes.White,

            };
            // The scale border sits inside the translate border, so dragging moves content that is
            // already scaled.
            _translateBorder.Child = _scaleBorder;

            // The translate border is the only visual and logical child, and Child is routed to
            // the inner border instead.
            AddVisualChild(_translateBorder);
            AddLogicalChild(_translateBorder);

            this.MouseDown += Manipulation_MouseDown;
            this.MouseUp += Manipulation_MouseUp;
            this.MouseMove += Manipulation_MouseMove;
            this.MouseLeave += Manipulation_MouseLeave;
            this.MouseEnter += Manipulation_MouseEnter;
            this.CanZoomIn = true;
            this.CanZoomOut = true;
        }
        protected override Size ArrangeOverride(Size arrangeSize)
        {
            // The outer border gets at least the frame's size and grows to the content's desired
            // size, with any surplus split evenly. For a 400 wide frame and 600 wide content, x is
            // -100, so the content is centered.
            var desiredWidth = Math.Max(arrangeSize.Width, _translateBorder.DesiredSize.Width);
            var desiredHeight = Math.Max(arrangeSize.Height, _translateBorder.DesiredSize.Height);

            var x = (arrangeSize.Width - desiredWidth) / 2;
            var y = (arrangeSize.Height - desiredHeight) / 2;
         
            var desiredRect = new Rect(x, y, desiredWidth, desiredHeight);

            _translateBorder.Arrange(desiredRect);
            // Clamping again after arrange keeps an earlier drag offset within bounds when the
            // frame or content size changes.
            CoerceTranslateTransformElement(_translateBorder, arrangeSize.Width, arrangeSize.Height);
            return arrangeSize;
        }

        protected override Size MeasureOverride(Size constraint)
        {
            bool canZoomOut = true;
                // The frame's own constraint is passed as both container size and frame size, so
                // each ratio in the coercion equals the current scale factor.
                _scaleFactor = CoerceScaleTransformElement(this._scaleFactor, constraint, constraint, this.Fill, out canZoomOut);
                this.CanZoomOut = canZoomOut;
            var layoutTransform = (ScaleTransform)_scaleBorder.LayoutTransform;
            layoutTransform.ScaleX = _scaleFactor;
            layoutTransform.ScaleY = _scaleFactor;

            Size childConstraint;
            // With unlimited space the content measures at its natural size; otherwise it gets the
            // frame size multiplied by the zoom.
            if (UnlimitedSpace)
                childConstraint = new Size(double.PositiveInfinity, double.PositiveInfinity);
            else
                childConstraint = new Size(constraint.Width * _scaleFactor, constraint.Height * _scaleFactor);
            _translateBorder.Measure(childConstraint);

            // The frame never asks for more than its constraint, so larger content is cropped and
            // made reachable by dragging.
            return new Size(
                Math.Min(_translateBorder.DesiredSize.Width, constraint.Width),
                Math.Min(_translateBorder.DesiredSize.Height, constraint.Height)
                );
        }

        public override UIElement Child
        {
            // Content lives in the inner scale border, so setting Child places it under both
            // transforms.
            get { return _scaleBorder.Child; }
            set { _scaleBorder.Child = value; }
        }

        protected override int VisualChildrenCount
        {
            get { return 1; }
        }
        protected override Visual GetVisualChild(int index)
        {
            // There is exactly one visual child, so the index is not checked.
            return _translateBorder;
        }

        //http://www.codeproject.com/Articles/416191/WPF-Silverlight-Image-Zoom-Pan
        #region Pan and Zoom

        public GestureFrame.ScaleLimit Fill
        {
            get { return _fill; }
            set
            {
                if (_fill == value)
                    return;
                _fill = value;
                InvalidateMeasure();
            }
        }

        public bool UnlimitedSpace
        {
            get { return _unlimitedSpace; }
            set
            {
                _unlimitedSpace = value;
                InvalidateMeasure();
            }
        }

        private void Manipulation_MouseDown(object sender, MouseButtonEventArgs e)
        {

            StartManipulation(e.GetPosition(this));
        }
        private void Manipulation_MouseMove(object sender, MouseEventArgs e)
        {
            // Movement counts only while the left button is held and a start point exists, so
            // plain hovering does nothing.
            if (e.LeftButton != MouseButtonState.Pressed)
                return;
            if (!_imageManipulationLastPoint.HasValue)
                return;

            Point current, previous;
            lock (this._imageManipulationLastPointLock)
            {
                current = e.GetPosition(this);
                previous = this._imageManipulationLastPoint.Value;
                _imageManipulationLastPoint = current;
            }

            // Only the delta since the last event is added, so the content follows the pointer
            // without jumping.
            Vector vector = current - previous;
            var translate = ((TranslateTransform)_translateBorder.RenderTransform);
            translate.X += vector.X;
            translate.Y += vector.Y;

            // Clamping after every step stops the content at its edges instead of letting it be
            // dragged out of view.
            CoerceTranslateTransformElement();
        }

        private void Manipulation_MouseUp(object sender, MouseButtonEventArgs e)
        {
            StopManipulation();
        }
        private void Manipulation_MouseLeave(object sender, MouseEventArgs mouseEventArgs)
        {
            // Leaving with the button held ends the drag, and MouseEnter resumes it from the point
            // where the pointer comes back in.
            if (mouseEventArgs.LeftButton == MouseButtonState.Pressed)
                StopManipulation();
        }
        private void Manipulation_MouseEnter(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
                StartManipulation(e.GetPosition(this));
        }

        private void StartManipulation(Point p)
        {
            lock (_imageManipulationLastPointLock)
            {
                _imageManipulationLastPoint = p;
            }
        }

        private void StopManipulation()
        {
            // The final offset is clamped before the start point is cleared.
            CoerceTranslateTransformElement();
            lock (_imageManipulationLastPointLock)
            {
                _imageManipulationLastPoint = null;
            }
        }
        private void CoerceTranslateTransformElement()
        {
            CoerceTranslateTransformElement(_translateBorder, this.ActualWidth, this.ActualHeight);
        }

        /// <summary>
        /// Keeps the shift between two bounds built from the border's layout offset. With a 400
        /// wide frame, 600 wide content and an offset of -100, X stays within -100 to 100, so
        /// neither edge of the content ever enters the frame. When the content is no larger than
        /// the frame, both bounds are 0.
        /// </summary>
        private static void CoerceTranslateTransformElement(FrameworkElement container, double frameWidth, double frameHeight)
        {
            var translate = (TranslateTransform)container.RenderTransform;
            var containerOffset = VisualTreeHelper.GetOffset(container);
            var minLeft = -containerOffset.X;
            translate.X = Math.Min(translate.X, minLeft);
            var minTop = -containerOffset.Y;
            translate.Y = Math.Min(translate.Y, minTop);

            var minRight = container.ActualWidth - frameWidth + containerOffset.X;
            translate.X = Math.Max(translate.X, -minRight);
            var minBottom = container.ActualHeight - frameHeight + containerOffset.Y;
            translate.Y = Math.Max(translate.Y, -minBottom);
        }

        public void ZoomIn()
        {
            // A negative factor divides by SCALE_WEIGHT, which enlarges the content.
            UpdateScale(-1);  
        }
        public void ZoomOut()
        {
            UpdateScale(1);
        }
        private void UpdateScale(int factor)
        {
            // Positive factors shrink the content by multiplying by 0.75, and other factors
            // enlarge it by dividing. The new value is only coerced during the next measure.
            if (factor > 0)
                this._scaleFactor *= SCALE_WEIGHT;
            else this._scaleFactor /= SCALE_WEIGHT;
            InvalidateMeasure();
        }

        /// <summary>
        /// With None the factor is only floored. Otherwise the smaller of the two ratios decides,
        /// or the larger one for UniformToFill. At 1 or above, or with no ratio for a zero or
        /// infinite size, the factor is kept; below 1 it is multiplied by the inverse ratio and
        /// CanZoomOut is cleared. For example, with equal sizes
        /// a factor of 0.75 gives a ratio of 0.75, is multiplied by 1/0.75 and comes back to 1
        /// before flooring.
        /// </summary>
        private static double CoerceScaleTransformElement(double givenScaleFactor, Size containerSize, Size frameSize, ScaleLimit fill, out bool canZoomOut)
        {
            canZoomOut = true;
            if (fill == ScaleLimit.None)
                return FloorWell(givenScaleFactor);

            double xFactor = containerSize.Width * givenScaleFactor / frameSize.Width;
            double yFactor = containerSize.Height * givenScaleFactor / frameSize.Height;
            //when cointainer container has bigger space then the frame then scale = 1
            double boundedScaleFactor = Math.Min(xFactor, yFactor);
            if (fill == ScaleLimit.UniformToFill)
                boundedScaleFactor = Math.Max(xFactor, yFactor);
            if (double.IsNaN(boundedScaleFactor) || boundedScaleFactor >= 1)
                return FloorWell(givenScaleFactor);

            //produce scaleFactor which will result in scaling equalt to 1
            double calculatedScaleFactor = 1 / boundedScaleFactor;
            givenScaleFactor = givenScaleFactor * calculatedScaleFactor;
            canZoomOut = false;
            return FloorWell(givenScaleFactor);
        }
        private static double FloorWell(double num)
        {
            // Rounds down to three decimals, so 1.3333 becomes 1.333.
            return Math.Floor(num * 1000) / 1000;
        }
        #endregion
    }
}
