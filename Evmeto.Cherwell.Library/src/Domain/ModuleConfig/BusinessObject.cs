namespace Evmeto.Cherwell.Domain.ModuleConfig
{
    /// <summary>
    /// A record type of the Cherwell server. An abstract one is a group leader, which has member
    /// objects and holds no records of its own.
    /// </summary>
    public class BusinessObject
    {
        public BusinessObject(string name, string displayName, bool isAbstract)
        {
            Name = name;
            DisplayName = displayName;
            IsAbstract = isAbstract;
        }

        public string Name { get; }

        public string DisplayName { get; }

        public bool IsAbstract { get; }
    }
}
