namespace Evmeto.Cherwell.Library.Data
{
    /// <summary>
    /// Metadata about a Cherwell Business Object
    /// </summary>
    public interface IBusinessObjectSummary
    {
        /// <summary>
        /// Gets the GUID identifier of the Business Object
        /// </summary>
        string BusObId { get; }

        /// <summary>
        /// Gets the name of the Business Object as it is displayed in the UI
        /// </summary>
        string DisplayName { get; }

        /// <summary>
        /// Gets the name of the Object
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Gets whether the Business Object is a group leader, which has member objects
        /// </summary>
        bool IsGroupLeader { get; }
    }
}
