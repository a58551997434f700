/*
 * Declares only Convert, which maps an array of values, a target type, a parameter and a culture
 * to one object.
 */
using System;
using System.Globalization;

namespace Xamarin.Forms.Proxy
{
    public interface IMultiValueConverter
    {
        object Convert(object[] values, Type targetType, object parameter, CultureInfo culture);
    }
}
