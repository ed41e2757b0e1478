// Stand-in for the integration host's discovery SDK (Evmeto.IntegrationModule.Discovery), which is
// not served: what the host calls on a module's designers and finalizers, and what they call back.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Evmeto.IntegrationModule.Discovery
{
    public interface IDesigner
    {
        void DesignActivity(IDesignContext context);
    }

    public interface IFinalizer
    {
        void FinalizeActivity(IFinalizeContext context);
    }

    public interface IDesignContext
    {
        IDictionary<string, string> Properties { get; }

        DesignItem AddDiscovery(string name);

        DesignItem AddParameter(string name);

        DesignItem AddFilter(string name);

        DesignItem AddOutput(string name);

        void AddOutputType(Type type);
    }

    public interface IFinalizeContext
    {
        IDictionary<string, string> Properties { get; }

        IParameterSet UseParameterSet(string name);

        IEnumerable<string> ListFiltersThatAreSet();
    }

    public interface IParameterSet
    {
        IParameterValue SetParameter(string name);
    }

    public interface IParameterValue
    {
        IParameterSet ToConstantValue(object value);

        IParameterSet ToParameter(string inputName);

        IParameterSet ToFilterExpression(PowerShellFormatProvider formatProvider);

        IParameterSet ToHashTableExpression(PowerShellFormatProvider formatProvider);
    }

    public class DiscoveryException : Exception
    {
        public DiscoveryException(string message) : base(message)
        {
        }
    }

    [Flags]
    public enum FilterOperator
    {
        None = 0,
        EqualTo = 1,
        NotEqualTo = 2,
        GreaterThan = 4,
        GreaterThanOrEqual = 8,
        LessThan = 16,
        LessThanOrEqual = 32,
        Contains = 64,
        DoesNotContain = 128,
        StartsWith = 256,
        EndsWith = 512
    }

    /// <summary>
    /// The operators offered for each kind of value; a full date and time is compared, not matched.
    /// </summary>
    public static class BasicFilterOperator
    {
        public const FilterOperator String = FilterOperator.EqualTo | FilterOperator.NotEqualTo | FilterOperator.Contains
            | FilterOperator.DoesNotContain | FilterOperator.StartsWith | FilterOperator.EndsWith;

        public const FilterOperator DateTime = FilterOperator.GreaterThan | FilterOperator.GreaterThanOrEqual
            | FilterOperator.LessThan | FilterOperator.LessThanOrEqual;

        public const FilterOperator Numeric = DateTime | FilterOperator.EqualTo | FilterOperator.NotEqualTo;
    }

    /// <summary>
    /// Formats values as PowerShell literals.
    /// </summary>
    public class PowerShellFormatProvider
    {
        public string Format(object value)
        {
            switch (value)
            {
                case null:
                    return "$null";
                case bool flag:
                    return flag ? "$true" : "$false";
                case DateTime date:
                    return "[datetime]'" + date.ToString("s", CultureInfo.InvariantCulture) + "'";
                case string text:
                    return "'" + text.Replace("'", "''") + "'";
                case IFormattable number when !(value is Enum):
                    return number.ToString(null, CultureInfo.InvariantCulture);
                default:
                    return Format(value.ToString());
            }
        }
    }
}
