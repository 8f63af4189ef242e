/*
 * Delegate types for reporting exceptions and processing Exchange items per folder.
 */
using System;

internal delegate void ExceptionHandler(Exception exception);

internal delegate void ItemProcessor(Independentsoft.Exchange.Item item, mireza.Migration.Core.UserStatistics statistics, FolderInfo folder);
