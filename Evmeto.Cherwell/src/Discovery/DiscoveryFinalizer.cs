/*
 * Base for the record finalizers: subclasses implement FinalizeActivity, and GetObjectName maps a
 * record type's display name to its internal name by the lookup DiscoveryDesigner uses, which
 * throws DiscoveryException when no summary matches.
 */
extern alias library;
using library.Evmeto.Cherwell.Library.Domain;
using Evmeto.IntegrationModule.Discovery;

namespace Evmeto.Cherwell.Discovery
{
    /// <summary>
    /// Base of the record finalizers, which write the cmdlet's command line.
    /// </summary>
    public abstract class DiscoveryFinalizer : IFinalizer
    {
        private readonly ICherwellClient _cherwellClient;

        protected DiscoveryFinalizer(ICherwellClient cherwellClient)
        {
            _cherwellClient = cherwellClient;
        }

        public abstract void FinalizeActivity(IFinalizeContext context);

        protected string GetObjectName(string displayName)
        {
            return DiscoveryDesigner.GetObjectName(_cherwellClient, displayName);
        }
    }
}
