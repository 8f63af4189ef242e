/*
 * Contract for saving migrated items to cloud storage, with one Save method for each kind:
 * appointment, contact, document, group, mail, note and task. The appointment, mail, note and task
 * saves take a getContent delegate, so content comes through the caller's callback. Exporters are
 * IDisposable.
 */
using System;
using mireza.Migration.Core.Interfaces;

namespace mireza.Migration.Core.Storage
{
    /// <summary>
    /// A delegate that receives a single Exception.
    /// </summary>
    public delegate void CloudStorageThreadExceptionCallback(Exception ex);
    public interface ICloudStorageItemExporter : IDisposable
    {
        void SaveAppointment(InternalCloudStorageObject cloudStorageObject, InternalAppointment appointment,
            Action<InternalCloudStorageObject, InternalAppointment> getContent,string sourceFromAddress);

        void SaveContact(InternalContact contact);

        void SaveDocument(InternalDocument document, IImportMonitor importMonitor);

        void SaveGroup(InternalGroup group);

        /// <summary>
        /// The getContent delegate receives the archive flag, a Configuration, the storage service,
        /// the object name and the message.
        /// </summary>
        void SaveMail(bool isArchive, ICloudStorageService cloudStorageService, string objectName, IInternalMailMessage message,
            string domain, IImportMonitor importMonitor, Action<bool, Configuration, ICloudStorageService, string, IInternalMailMessage> getContent);

        void SaveNote(InternalCloudStorageObject cloudStorageObject, InternalNote note, Action<InternalCloudStorageObject, InternalNote> getContent);
        void SaveTask(InternalCloudStorageObject cloudStorageObject, InternalTask task, Action<InternalCloudStorageObject, InternalTask> getContent);
    }
}
