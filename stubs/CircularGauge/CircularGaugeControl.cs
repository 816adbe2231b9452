// Stand-in for the CircularGauge control library, which no package registry serves: a plain dial
// with a needle at CurrentValue between MinValue and MaxValue, and the dial text below its centre.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Media;

namespace CircularGauge
{
    public class CircularGaugeControl : FrameworkElement
    {
        public static readonly DependencyProperty MinValueProperty = Register("MinValue", 0.0);
        public static readonly DependencyProperty MaxValueProperty = Register("MaxValue", 100.0);
        public static readonly DependencyProperty CurrentValueProperty = Register("CurrentValue", 0.0);
        public static readonly DependencyProperty DialTextProperty = Register("DialText", string.Empty);

        public double MinValue
        {
            get { return (double)GetValue(MinValueProperty); }
            set { SetValue(MinValueProperty, value); }
        }

        public double MaxValue
        {
            get { return (double)GetValue(MaxValueProperty); }
            set { SetValue(MaxValueProperty, value); }
        }

        public double CurrentValue
        {
            get { return (double)GetValue(CurrentValueProperty); }
            set { SetValue(CurrentValueProperty, value); }
        }

        public string DialText
        {
            get { return (string)GetValue(DialTextProperty); }
            set { SetValue(DialTextProperty, value); }
        }

        private static DependencyProperty Register(string name, object defaultValue)
        {
            return DependencyProperty.Register(name, defaultValue.GetType(), typeof(CircularGaugeControl),
                new FrameworkPropertyMetadata(defaultValue, FrameworkPropertyMetadataOptions.AffectsRender));
        }

        protected override void OnRender(DrawingContext dc)
        {
            double radius = Math.Min(ActualWidth, ActualHeight) / 2 - 2;
            if (radius <= 0)
            {
                return;
            }

            Point centre = new Point(ActualWidth / 2, ActualHeight / 2);
            dc.DrawEllipse(Brushes.WhiteSmoke, new Pen(Brushes.DimGray, 2), centre, radius, radius);

            // The needle sweeps 270 degrees clockwise, from lower left at MinValue to lower right
            // at MaxValue.
            double part = (CurrentValue - MinValue) / (MaxValue - MinValue);
            part = Math.Max(0, Math.Min(1, part));
            double angle = (225 - 270 * part) * Math.PI / 180;
            Point tip = new Point(centre.X + 0.85 * radius * Math.Cos(angle), centre.Y - 0.85 * radius * Math.Sin(angle));
            dc.DrawLine(new Pen(Brushes.Red, 3), centre, tip);

            FormattedText text = new FormattedText(DialText, CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                new Typeface("Segoe UI"), 14, Brushes.Black, VisualTreeHelper.GetDpi(this).PixelsPerDip);
            dc.DrawText(text, new Point(centre.X - text.Width / 2, centre.Y + radius / 2));
        }
    }
}
