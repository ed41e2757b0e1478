using System.Collections.Generic;
using Evmeto.Cherwell.Library.Data;

namespace Evmeto.Cherwell.Library.Domain
{
    /// <summary>
    /// Cherwell API Client Interface
    /// </summary>
    public interface ICherwellClient
    {
        /// <summary>
        /// Create a new record in the Cherwell server with the Business Object Id <c>objectName</c>,
        /// with the requested field values.
        /// </summary>
        /// <param name="objectName">
        /// The name of the Cherwell Business Object in which to store the new record
        /// </param>
        /// <param name="values">Dictionary containing field name/field value parameters.</param>
        string NewRecord(string objectName, IDictionary<string, string> values);

        /// <summary>
        /// Set the values of the record with the specified <c>recordId</c>,
        /// with the requested field values.
        /// </summary>
        /// <param name="objectName">
        /// The name of the Cherwell Business Object on which the record resides
        /// </param>
        /// <param name="recordId">
        /// The record to update
        /// </param>
        /// <param name="values">
        /// Dictionary containing field name/field value parameters.
        /// </param>
        void SetRecord(string objectName, string recordId, IDictionary<string, string> values);

        /// <summary>
        /// Delete a record from the Cherwell server
        /// </summary>
        /// <param name="objectName">
        /// The name of the Cherwell Business Object on which the record resides
        /// </param>
        /// <param name="recordId">
        /// The record to delete
        /// </param>
        void DeleteRecord(string objectName, string recordId);

        /// <summary>
        /// Issue a GET request to write an existing Cherwell bus ob record into the PowerShell pipline
        /// </summary>
        /// <param name="getRecordData">
        /// Record information such as the bus ob, query type, field list, and so on
        /// </param>
        IEnumerable<IBusinessObjectRecord> GetRecord(GetRecordData getRecordData);

        /// <summary>
        /// Issue a GET request for a specific Cherwell bus ob record into the PowerShell pipline
        /// </summary>
        /// <param name="objectName">
        /// The name of the Cherwell Business Object on which the record resides
        /// </param>
        /// <param name="recordId">
        /// The record to search for
        /// </param>
        IBusinessObjectRecord GetRecord(string objectName, string recordId);

        /// <summary>
        /// Upload an attachment to a Cherwell record
        /// </summary>
        IBusinessObjectAttachment UploadAttachmentContent(UploadAttachmentData uploadAttachmentData);

        /// <summary>
        /// Download specific attachment
        /// </summary>
        /// <param name="objectName">
        /// The name of the Cherwell Business Object on which the record resides
        /// </param>
        /// <param name="recordId">
        /// The record hosting the attachment
        /// </param>
        /// <param name="attachmentId">Attachment ID</param>
        byte[] DownloadAttachmentContent(string objectName, string recordId, string attachmentId);

        /// <summary>
        /// Get a list of the available Cherwell Business Objects in the server
        /// </summary>
        IEnumerable<IBusinessObjectSummary> GetObjectSummaries();

        /// <summary>
        /// Get metadata about the fields exposed by the requested object.
        /// </summary>
        /// <param name="objectName">
        /// The name or GUID of the Cherwell Business Object for which to retrieve field definitions.
        /// </param>
        /// <remarks>
        /// <para>This command only returns metadata, not customer data!</para>
        /// </remarks>
        IEnumerable<IBusinessObjectFieldDefinition> GetFieldDefinitionItems(string objectName);

        /// <summary>
        /// Retrieves the valid value list of a field using the values already provided
        /// </summary>
        IEnumerable<string> GetFieldValidValues(string fieldId, IDictionary<string, string> values);

        /// <summary>
        /// Retrieves the attachments information of a specified record
        /// </summary>
        /// <param name="objectName">
        /// The name or GUID of the Cherwell Business Object to which the record belongs
        /// </param>
        /// <param name="recordId">
        /// The unique identifier of the object
        /// </param>
        /// <returns>Attachments information of a record</returns>
        IEnumerable<IBusinessObjectAttachment> GetAttachmentInfo(string objectName,
            string recordId);

        /// <summary>
        /// Log in to the Cherwell server and get a temporary access token (of type <see cref="ICherwellToken"/>)
        /// </summary>
        /// <param name="connection">
        /// The server URI, credentials and timezone settings needed to log in to the Cherwell server
        /// </param>
        ICherwellToken Login(ConnectionProperties connection);

        /// <summary>
        /// Refresh a temporary access token to extend its validity.
        /// </summary>
        ICherwellToken RefreshToken(ConnectionProperties connection, string token);

        /// <summary>
        /// Gets the connection information provided when <see cref="Login"/> was called. PreInvoke commands
        /// are able to modify this in the pipeline as required for a specific set of commands.
        /// </summary>
        ConnectionProperties Connection { get; }
    }
}
