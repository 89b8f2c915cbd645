/*
 * One-way WPF binding converter that turns a history entry's type into localized display text:
 * "Optimization" and "Rollback" map to resource strings, while null or any other value shows as an
 * empty string.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using RalmeTec.Properties;

namespace RalmeTec.BAL
{
    public class HistoryItemTypeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if ( value == null ) {
                return string.Empty;
            }

            // Exact, case-sensitive match on the value's ToString text.
            if ( value.ToString().Equals( "Optimization" ) ) {
                return RalmeTec.Properties.Result.optimizations;
            }

            if ( value.ToString().Equals( "Rollback" ) ) {
                return RalmeTec.Properties.History.rollback;
            }

            return string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
