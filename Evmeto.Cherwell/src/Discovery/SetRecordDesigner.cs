/*
 * Builds the discovery design for updating a Cherwell record: after a record type is picked it
 * adds Connection, a mandatory Record ID naming the record to change, and the field parameters,
 * then declares a string output. Only non-abstract business objects from ModuleConfig are offered
 * as record types.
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
    /// Discovery IDesigner for the Set Record Integration Module activity
    ///</summary>
    public class SetRecordDesigner : DiscoveryDesigner
    {
        /// <summary>
        /// Constructor of the Designer class.
        /// </summary>
        public SetRecordDesigner(ICherwellClient cherwellClient)
            : base(cherwellClient) { }

        ///<summary>
        /// Method defines design for the Set-CherwellRecord PS command. 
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

            // No data type is set here, unlike Record ID in GetRecordDesigner, which is declared
            // as string.
            context.AddParameter("Record ID")
                .IsMandatory(true);

            // NewRecordDesigner makes the same call with false.
            DesignDynamicParameters(context, recordType, true);
        }

        protected override IEnumerable<string> GetDisplayRecordTypes()
        {
            return ModuleConfig.BusinessObjects.Where(bo => !bo.IsAbstract).Select(bo => bo.DisplayName);
        }
    }
}
