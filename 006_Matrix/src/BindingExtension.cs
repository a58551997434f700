/*
 * Resolves a Xamarin.Forms Binding to the value its Path names on its Source by reflection; any
 * other object is returned unchanged, and the generic overload casts that result.
 */
using System;
using System.Linq;
using Xamarin.Forms;

namespace Matrix
{
    public static class BindingExtension
    {
        public static object ToContext(this object binding)
        {
            if (!(binding is Binding bdg))
                return binding;

            // A Source that is itself a Binding is resolved first, recursively.
            var source = bdg.Source.ToContext() ?? null;
            var sourceType = source.GetType();
            // A "." path is written back onto the Binding as BindingContext.
            bdg.Path = bdg.Path == "." ? "BindingContext" : bdg.Path;

            string[] paths = bdg.Path.Split('.');

            string firstPath = paths[0];

            dynamic value = sourceType.GetProperty(firstPath).GetValue(source);

            // "A.B" reads A on the source, then B on that value.
            foreach (string path in paths.Skip(1))
            {
                value = value.GetType().GetProperty(path).GetValue(value);
            }

            return value;
        }

        public static T ToContext<T>(this object binding)
        {
            return (T)binding.ToContext();
        }
    }
}
