/*
 * Builds the inputs the tests share and runs code as PowerShell would. Connection turns the
 * StandInServer settings into the Hashtable the cmdlets take, and Filters turns flat triples into
 * filter objects. Call reaches non-public members, and Output swaps in a command runtime that
 * records written objects. PowerShell and Outcome run scripts in a fresh session with the module
 * imported and $Connection set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Management.Automation;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace Evmeto.Cherwell.Tests
{
    /// <summary>
    /// Runs the code behind the cmdlets' licence check as the cmdlets join it, and PowerShell itself.
    /// </summary>
    public static class Harness
    {
        /// <summary>
        /// The keys mirror the ConnectionProperties the cmdlets read, and only the licence key can
        /// be varied.
        /// </summary>
        public static Hashtable Connection(string licenseKey = "ANY-KEY")
        {
            var connection = StandInServer.Connection();
            return new Hashtable
            {
                ["WebServiceUrl"] = connection.WebServiceUrl, ["ClientKey"] = connection.ClientKey, ["Username"] = connection.Username,
                ["Password"] = connection.Password, ["TargetVersion"] = connection.TargetVersion, ["LicenseKey"] = licenseKey
            };
        }

        public static PSObject[] Filters(params object[] nameOperatorValue)
        {
            // Items are taken three at a time and any remainder is dropped, so seven arguments
            // give two filters.
            return Enumerable.Range(0, nameOperatorValue.Length / 3)
                .Select(i => new PSObject(new Hashtable { ["Name"] = nameOperatorValue[3 * i], ["Operator"] = nameOperatorValue[3 * i + 1], ["Value"] = nameOperatorValue[3 * i + 2] }))
                .ToArray();
        }

        /// <summary>
        /// Calls a non-public member, rethrowing what it throws.
        /// </summary>
        public static object Call(object target, string method, params object[] args)
        {
            // A Type as target means a static member, invoked with no instance.
            var type = target as Type ?? target.GetType();
            try
            {
                return type.GetMethod(method, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static | BindingFlags.FlattenHierarchy)
                    .Invoke(target is Type ? null : target, args);
            }
            catch (TargetInvocationException e)
            {
                // Rethrows the inner exception with its original stack trace, so Assert.Throws
                // sees the real type instead of TargetInvocationException.
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }

        /// <summary>
        /// Gives the command a runtime that collects what it writes.
        /// </summary>
        public static List<object> Output(Cmdlet command)
        {
            var runtime = DispatchProxy.Create<ICommandRuntime, Runtime>();
            command.CommandRuntime = runtime;
            return ((Runtime)(object)runtime).Written;
        }

        public class Runtime : DispatchProxy
        {
            public List<object> Written { get; } = new List<object>();

            protected override object Invoke(MethodInfo method, object[] args)
            {
                if (method.Name == "WriteObject")
                {
                    // WriteObject with enumerateCollection true adds each element; otherwise the
                    // single object is added.
                    Written.AddRange(args.Length == 2 && (bool)args[1] ? ((IEnumerable)args[0]).Cast<object>() : new[] { args[0] });
                }
                // Every other runtime call does nothing and returns the default of its return
                // type: zero or false for value types, null otherwise.
                return method.ReturnType.IsValueType && method.ReturnType != typeof(void) ? Activator.CreateInstance(method.ReturnType) : null;
            }
        }

        /// <summary>
        /// Runs a script in PowerShell with the module imported and $Connection defined.
        /// </summary>
        public static List<PSObject> PowerShell(string script, IDictionary variables = null)
        {
            using (var ps = System.Management.Automation.PowerShell.Create())
            {
                // $Connection is defined before the script runs, so every command line can refer
                // to it.
                ps.Runspace.SessionStateProxy.SetVariable("Connection", Connection());
                foreach (DictionaryEntry variable in variables ?? new Hashtable())
                {
                    ps.Runspace.SessionStateProxy.SetVariable((string)variable.Key, variable.Value);
                }
                // The module is imported from the assembly that holds the cmdlets.
                ps.AddScript($"Import-Module '{typeof(Commands.CherwellCommand).Assembly.Location}'\n{script}");
                return ps.Invoke().ToList();
            }
        }

        /// <summary>
        /// What a command line ends in: its output, or the type and message of its error.
        /// </summary>
        public static string Outcome(string commandLine, IDictionary variables = null)
        {
            // Doubled braces are literal braces in the interpolated string. A caught error becomes
            // its exception type name and message, which is the text the tests compare.
            return string.Join("\n", PowerShell($"try {{ {commandLine} }} catch {{ $_.Exception.GetType().Name + ': ' + $_.Exception.Message }}", variables));
        }
    }
}
