// Replacement for the maker's Evmeto.IntegrationModule.Common, which no registry serves: the
// exceptions, value conversion and filter parsing that the Cherwell module calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Management.Automation;

namespace Evmeto.IntegrationModule.Common
{
    /// <summary>
    /// Equality and containment have two names each, so a filter written either way means the same.
    /// </summary>
    public enum FilterOperator
    {
        Equals,
        EqualTo = Equals,
        NotEqualTo,
        GreaterThan,
        GreaterThanOrEqual,
        LessThan,
        LessThanOrEqual,
        Like,
        Contains = Like,
        DoesNotContain,
        StartsWith,
        EndsWith
    }

    public class FilterDescriptor
    {
        public string Name { get; set; }

        public FilterOperator Operator { get; set; }

        public object Value { get; set; }
    }

    public static class ExceptionFactory
    {
        public static Exception InvalidConnectionException(string key)
        {
            return new ArgumentException($"The Connection has no value for '{key}'.");
        }

        public static Exception EmptyConfigurationFieldException(string field)
        {
            return new ArgumentException($"The configuration field '{field}' is empty.");
        }

        public static Exception FilterOperatorNotSupported(FilterOperator filterOperator)
        {
            return new NotSupportedException($"The filter operator '{filterOperator}' is not supported.");
        }

        public static Exception EmptyTableNameException()
        {
            return new ArgumentException("The Record Type is empty.");
        }
    }

    public class ValueConverter
    {
        /// <summary>
        /// Unwraps a PSObject and converts the value the way PowerShell does.
        /// </summary>
        public T Convert<T>(object value)
        {
            value = value is PSObject psObject ? psObject.BaseObject : value;
            return value == null ? default(T) : LanguagePrimitives.ConvertTo<T>(value);
        }
    }

    /// <summary>
    /// Reads Name, Operator and Value from a hashtable such as @{Name='Status'; Operator='Equals'; Value='New'}
    /// or from an object with those properties.
    /// </summary>
    public class FilterDescriptorParser
    {
        private readonly ValueConverter _converter = new ValueConverter();

        public IEnumerable<FilterDescriptor> ParseFilters(IEnumerable<PSObject> filters)
        {
            return filters.Select(ParseFilter).ToList();
        }

        public FilterDescriptor ParseFilter(PSObject filter)
        {
            object Read(string key) => filter.BaseObject is IDictionary map ? map[key] : filter.Properties[key]?.Value;

            var operatorName = _converter.Convert<string>(Read("Operator"));
            if (!Enum.TryParse(operatorName, true, out FilterOperator filterOperator) || !Enum.IsDefined(typeof(FilterOperator), filterOperator))
            {
                throw new ArgumentException($"Unknown filter operator '{operatorName}'.");
            }

            return new FilterDescriptor { Name = _converter.Convert<string>(Read("Name")), Operator = filterOperator, Value = Read("Value") };
        }
    }
}
