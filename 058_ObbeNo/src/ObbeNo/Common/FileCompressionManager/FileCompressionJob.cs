/*
 * Describes one zip job: the target zip path, what to do if that file already exists, whether the
 * sources are deleted afterwards, the worker thread priority, and a list of file or directory
 * items. Items are keyed by ItemID, so adding a path that is already present is ignored. Removing
 * by ID or by instance leaves the list unchanged when nothing matches.
 */
using MelveVia.Grpc.Common.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace PoweredBy.Common.FileCompressionManager
{
	/// <summary>
	/// The job of zipping up a collection of local system files and storing them at local system location
	/// </summary>
	public class FileCompressionJob
	{
		public string JobID { get; set; }
		public string ConfigurationName { get; set; }
		public DateTime CreatedAt { get; set; }
		public DateTime StartedAt { get; set; }
		public DateTime CompletedAt { get; set; }
		public string ZipFileName { get; set; }

		public FileCompressionJob()
		{
			// Records local time at construction; StartedAt and CompletedAt keep their default
			// value until they are set elsewhere.
			CreatedAt = DateTime.Now;
		}

		public bool DeleteZippedFiles { get; set; }
		public ZipFileTargetExistsStrategyType ZipTargetStrategy { get; set; }
		public FileCompressionJobStatus Status { get; set; }

		public ThreadPriority WorkerThreadPriority { get; set; }

		private List<FileCompressionItem> jobItems = new List<FileCompressionItem>();
		public IEnumerable<FileCompressionItem> JobItems
		{
			get
			{
				return jobItems;
			}
		}

		public void AddJobItem(string fullFileName, FileCompressionItemType jobItemType)
		{
			var fileCompressionItem = new FileCompressionItem
			{
				ItemID = fullFileName,
				ItemType = jobItemType
			};
			AddJobItem(fileCompressionItem);
		}

		public void AddJobItem(FileCompressionItem jobItem)
		{
			var newFile = jobItem;
			if (jobItems == null) jobItems = new List<FileCompressionItem>();
			// Matching uses ItemID only, so a second item with the same path is dropped even if
			// its type or status differs.
			var exists = jobItems.Any(e => e.ItemID == newFile.ItemID);
			if (!exists) jobItems.Add(newFile);
		}

		public void RemoveAllJobItems()
		{
			if (jobItems == null)
			{
				jobItems = new List<FileCompressionItem>();
				return;
			}
			jobItems.Clear();
		}

		public void RemoveJobItem(string itemID)
		{
			if (jobItems == null) return;
			var fileItem = jobItems.FirstOrDefault(e => e.ItemID == itemID);
			if (fileItem != null) RemoveJobItem(fileItem);
		}

		public void RemoveJobItem(FileCompressionItem jobItem)
		{
			if (jobItem == null) return;
			if (jobItems.Contains(jobItem)) jobItems.Remove(jobItem);
		}
	}
}
