/*
 * Converts filter PSObjects from a cmdlet into Cherwell FilterInfo objects: FilterDescriptorParser
 * reads each filter, the field definition supplies the field ID and type, the operator is mapped
 * to a Cherwell operator, and the value is formatted and, for text fields, escaped. A null filter
 * array gives an empty list. GreaterThanOrEqual and LessThanOrEqual each produce two filters.
 */
extern alias library;
using System.Collections.Generic;
using Evmeto.IntegrationModule.Common;
using System;
using System.Management.Automation;
using library.Evmeto.Cherwell.Library.Data;
using library.Evmeto.Cherwell.Domain;
using FilterInfo = library::Evmeto.Cherwell.Library.Data.FilterInfo;

namespace Evmeto.Cherwell.Commands
{
    public class CherwellFilterBuilder
    {
        private static readonly Dictionary<string, string> SpecialChars = new Dictionary<string, string> { { "'", "''" } };

        public static IList<FilterInfo> BuildCherwellFilters(PSObject[] psObjFilters, IList<IBusinessObjectFieldDefinition> fieldDefs)
        {
            var cherwellFilters = new List<FilterInfo>();
            if (psObjFilters == null) return cherwellFilters;

            var parser = new FilterDescriptorParser();
            foreach (var fd in parser.ParseFilters(psObjFilters))
            {
                // The definition supplies FieldId for the filter and Type, which decides whether
                // the value is escaped.
                var fieldDef = BusinessObjectFieldDefinition.GetFieldDefinition(fieldDefs, fd.Name);
                var cherwellFilterOp = GetCherwellFilterOperator(fd);
                var value = GetCherwellFilterValue(fd.Value, fieldDef, cherwellFilterOp);
                var filter = new FilterInfo(fieldDef.FieldId, cherwellFilterOp, value);

                cherwellFilters.Add(filter);

                // Cherwell ORs filters on the same field, so an Eq filter beside Gt or Lt makes the
                // comparison inclusive.
                if (fd.Operator == FilterOperator.GreaterThanOrEqual || fd.Operator == FilterOperator.LessThanOrEqual)
                {
                    cherwellFilters.Add(new FilterInfo(fieldDef.FieldId, FilterInfo.Operator.Eq, value));
                }
            }
            return cherwellFilters;
        }

        private static FilterInfo.Operator GetCherwellFilterOperator(FilterDescriptor fd)
        {
            switch (fd.Operator)
            {
                case FilterOperator.Equals:
                    return FilterInfo.Operator.Eq;
                // Inclusive and exclusive comparisons map to the same operator; for
                // GreaterThanOrEqual and LessThanOrEqual BuildCherwellFilters adds an Eq filter.
                case FilterOperator.GreaterThan:
                case FilterOperator.GreaterThanOrEqual:
                    return FilterInfo.Operator.Gt;
                case FilterOperator.LessThan:
                case FilterOperator.LessThanOrEqual:
                    return FilterInfo.Operator.Lt;
                case FilterOperator.Like:
                    return FilterInfo.Operator.Contains;
                case FilterOperator.StartsWith:
                    return FilterInfo.Operator.StartsWith;
                default:
                    // Operators not handled above, such as any not-equal comparison, throw instead
                    // of producing a filter.
                    throw ExceptionFactory.FilterOperatorNotSupported(fd.Operator);
            }
        }

        private static string GetCherwellFilterValue(object value, IBusinessObjectFieldDefinition fieldDef, FilterInfo.Operator filterOp)
        {
            // A null filter value stays null and skips formatting and escaping.
            return value == null ? null : FormatCherwellFilterValue(value, fieldDef, filterOp); 
        }
        
        public static string FormatCherwellFilterValue(object value, IBusinessObjectFieldDefinition fieldDef, FilterInfo.Operator filterOp)
        {
            var powerValue = CherwellRuntimeMapper.FormatCherwellValue(value);
            // Only fields of type "Text" are escaped; numbers, dates and other types keep the text
            // FormatCherwellValue returns.
            if (fieldDef.Type == "Text")
            {
                powerValue = EscapeFilterValue(powerValue, filterOp);
            }
            return powerValue;
        }

        private static string EscapeFilterValue(string value, FilterInfo.Operator filterOp)
        {
            // Single quotes are doubled, so O'Brien becomes O''Brien.
            var escapedValue = value.Replace("'", "''");
            if (filterOp == FilterInfo.Operator.Contains || filterOp == FilterInfo.Operator.StartsWith)
            {
                // For Contains and StartsWith the bracket, % and _ are wrapped in brackets so they
                // match literally; "[" is replaced first so the brackets added for % and _ are not
                // escaped again. Example: 50%_a becomes 50[%][_]a, and a[b becomes a[[]b.
                escapedValue = escapedValue.Replace("[", "[[]").Replace("%", "[%]").Replace("_", "[_]");
            }
            return escapedValue;
        }
    }
}
