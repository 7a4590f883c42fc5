/*
 * Converts one way only. Any value other than a boxed int 0 gives true, so null, 0.0 or a long 0
 * also give true. ConvertBack always throws.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Diagnostics.CodeAnalysis;

namespace Quaratro.Flash.Views.Settings {
	class TrueWhenNotZeroConverter: IValueConverter {

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
			return !object.Equals(value, 0);
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
			throw new NotSupportedException();
		}
	}
}
