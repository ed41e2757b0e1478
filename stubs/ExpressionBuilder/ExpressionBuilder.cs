// Replacement for the ExpressionBuilder library, which NuGet does not serve: a filter of property
// statements that all must hold, usable where a predicate is needed.
using System;
using System.Collections.Generic;
using System.Linq;
using ExpressionBuilder.Interfaces;

namespace ExpressionBuilder.Interfaces
{
    public interface IOperation
    {
        bool Matches(object actual, object expected);
    }
}

namespace ExpressionBuilder.Operations
{
    public class Operation : IOperation
    {
        private readonly Func<string, string, bool> _matches;

        private Operation(Func<string, string, bool> matches)
        {
            _matches = matches;
        }

        public static IOperation EqualTo { get; } = new Operation((actual, expected) => actual == expected);

        public static IOperation NotEqualTo { get; } = new Operation((actual, expected) => actual != expected);

        public static IOperation Contains { get; } = new Operation((actual, expected) => actual != null && actual.Contains(expected ?? string.Empty));

        public static IOperation DoesNotContain { get; } = new Operation((actual, expected) => actual == null || !actual.Contains(expected ?? string.Empty));

        public static IOperation StartsWith { get; } = new Operation((actual, expected) => actual != null && actual.StartsWith(expected ?? string.Empty, StringComparison.Ordinal));

        public static IOperation EndsWith { get; } = new Operation((actual, expected) => actual != null && actual.EndsWith(expected ?? string.Empty, StringComparison.Ordinal));

        public bool Matches(object actual, object expected)
        {
            return _matches(actual?.ToString(), expected?.ToString());
        }
    }
}

namespace ExpressionBuilder.Generics
{
    public class Filter<T>
    {
        private readonly List<Func<T, bool>> _statements = new List<Func<T, bool>>();

        public Filter<T> By<TProperty>(string propertyName, IOperation operation, TProperty value)
        {
            var property = typeof(T).GetProperty(propertyName) ?? throw new ArgumentException($"{typeof(T).Name} has no property {propertyName}.");
            _statements.Add(item => operation.Matches(property.GetValue(item), value));
            return this;
        }

        public static implicit operator Func<T, bool>(Filter<T> filter)
        {
            return item => filter._statements.All(statement => statement(item));
        }
    }
}
