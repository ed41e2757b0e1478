/*
 * Wraps a non-null attachment contract from the generated API model behind
 * IBusinessObjectAttachment. Each property reads straight from the wrapped object on every access,
 * so later changes to that object show through.
 */
using IO.Swagger.Model;
using System;

namespace Evmeto.Cherwell.Library.Data
{
    public class BusinessObjectAttachment : IBusinessObjectAttachment
    {
        private readonly TrebuchetWebApiDataContractsBusinessObjectAttachment _attachment;

        public BusinessObjectAttachment(TrebuchetWebApiDataContractsBusinessObjectAttachment attachment)
        {
            if (attachment == null)
            {
                throw new ArgumentNullException(nameof(attachment));
            }

            _attachment = attachment;
        }

        public string AttachmentId => _attachment.AttachmentId;

        public string AttachmentFileId => _attachment.AttachmentFileId;

        public string DisplayText => _attachment.DisplayText;

        /// <summary>
        /// FileName and FileType read the contract's AttachmentFileName and AttachmentFileType, so
        /// the names here differ from the contract's.
        /// </summary>
        public string FileName => _attachment.AttachmentFileName;

        public string FileType => _attachment.AttachmentFileType;
    }
}
