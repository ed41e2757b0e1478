// Stand-in for the integration host's part: plain design and finalize contexts. The design context
// records what a designer adds; the finalize context holds the chosen properties and the values set
// for filters and field parameters, and writes the cmdlet's command line.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Evmeto.IntegrationModule.Discovery
{
    public class DesignItem
    {
        public DesignItem(string name)
        {
            Name = name;
            DisplayName = name;
        }

        public string Name { get; }
        public string DisplayName { get; private set; }
        public Type DataType { get; private set; }
        public bool Mandatory { get; private set; }
        public bool EmptyStringAllowed { get; private set; }
        public string Value { get; private set; }
        public IList<string> Values { get; private set; } = new List<string>();
        public FilterOperator Operators { get; private set; }
        public string Description { get; private set; }

        private DesignItem Set(Action set)
        {
            set();
            return this;
        }

        public DesignItem WithDisplayName(string displayName) => Set(() => DisplayName = displayName);
        public DesignItem WithDataType(Type dataType) => Set(() => DataType = dataType);
        public DesignItem IsMandatory(bool mandatory) => Set(() => Mandatory = mandatory);
        public DesignItem AllowEmptyString(bool allowed) => Set(() => EmptyStringAllowed = allowed);
        public DesignItem WithValue(string value) => Set(() => Value = value);
        public DesignItem WithValues(params string[] values) => WithValues((IEnumerable<string>)values);
        public DesignItem WithValues(IEnumerable<string> values) => Set(() => Values = values.ToList());
        public DesignItem WithOperators(FilterOperator operators) => Set(() => Operators = operators);
        public DesignItem WithDescription(string description) => Set(() => Description = description);
    }

    public class DesignContext : IDesignContext
    {
        public IDictionary<string, string> Properties { get; } = new Dictionary<string, string>();
        public List<DesignItem> Discoveries { get; } = new List<DesignItem>();
        public List<DesignItem> Parameters { get; } = new List<DesignItem>();
        public List<DesignItem> Filters { get; } = new List<DesignItem>();
        public List<DesignItem> Outputs { get; } = new List<DesignItem>();
        public List<Type> OutputTypes { get; } = new List<Type>();

        private static DesignItem Add(List<DesignItem> items, string name)
        {
            var item = new DesignItem(name);
            items.Add(item);
            return item;
        }

        public DesignItem AddDiscovery(string name) => Add(Discoveries, name);
        public DesignItem AddParameter(string name) => Add(Parameters, name);
        public DesignItem AddFilter(string name) => Add(Filters, name);
        public DesignItem AddOutput(string name) => Add(Outputs, name);
        public void AddOutputType(Type type) => OutputTypes.Add(type);
    }

    public class FinalizeContext : IFinalizeContext, IParameterSet, IParameterValue
    {
        private readonly Dictionary<string, (FilterOperator Operator, object Value)> _filters = new Dictionary<string, (FilterOperator, object)>();
        private readonly List<string> _arguments = new List<string>();
        private string _parameter;

        public FinalizeContext(string cmdletName)
        {
            CmdletName = cmdletName;
        }

        public string CmdletName { get; }
        public string ParameterSetName { get; private set; }
        public IDictionary<string, string> Properties { get; } = new Dictionary<string, string>();

        /// <summary>
        /// The values set for the field parameters, written as the Values hashtable.
        /// </summary>
        public IDictionary<string, object> Parameters { get; } = new Dictionary<string, object>();

        public string CommandLine => string.Join(" ", _arguments.Prepend(CmdletName));

        public void SetFilter(string name, FilterOperator filterOperator, object value) => _filters[name] = (filterOperator, value);
        public IEnumerable<string> ListFiltersThatAreSet() => _filters.Keys;

        public IParameterSet UseParameterSet(string name)
        {
            ParameterSetName = name;
            return this;
        }

        public IParameterValue SetParameter(string name)
        {
            _parameter = name;
            return this;
        }

        private IParameterSet Write(string expression)
        {
            _arguments.Add($"-{_parameter}:{expression}");
            return this;
        }

        public IParameterSet ToConstantValue(object value) => Write(new PowerShellFormatProvider().Format(value));

        public IParameterSet ToParameter(string inputName) => Write(Regex.IsMatch(inputName, @"^\w+$") ? "$" + inputName : "${" + inputName + "}");

        public IParameterSet ToFilterExpression(PowerShellFormatProvider formatProvider)
        {
            return Write("@(" + string.Join(", ", _filters.Select(f =>
                $"@{{Name={formatProvider.Format(f.Key)}; Operator={formatProvider.Format(f.Value.Operator)}; Value={formatProvider.Format(f.Value.Value)}}}")) + ")");
        }

        public IParameterSet ToHashTableExpression(PowerShellFormatProvider formatProvider)
        {
            return Write("@{" + string.Join("; ", Parameters.Select(p => $"{formatProvider.Format(p.Key)}={formatProvider.Format(p.Value)}")) + "}");
        }
    }
}
