namespace Veldalin.Imports.Models
{
  using System;
  using System.Linq;
  using System.Linq.Expressions;
  using System.Collections.Generic;
  using System.Reflection;

  using CsvHelper.Configuration;
  using CsvHelper.TypeConversion;

  using Attributes;
  using Attributes.Converters;

  using ErrorMessages;

  /// <summary>
  /// CsvMap for all models, handle error fields, and map the fields by using
  /// the <see cref="HeaderNameAttribute" /> found on fields of a model.
  /// </summary>
  public sealed class CsvMap<T> : ClassMap<T> where T : BaseImportModel
  {
    /// <summary>
    /// ctor
    /// </summary>
    public CsvMap(bool isExport)
    {
      // One parameter expression is shared by every lambda, so each mapped property reads from the
      // same record instance.
      ParameterExpression csvParameter = Expression.Parameter(typeof(T), "c");

      // Map all properties that have the header name attribute to their respective column index
      foreach ((PropertyInfo Property, HeaderNameAttribute HeaderName) in _GetPropertyInfoAndHeaderNames(isExport))
      {
        // Create the lambda expression: (T c) => (PropertyType)c.PropertyName
        MemberExpression propertyGetter = Expression.Property(csvParameter, Property.Name);
        // The delegate type must be Func<T, PropertyType> so the generic Map overload gets the
        // property's real type and not object.
        Type funcType = typeof(Func<,>).MakeGenericType(typeof(T), Property.PropertyType);
        // The convert keeps the lambda body typed to the property, matching the delegate type
        // built above.
        UnaryExpression propertyCast = Expression.Convert(propertyGetter, Property.PropertyType);
        LambdaExpression propertyExpression = Expression.Lambda(funcType, propertyCast, csvParameter);

        // Hard to invoke a generic method just via reflection - because the optimal method is found via return type.
        // Find the appropriate one, then invoke it. Then set its name.
        MemberMap memberMap = _GetAndInvokeGenericMapMethod(Property.PropertyType, propertyExpression);
        // Columns are bound by header text, not position, so renaming a header in
        // HeaderNameAttribute changes which column feeds the property.
        memberMap.Name(HeaderName.Name);

        // Set a converter if one exists
        ConverterAttribute converterAttribute = Property.GetCustomAttribute<ConverterAttribute>();

        if (converterAttribute != null)
        {
          // The attribute must also implement ITypeConverter; otherwise this cast throws
          // InvalidCastException while the map is built.
          memberMap.TypeConverter((ITypeConverter)converterAttribute);
        }
      }
    }

    /// <summary>
    /// The attribute-driven map is built first, so the error and warning columns always come after
    /// the model's own columns.
    /// </summary>
    public CsvMap(ErrorType errorTypes, bool isExport) : this(isExport)
    {
      // Handle each possible error type by executing a check bit operation
      if (errorTypes.HasFlag(ErrorType.Error))
      {
        // Passing true reuses an existing map for this member instead of adding a second one.
        Map(m => m.ErrorString, true).Name("errors");
      }

      if (errorTypes.HasFlag(ErrorType.Warning))
      {
        Map(m => m.WarningString, true).Name("warnings");
      }

      if (errorTypes.HasFlag(ErrorType.UploadError))
      {
        Map(m => m.UploadErrorsString, true).Name("upload errors");
      }
    }

    /// <summary>
    /// Finds the generic map methods, searches for one that takes in only a LambdaExpression,
    /// then invokes it with the expression
    /// </summary>
    /// <param name="type">Generic type to use on Map method. Determined by the return type of propertyInfo</param>
    /// <param name="lambdaExpression">LambdaExpression to pass into the class's .Map() method</param>
    /// <returns>the CsvHelper.MemberMap from the Map method</returns>
    private MemberMap _GetAndInvokeGenericMapMethod(Type type, LambdaExpression lambdaExpression)
    {
      try
      {
        // Single throws if there is no generic Map overload, or more than one. That failure, and
        // any failure inside Map itself, surfaces wrapped in MapMethodNotInvokedException.
        return (MemberMap)GetType()
          .GetMethods()
          .Single(m => m.Name == "Map" && m.IsGenericMethod)
          .MakeGenericMethod(type)
          .Invoke(this, new object[] { lambdaExpression, true });
      }
      catch (Exception exception)
      {
        // The original exception is kept as the inner exception, so the reflection cause is not
        // lost.
        throw new MapMethodNotInvokedException("Unable to invoke Map method", exception);
      }
    }

    /// <summary>
    /// Retrieves a list of properties that have the header name attribute present
    /// </summary>
    private static IList<(PropertyInfo Property, HeaderNameAttribute HeaderName)> _GetPropertyInfoAndHeaderNames(
      bool isExport)
    {
      // On import, we don't need to verify that there is a header name index
      if (!isExport)
      {
        // On import, properties with a null ColumnIndex are still mapped. OrderBy places null keys
        // first, ahead of indexed columns.
        return typeof(T)
          .GetRuntimeProperties()
          .Where(prop => prop.GetCustomAttribute<HeaderNameAttribute>() != null)
          .Select(prop => (prop, prop.GetCustomAttribute<HeaderNameAttribute>()))
          .OrderBy(prop => prop.Item2?.ColumnIndex)
          .ToList();
      }

      // On export, only properties with a column index are written, in ascending index order.
      return typeof(T)
        .GetRuntimeProperties()
        .Where(prop => prop.GetCustomAttribute<HeaderNameAttribute>() != null &&
                       prop.GetCustomAttribute<HeaderNameAttribute>().ColumnIndex.HasValue)
        .Select(prop => (prop, prop.GetCustomAttribute<HeaderNameAttribute>()))
        .OrderBy(prop => prop.Item2?.ColumnIndex)
        .ToList();
    }
  }
}
