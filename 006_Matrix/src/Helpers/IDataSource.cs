/*
 * Xamarin.Forms value converters for data bindings, each a stateless one-way mapping. The generic
 * entity converter resolves an ID string to a view model held in a context collection, using
 * dynamic member lookups. The enum converters expand an enum value into all values or names of its
 * type. The error converters map a list of error strings to a visibility flag or a color. The last
 * two pick the first item of a list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Matrix.Shared.Models;
using Xamarin.Forms;

namespace Matrix.Helpers;

public class EntityViewModelConverter<T> : IValueConverter where T : EntityBase, new()
{
  /// <summary>
  /// This method converts an entity (retrived from an entity collection provided as model)
  /// into a compsite ViewModel having as Current such Entity
  /// </summary>
  /// <param name="value">An ID (normally of a Master Entity)</param>
  /// <param name="parameter">The Context Model (must some ObservableCollection)</param>
  public object? Convert(object? value, Type targetType, object? parameter,
    System.Globalization.CultureInfo culture)
  {
    object? result = null;

    // Only a non-blank string ID is looked up; any other value returns null.
    if (parameter.ToContext() is IEnumerable<object> container && value is string ID &&
        !string.IsNullOrWhiteSpace(ID))
    {
      try
      {
        // Matches a view model whose Current has the ID, or whose Items holds an entity with that
        // ID. Any exception from these dynamic lookups is swallowed below, and the method returns
        // whatever result held at that point.
        result = container.FirstOrDefault(f => ((dynamic) f).Current?.ID == ID || ((IEnumerable<object>) ((dynamic) f).Items).Any(a => ((dynamic) a).ID == ID));

        if (result is null)
        {
          // When nothing matches, the container is asked to build a view model for the ID. A view
          // model without a Current then falls back to its MasterCurrent.
          result = ((dynamic) container).GetViewModel(ID);

          if (result is not null && ((dynamic) result).Current == null)
          {
            ((dynamic) result).Current = ((dynamic) result).MasterCurrent;
          }
        }
      }
      catch { }
    }

    return result;
  }
  public object ConvertBack(object value, Type targetType, object parameter,
    System.Globalization.CultureInfo culture)
  {
    throw new NotImplementedException();
  }
}
/// <summary>
/// A non-generic subclass bound to EntityBase, so the converter can be declared without type
/// arguments.
/// </summary>
public class EntityViewModelConverter : EntityViewModelConverter<EntityBase>
{ }
public class EnumToArrayConverter : IValueConverter
{
  public object? Convert(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
  {
    if (!(value is Enum))
    {
      return null;
    }

    // Returns every value of the enum type, not the given value itself.
    return Enum.GetValues(value.GetType());
  }

  public object? ConvertBack(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
  {
    return value;
  }
}
public class EnumToListConverter : IValueConverter
{
  public object? Convert(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
  {
    if (!(value is Enum))
    {
      return null;
    }

    // Gives the member names of the value's enum type as a new list of strings.
    return new List<string>(Enum.GetNames(value.GetType()));
  }

  public object? ConvertBack(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
  {
    return value;
  }
}
public class ErrorVisibilityConverter : IValueConverter
{
  public object? Convert(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
  {
    var result = false;
    try
    {
      // A non-bool target, like any other exception here, is shown in an alert and yields false.
      if (targetType != typeof(bool))
      {
        throw new InvalidOperationException("The target must be a boolean");
      }

      var errors = value as List<string>;
      // A null value gives false, and so does a null first entry. ["Required"] gives true, while
      // an empty list throws and is reported through the alert.
      result = !string.IsNullOrWhiteSpace((string?) (value != null ? errors![0] : value));
    }
    catch (Exception e)
    {
      MainPage.DisplayAlert("Errore", e.Message ?? "", "Ok");
    }
    return result;
  }
  public object ConvertBack(object value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
  {
    throw new NotSupportedException();
  }
}
public class ErrorColorConverter : IValueConverter
{
  public object? Convert(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
  {

    try
    {
      // The parameter holds two hex colors joined by '-': the first for no error, the second for
      // an error. For example, "#FFFFFF-#FF0000" with ["Bad"] picks index 1, which is red.
      // Exceptions are rethrown.
      var cols = ((string) parameter!).Split('-');
      var errors = value as List<string>;
      var i = string.IsNullOrWhiteSpace((string?) (value != null ? errors![0] : value)) ? 0 : 1;

      return Xamarin.Forms.Color.FromHex(cols[i]);
    }
    catch (Exception)
    {

      throw;
    }
  }

  public object ConvertBack(object value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
  {
    throw new NotSupportedException();
  }
}
public class ListToItemConverter : IValueConverter
{
  public object? Convert(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
  {
    try
    {
      // Returns the first string, or null for an empty list or for a value that is not a list of
      // strings.
      return (value is List<string>) && ((List<string>)value).Count > 0 ? ((List<string>) value)[0] : null;
    }
    catch (Exception)
    {

      throw;
    }
  }
  public object ConvertBack(object? value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
  {
    throw new NotSupportedException();
  }
}
public class FirstListItemRetrieverConverter : IValueConverter
{
  public object? Convert(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
  {
    var val = value;

    // The cast runs before the null check. A null value passes through unchanged, but a
    // non-enumerable value throws.
    IEnumerable<dynamic> target = (IEnumerable<dynamic>) value!;

    if (value != null)
    {
      // The whole sequence is copied before the first item is taken, and an empty sequence yields
      // null.
      val = target.ToList().FirstOrDefault();
    }

    return val;
  }

  public object ConvertBack(object value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
  {
    throw new NotImplementedException();
  }
}
