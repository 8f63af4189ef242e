/*
 * Copies locally stored items for one user into Exchange. Entries are read from a table in the
 * user's local database and each is loaded as an InternalTask. A target folder is resolved by the
 * item's CalendarName, and the item is created there unless the folder scanner already knows its
 * id or metadata id. Every outcome is reported through ItemResultsHelper.ProcessResults with code
 * 200 for created, 201 for already present and 500 for failure. The scanner's task table is
 * updated after each creation, so later entries with the same id in one run are reported as
 * present.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using mireza.Migration.Core;
using mireza.Common;
using NLog;
using Independentsoft.Exchange;

internal sealed class CalendarItemImporter : CategoryAssignerBase
{
    /// <summary>
    /// Shared with the caller: items and attachments are created through ExchangeClient, and
    /// FolderResolver's task table records what exists.
    /// </summary>
    protected mireza.Migration.ExchangeWS.ExchangeService ExchangeClient;
    protected ExchangeFolderScanner FolderResolver;
    private string userDbName;

    public CalendarItemImporter(Configuration config, mireza.Migration.ExchangeWS.ExchangeService exchangeClient, string userDbName, ExchangeFolderScanner folderResolver
        , CategoryManager categoryManager) : base(config)
    {
        ExchangeClient = exchangeClient;
        this.userDbName = userDbName;
        FolderResolver = folderResolver;
        // The category manager is stored in the base-class field rather than a field of this
        // class.
        categoryWriter = categoryManager;
    }

    private static Logger logger = LogManager.GetLogger( ResourceTextLookup.LookupString( -1681614668 ) );
    public void ImportCalendarItems( IUserStatistics status )
    {
        logger.Debug(nameof( ImportCalendarItems ));
        InternalTask item;
        IDbAccess localRepository = DbAccessFactory.Create( configuration, typeof( InternalTask ) , userDbName, true, false, false);
        // The table name comes from the resource lookup; each entry only supplies the Id used to
        // load the full item.
        TableEntry[] entries = localRepository.GetEntries( ResourceTextLookup.LookupString( -1681630738 ), userDbName );
        status.UpdateStatus( "Importing calendar items", MigrationState.InProgress );
        foreach( TableEntry entry in entries )
        {
            item = new InternalTask( configuration, userDbName );
            FolderId calendarId;
            try
            {
                // Loading and folder resolution share one try, so a failure in either is reported
                // against the entry. The message uses the item's Title, which is whatever it holds
                // when the failure happened.
                item.Load( entry.Id );
                //handle this item
                calendarId = FolderResolver.GetTasksFolder( item.CalendarName );
            }
            catch( Exception ex )
            {
                ItemResultsHelper.ProcessResults( configuration, localRepository, status,
                    new BatchResult[ ]{new BatchResult( entry.Id, 500
                    , ex.Message, string.Format(ResourceTextLookup.LookupString( -1681631053 ), item.Title), null,null)},
                    MessageType.Appointment
                    , userDbName );
                // A failed entry is skipped so the remaining entries are still imported.
                continue;
            }

            ProcessCalendarEntry( item, status, localRepository, calendarId );
        }
    }

    private void ProcessCalendarEntry( mireza.Migration.Core.InternalTask inetTask, IUserStatistics status, mireza.Common.IDbAccess localRepository, FolderId calendarId )
    {
        try
        {
            // Checking both the item id and its metadata id catches items already created under
            // either key.
            if( FolderResolver.ContainsTask( inetTask.Id ) || FolderResolver.ContainsTask( inetTask.GetMetadataId( ) ) )
            {
                ItemResultsHelper.ProcessResults( configuration, localRepository, status,
                     new BatchResult[ ]{ new BatchResult( inetTask.Id, 201
                      , ResourceTextLookup.LookupString( -1681628501 ), string.Format(ResourceTextLookup.LookupString( -1681631053 ), inetTask.Title),null,null)},
                     MessageType.Appointment
                     , new IImportMessage[] { new ImportMessageBase( inetTask.Id, 0 )}, userDbName, false, false, true );
                return;
            }
            else
            {
                logger.Debug( "Creating event {0}", inetTask.Id );
                int i;
                TaskItemConverter exEvent = TaskItemConverter.FromInternalTask( configuration, inetTask );
                // Categories are only registered for import platforms newer than Exchange 2007.
                if( PlatformVersionHelper.IsExchangeWSImportVersionNewerThan2007( configuration.MigrationPlatformImport ) )
                {
                    AddCategories( inetTask.Categories, null );
                }

                IList<Independentsoft.Exchange.Attachment> attachments;
                mireza.Migration.Core.ItemAttachment attachment;
                // The item is created before its attachments because CreateAttachment needs the
                // created item's identifier.
                var createdEvent = ExchangeClient.CreateItem( exEvent.GetTask( ), calendarId, 0 );
                if( inetTask.Attachments.Count > 0 )
                {
                    attachments = new List<Independentsoft.Exchange.Attachment>( );
                    for( i = 0; i < inetTask.Attachments.Count; i++ )
                    {
                        attachment = inetTask.Attachments[ i ];

                        attachments.Add( new FileAttachment( attachment.Content, attachment.FileName ) );
                        // MessageSize grows by each attachment's byte length, so two attachments
                        // of 1000 and 2500 bytes add 3500 to the size reported below.
                        exEvent.MessageSize += attachment.Content.Length;
                    }
                    logger.Debug( "Creating {0} attachments", attachments.Count );
                    ExchangeClient.CreateAttachment( attachments, createdEvent, 0 );
                }
                // Recording the new item under its id makes the duplicate check above skip it if
                // the same id appears again.
                FolderResolver.GetTaskTable( )[ inetTask.Id ] = createdEvent;
                ItemResultsHelper.ProcessResults( configuration, localRepository, status,
                    new BatchResult[ ]{ new BatchResult( inetTask.Id, 200
                        , ResourceTextLookup.LookupString( -1681628565 ), string.Format(ResourceTextLookup.LookupString( -1681631053 ), inetTask.Title),null,null)},
                    MessageType.Appointment
                    , new IImportMessage[] { exEvent }, userDbName, true, false, true );
                return;
            }
        }
        catch( Exception ex )
        {
            // Any failure after folder resolution, including in item or attachment creation, is
            // reported as 500 without an import message.
            ItemResultsHelper.ProcessResults( configuration, localRepository, status,
                new BatchResult[ ]{new BatchResult( inetTask.Id, 500
                , ex.Message, string.Format(ResourceTextLookup.LookupString( -1681631053 ), inetTask.Title), null,null)},
                MessageType.Appointment
                , userDbName );
        }
    }
}
