/*
 * Builds the discovery design for creating a Cherwell record: once a record type is picked it adds
 * the Connection parameter and the field parameters from DesignDynamicParameters, and declares a
 * string output. Record type choices are the non-abstract business objects in ModuleConfig, so
 * abstract ones are never offered for creation.
 */
extern alias library;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using library.Evmeto.Cherwell.Domain;
using Evmeto.IntegrationModule.Common.Extensions;
using Evmeto.IntegrationModule.Discovery;
using library.Evmeto.Cherwell.Domain.ModuleConfig;
using library.Evmeto.Cherwell.Library.Domain;

namespace Evmeto.Cherwell.Discovery
{
    ///<summary>
    /// Discovery IDesigner for the New Record Integration Module activity
    ///</summary>
    public class NewRecordDesigner : DiscoveryDesigner
    {
        /// <summary>
        /// Constructor of the Designer class.
        /// </summary>
        public NewRecordDesigner(ICherwellClient cherwellClient)
            : base(cherwellClient) { }

        ///<summary>
        /// Method defines design for the New-CherwellRecord PS command
        ///</summary>
        public override void DesignActivity(IDesignContext context)
        {
            var recordType = DesignRecordType(context);
            // Without a record type, no parameters or output type are added.
            if (recordType.IsNullOrEmpty()) return;

            DesignParameters(context, recordType);

            context.AddOutputType(typeof(string));
        }
        private void DesignParameters(IDesignContext context, string recordType)
        {
            context.AddParameter("Connection")
                .WithDataType(typeof(Hashtable))
                .IsMandatory(true);

            // SetRecordDesigner makes the same call with true.
            DesignDynamicParameters(context, recordType, false);
        }

        protected override IEnumerable<string> GetDisplayRecordTypes()
        {
            return ModuleConfig.BusinessObjects.Where(bo => !bo.IsAbstract).Select(bo => bo.DisplayName);
        }
    }
}
