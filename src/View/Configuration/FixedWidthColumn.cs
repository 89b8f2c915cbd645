/*
 * A GridView column whose width can be pinned. While FixedWidth holds a number, every value
 * assigned to Width, including a user drag, is coerced to that number. At the default of NaN,
 * Width behaves as usual.
 */
namespace RalmeTec.View.Configuration
{
    using System.Windows;
    using System.Windows.Controls;
    
    class FixedWidthColumn : GridViewColumn
    {
        public static readonly DependencyProperty FixedWidthProperty;
        static FixedWidthColumn()
        {
            // Register a DP that will sync the "public" Width DP
            FixedWidthProperty = DependencyProperty.Register(
                "FixedWidth"
                , typeof(double)
                , typeof(FixedWidthColumn)
                , new FrameworkPropertyMetadata(double.NaN, OnFixedWidthChanged)
            );

            // Override the Width property's coerce value callback, so we can override its value.
            WidthProperty.OverrideMetadata(
                typeof(FixedWidthColumn)
                , new FrameworkPropertyMetadata(null, OnCoerceWidth)
            );
        }

        public double FixedWidth
        {
            get
            {
                return (double)GetValue(FixedWidthProperty);
            }
            set
            {
                SetValue(FixedWidthProperty, value);
            }
        }

        /// <summary>
        /// Re-runs the Width coercion so that a new FixedWidth takes effect at once rather than at
        /// the next Width assignment. Setting it back to NaN restores the base Width value.
        /// </summary>
        static void OnFixedWidthChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            var column = o as FixedWidthColumn;
            if (column != null)
            {
                column.CoerceValue(WidthProperty);
            }
        }

        static object OnCoerceWidth(DependencyObject o, object baseValue)
        {
            var column = o as FixedWidthColumn;
            if (column != null)
            {
                var width = column.FixedWidth;
                // For example, a FixedWidth of 120 turns any requested width into 120.
                return double.IsNaN(width) ? baseValue : width;
            }

            return baseValue;
        }
    }
}
