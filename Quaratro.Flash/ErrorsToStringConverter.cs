/*
 * WPF value converter that turns a list of validation errors into one string for display, using
 * only the first error; it works one way, and converting back throws.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Data;
using Quaratro.Framework.Core;

namespace Quaratro.Flash
{
    /// <summary>
    /// Shows the first validation error, preferring the decoded QuaratroException text.
    /// </summary>
    public class ErrorsToStringConverter : IValueConverter 
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var errors = (IList<ValidationError>)value;
            
            // An empty list gives an empty string, so nothing is shown.
            if (errors.Count == 0)
            {
                return "";
            }

            Exception e = errors[0].Exception;
            // Unwraps reflection wrappers so the message is the one thrown inside the invoked
            // member; a wrapper without an inner exception leaves e null, and ErrorContent is
            // returned.
            while (e is TargetInvocationException)
            {
                e = e.InnerException;
            }
            var quaratroEx = e as QuaratroException;
            if (quaratroEx != null)
            {
                return quaratroEx.MessageDecoded;
            }
            if (e != null)
            {
                return e.Message;
            }
            return errors[0].ErrorContent;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
