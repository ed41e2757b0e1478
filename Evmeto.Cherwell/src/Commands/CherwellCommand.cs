/*
 * Turns the Connection hashtable of a Cherwell cmdlet into checked connection settings, checks the
 * license key it carries, and converts a fetched business object record into a PSObject for
 * output. Derived cmdlets call ValidateLicense and GetConnectionProperties at the start of
 * ProcessRecord and build a client from the result, so the settings they use come from the one
 * Connection parameter. A missing required key ends the cmdlet with an exception before any client
 * is built.
 */
extern alias library;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Management.Automation;
using library.Evmeto.Cherwell.Domain;
using library.Evmeto.Cherwell.Library.Data;
using library.Evmeto.Cherwell.Library.Domain;
using Evmeto.Management.Common.Licensing.Validator;
using Evmeto.IntegrationModule.Common;
using Evmeto.IntegrationModule.Common.Extensions;

#region remarks

/// <param name="Connection">
///     Connection properties.
/// </param>
///
/// <inputs>
/// </inputs>
/// <outputs>
///      <output type="type">System.Management.Automation.PSObject</output>
///      <output type="type">System.Management.Automation.PSObject[]</output>
/// </outputs>
#endregion

namespace Evmeto.Cherwell.Commands
{
    /// <summary>
    /// Base cmdlet for all Cherwell integration activities. 
    /// </summary>
    public class CherwellCommand : PSCmdlet
    {
        
        /// <summary>
        /// Passed to the entitlement validator so that the license key is checked for this module.
        /// </summary>
        public const string ModuleId = "292DFE76-B3C6-44BE-98AB-25C4360B1090";

        /// <summary>
        /// Position 0 lets the hashtable be passed without naming the parameter;
        /// ValidateNotNullOrEmpty rejects only a null or empty hashtable, and each key is checked
        /// later.
        /// </summary>
        [Parameter(Mandatory = true, Position = 0)]
        [ValidateNotNullOrEmpty]
        public Hashtable Connection { get; set; }

        protected ConnectionProperties GetConnectionProperties()
        {
            // A missing key gives null from the Hashtable indexer and ?. keeps it null, so absent
            // and empty values fail the same check; the five required keys are checked in this
            // order, so only the first one missing is reported.
            var webServiceUrl = Connection["WebServiceUrl"]?.ToString();
            if (webServiceUrl.IsNullOrEmpty()) throw ExceptionFactory.InvalidConnectionException("WebServiceUrl");

            var clientKey = Connection["ClientKey"]?.ToString();
            if (clientKey.IsNullOrEmpty()) throw ExceptionFactory.InvalidConnectionException("ClientKey");

            var username = Connection["Username"]?.ToString();
            if (username.IsNullOrEmpty()) throw ExceptionFactory.InvalidConnectionException("Username");

            var password = Connection["Password"]?.ToString();
            if (password.IsNullOrEmpty()) throw ExceptionFactory.InvalidConnectionException("Password");

            var targetVersion = Connection["TargetVersion"]?.ToString();
            if (targetVersion.IsNullOrEmpty()) throw ExceptionFactory.InvalidConnectionException("TargetVersion");

            var cherwellConnectionProps = new ConnectionProperties {
                WebServiceUrl = webServiceUrl,
                ClientKey = clientKey,
                Username = username,
                Password = password,
                TargetVersion = targetVersion,
            };

            // Optional: when absent or empty the property keeps its default, otherwise
            // Convert.ToBoolean parses the text, so "True" or "false" work and other text such as
            // "yes" throws a FormatException.
            var skipCertCheckValue = Connection["SkipCertificateCheck"]?.ToString();
            if (skipCertCheckValue.IsNotNullOrEmpty())
            {
                cherwellConnectionProps.SkipCertificateCheck = Convert.ToBoolean(skipCertCheckValue);
            }

            return cherwellConnectionProps;
        }
        

        protected void ValidateLicense()
        {
            var licenseKey = new ValueConverter().Convert<string>(Connection["LicenseKey"]);
            if (licenseKey.IsNullOrEmpty()) throw ExceptionFactory.EmptyConfigurationFieldException("LicenseKey");

            var licValidator = new EntitlementValidator(licenseKey);
            licValidator.Validate(ModuleId);
        }

        protected static PSObject ToPsObject(string recordType, IBusinessObjectRecord record, ICollection<IBusinessObjectFieldDefinition> fieldDefs)
        {
            var outputObj = new PSObject();
            var fields = record.GetFields().ToList();

            // RecID and RecordType are added first, and only when no record field already has that
            // display name, so neither collides with a field property.
            if (fields.All(f => f.DisplayName != "RecID"))
            {
                outputObj.Properties.Add(new PSNoteProperty("RecID", record.RecordId));
            }
            if (fields.All(f => f.DisplayName != "RecordType"))
            {
                outputObj.Properties.Add(new PSNoteProperty("RecordType", recordType));
            }

            foreach (var recordField in fields)
            {
                // Fields with these names are never copied to the output object.
                if (recordField.Name == "SecretQuestion" || recordField.Name == "SecretAnswer")
                {
                    continue;
                }
                // Matched by internal Name, not DisplayName; a field with no definition is left
                // out, and if several definitions share a name the first is used for GetValue.
                var fieldDef = fieldDefs.FirstOrDefault(f => f.Name == recordField.Name);

                if (fieldDef != null)
                {
                    outputObj.Properties.Add(new PSNoteProperty(recordField.DisplayName, recordField.GetValue(fieldDef)));
                }
            }
            return outputObj;
        }
    }
}
