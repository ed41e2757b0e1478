// Stand-in for the maker's licence validator, which no registry serves. It refuses every key: no
// key, setting or other path lets a cmdlet pass the licence check.
using System;

namespace Evmeto.Management.Common.Licensing.Validator
{
    public class EntitlementValidator
    {
        public EntitlementValidator(string licenseKey)
        {
        }

        public void Validate(string moduleId)
        {
            throw new UnauthorizedAccessException($"The licence key was refused for module {moduleId}.");
        }
    }
}
