/*
 * Tells a WPF binding whether a medium name is one of the responsive mediums and returns a boxed
 * bool; the conversion only runs one way.
 */
using TELTATRO.AppKit;
using TELTATRO.XmlTextApi;
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace TELTATRO.CatapultResponsiveLayoutKit
{
    public class MediumToIsResponsiveBoolConverter : IValueConverter
    {
        private String[] _responsiveMediums = new String[] { "web", "tablet", "mobile" };

        public object Convert(object value, Type targetType, object parameter,
                              CultureInfo culture)
        {
            // A null value passes the cast and yields false, while a non-string value throws
            // InvalidCastException. Matching is case-sensitive, so "Web" gives false.
            String medium = (String)value;

            return _responsiveMediums.Contains(medium);
        }

        public object ConvertBack(object value, Type targetType, object parameter,
                                  CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
