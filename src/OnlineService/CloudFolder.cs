/*
 * Wraps one cloud folder and forwards listing, child lookup, child creation and item fetches to
 * its storage adapter, passing this folder's CloudId as the parent where the adapter takes one.
 * Most operations come in two forms: one raises a class event through a private On… handler, and
 * the other invokes a caller-supplied callback. In both forms, files in a successful result get
 * this folder's CloudUsage before being handed on, so they inherit how the folder is used. Listing
 * requests go out at realtime priority derived from CloudUsage, and the other adapter requests go
 * out at normal priority. Results arrive only through events or callbacks.
 */
using System;
using System.Collections.Generic;

using BackItUp.Network.Common;

namespace BackItUp.OnlineService
{
	internal class CloudFolder : CloudFile, ICloudFolder
	{
		public CloudFolder(IStorageAdapter adapter) : base(adapter)
		{
		}

		/// <summary>
		/// Each event is raised whether or not the request succeeded, so subscribers must check
		/// IsSucceeded and should attach before starting the matching request.
		/// </summary>
		public event EventHandler<CloudServiceWithDataEventArgs<ChildrenParameters>> ChildrenReady;
		public event EventHandler<CloudServiceWithDataEventArgs<ICloudFile>> ChildFound;
		public event EventHandler<CloudServiceWithDataEventArgs<ICloudFile>> ChildGot;
		public event EventHandler<CloudServiceWithDataEventArgs<ICreateResult>> ChildCreated;
		public event EventHandler<CloudServiceWithDataEventArgs<ICloudFile>> ItemGot;

		public bool IsRoot
		{
			get;
			set;
		}

		/// <summary>
		/// Not assigned anywhere in this class; the listing methods deliver children only through
		/// ChildrenReady or the callback.
		/// </summary>
		public IEnumerable<ICloudFile> Children
		{
			get;
			set;
		}

		/// <summary>
		/// Exposes the adapter's paging factory so callers can build entries, such as later pages,
		/// for the IPagingEntry overload of GetChildrenAsync.
		/// </summary>
		public IPagingAdapter PagingAdapter
		{
			get
			{
				return storageAdapter.PagingAdapter;
			}
		}

		/// <summary>
		/// Event-based listing: the result is raised through ChildrenReady. Throws
		/// NotSupportedException unless the adapter's provider is EllemexStorage, because only that
		/// provider's paging entry is built here.
		/// </summary>
		public void GetChildrenAsync(int offset = 0, int maxCount = 100, SortBy sortBy = SortBy.Name_Asce, bool isShowHidden = false, string filter = null)
		{
			DiagnoseHelper.CheckReference(storageAdapter, "Storage adapter is null");

			if (storageAdapter.Provider != CloudStorageProvider.EllemexStorage)
			{
				throw new NotSupportedException("Only Ellemex Storage is supported");
			}

			// With the defaults this asks for the first 100 items sorted by name ascending, with
			// hidden items left out and no filter.
			var pagingEntry = new EllemexStoragePagingEntry
			{
				Offset = offset,
				MaxCount = maxCount,
				SortBy = sortBy,
				IsShowHidden = isShowHidden,
				Filter = filter
			};

			storageAdapter.GetChildrenAsync(CloudId,
				pagingEntry,
				OnChildrenReady,
				GetRealtimePriorityFromCloudUsage());
		}

		/// <summary>
		/// Callback form of the listing above, with the same provider restriction and defaults.
		/// </summary>
		public void GetChildrenAsync(Action<CloudServiceWithDataEventArgs<ChildrenParameters>> callback, int offset = 0, int maxCount = 100, SortBy sortBy = SortBy.Name_Asce, bool isShowHidden = false, string filter = null)
		{
			DiagnoseHelper.CheckArgument(callback, "callback");
			DiagnoseHelper.CheckReference(storageAdapter, "Storage adapter is null");

			if (storageAdapter.Provider != CloudStorageProvider.EllemexStorage)
			{
				throw new NotSupportedException("Only Ellemex Storage is supported");
			}

			var pagingEntry = new EllemexStoragePagingEntry
			{
				Offset = offset,
				MaxCount = maxCount,
				SortBy = sortBy,
				IsShowHidden = isShowHidden,
				Filter = filter
			};

			// Children are stamped with CloudUsage before the callback runs, so the callback sees
			// them ready to use; the callback is called on failure too.
			storageAdapter.GetChildrenAsync(CloudId, pagingEntry, (e) =>
			{
				if (e.IsSucceeded && e.Data != null)
				{
					foreach (ICloudFile file in e.Data.Children)
					{
						(file as CloudFile).CloudUsage = this.CloudUsage;
					}
				}

				callback(e);
			}, GetRealtimePriorityFromCloudUsage());
		}

		/// <summary>
		/// Takes any provider's paging entry, so no provider check is made; a null entry becomes
		/// the adapter's first page with maxCount 100 and offset 0.
		/// </summary>
		public void GetChildrenAsync(Action<CloudServiceWithDataEventArgs<ChildrenParameters>> callback, IPagingEntry paging)
		{
			DiagnoseHelper.CheckArgument(callback, "callback");
			if (paging == null)
			{
				paging = storageAdapter.PagingAdapter.First(100, 0);
			}

			DiagnoseHelper.CheckReference(storageAdapter, "Storage adapter is null");

			storageAdapter.GetChildrenAsync(CloudId, paging, (e) =>
			{
				if (e.IsSucceeded && e.Data != null)
				{
					foreach (ICloudFile file in e.Data.Children)
					{
						(file as CloudFile).CloudUsage = this.CloudUsage;
					}
				}

				callback(e);
			}, GetRealtimePriorityFromCloudUsage());
		}

		/// <summary>
		/// Looks up a child of this folder by name; the result arrives through ChildFound.
		/// </summary>
		public void FindChildAsync(string childName)
		{
			DiagnoseHelper.CheckArgument(childName, "childName");
			DiagnoseHelper.CheckReference(storageAdapter, "Storage adapter is null");

			storageAdapter.FindChildAsync(childName, CloudId, OnChildFound, GetNormalPriorityFromCloudUsage());
		}

		public void FindChildAsync(string childName, Action<CloudServiceWithDataEventArgs<ICloudFile>> callback)
		{
			DiagnoseHelper.CheckArgument(childName, "childName");
			DiagnoseHelper.CheckReference(storageAdapter, "Storage adapter is null");

			storageAdapter.FindChildAsync(childName, CloudId, (e) =>
			{
				if (e.IsSucceeded && e.Data != null)
				{
					(e.Data as CloudFile).CloudUsage = this.CloudUsage;
				}

				callback(e);
			}, GetNormalPriorityFromCloudUsage());
		}

		/// <summary>
		/// Fetches a child by its cloud id, scoped to this folder; the result arrives through
		/// ChildGot.
		/// </summary>
		public void GetChildAsync(string cloudId)
		{
			DiagnoseHelper.CheckArgument(cloudId, "cloudId");
			DiagnoseHelper.CheckReference(storageAdapter, "Storage adapter is null");

			storageAdapter.GetChildAsync(cloudId, CloudId, OnChildGot, GetNormalPriorityFromCloudUsage());
		}

		public void GetChildAsync(string cloudId, Action<CloudServiceWithDataEventArgs<ICloudFile>> callback)
		{
			DiagnoseHelper.CheckArgument(cloudId, "cloudId");
			DiagnoseHelper.CheckReference(storageAdapter, "Storage adapter is null");

			storageAdapter.GetChildAsync(cloudId, CloudId, (e) =>
			{
				if (e.IsSucceeded && e.Data != null)
				{
					(e.Data as CloudFile).CloudUsage = this.CloudUsage;
				}

				callback(e);
			}, GetNormalPriorityFromCloudUsage());
		}

		public void CreateChildAsync(IUploadFile file)
		{
			DiagnoseHelper.CheckArgument(file, "file");
			DiagnoseHelper.CheckReference(storageAdapter, "Storage adapter is null");

			storageAdapter.CreateChildAsync(file, CloudId, OnChildCreated, GetNormalPriorityFromCloudUsage());
		}

		/// <summary>
		/// The created file is stamped only when the result's File is a CloudFile; other results
		/// reach the callback unchanged.
		/// </summary>
		public void CreateChildAsync(IUploadFile file, Action<CloudServiceWithDataEventArgs<ICreateResult>> callback)
		{
			DiagnoseHelper.CheckArgument(file, "file");
			DiagnoseHelper.CheckReference(storageAdapter, "Storage adapter is null");

			storageAdapter.CreateChildAsync(file, CloudId, (e) =>
			{
				if (e.IsSucceeded && e.Data != null)
				{
					CloudFile cloudFile = e.Data.File as CloudFile;
					if (cloudFile != null)
					{
						cloudFile.CloudUsage = this.CloudUsage;
					}
				}

				callback(e);
			}, GetNormalPriorityFromCloudUsage());
		}

		/// <summary>
		/// Unlike GetChildAsync, no parent id is sent, so the item is fetched by its id alone; the
		/// result arrives through ItemGot.
		/// </summary>
		public void GetItemAsync(string cloudId)
		{
			DiagnoseHelper.CheckArgument(cloudId, "cloudId");
			DiagnoseHelper.CheckReference(storageAdapter, "Storage adapter is null");

			storageAdapter.GetItemAsync(cloudId, OnItemGot, GetNormalPriorityFromCloudUsage());
		}

		public void GetItemAsync(string cloudId, Action<CloudServiceWithDataEventArgs<ICloudFile>> callback)
		{
			DiagnoseHelper.CheckArgument(cloudId, "cloudId");
			DiagnoseHelper.CheckReference(storageAdapter, "Storage adapter is null");

			storageAdapter.GetItemAsync(cloudId, (e) =>
			{
				if (e.IsSucceeded && e.Data != null)
				{
					(e.Data as CloudFile).CloudUsage = this.CloudUsage;
				}

				callback(e);
			}, GetNormalPriorityFromCloudUsage());
		}

		/// <summary>
		/// Builds a CloudFile from a download URL that shares this folder's adapter; no request is
		/// made and CloudUsage is not set.
		/// </summary>
		public ICloudFile CreateFile4Restore(string downloadUrl)
		{
			return new CloudFile(downloadUrl, storageAdapter);
		}

		/// <summary>
		/// Shared completion handler for the event-based listing: stamps children on success, then
		/// raises ChildrenReady, which is skipped when nothing is subscribed.
		/// </summary>
		void OnChildrenReady(CloudServiceWithDataEventArgs<ChildrenParameters> e)
		{
			if (e.IsSucceeded && e.Data != null)
			{
				foreach (ICloudFile file in e.Data.Children)
				{
					(file as CloudFile).CloudUsage = this.CloudUsage;
				}
			}

			ChildrenReady?.Invoke(this, e);
		}

		void OnChildFound(CloudServiceWithDataEventArgs<ICloudFile> eArg)
		{
			if (eArg.IsSucceeded && eArg.Data != null)
			{
				(eArg.Data as CloudFile).CloudUsage = this.CloudUsage;
			}
			ChildFound?.Invoke(this, eArg);
		}

		void OnChildGot(CloudServiceWithDataEventArgs<ICloudFile> eArg)
		{
			if (eArg.IsSucceeded && eArg.Data != null)
			{
				(eArg.Data as CloudFile).CloudUsage = this.CloudUsage;
			}
			ChildGot?.Invoke(this, eArg);
		}

		void OnChildCreated(CloudServiceWithDataEventArgs<ICreateResult> eArg)
		{
			// As in the callback version, the created file is stamped only when it is a CloudFile.
			if (eArg.IsSucceeded && eArg.Data != null && eArg.Data.File is CloudFile cloudFile)
			{
				cloudFile.CloudUsage = this.CloudUsage;
			}
			ChildCreated?.Invoke(this, eArg);
		}

		void OnItemGot(CloudServiceWithDataEventArgs<ICloudFile> eArg)
		{
			if (eArg.IsSucceeded && eArg.Data != null)
			{
				(eArg.Data as CloudFile).CloudUsage = this.CloudUsage;
			}
			ItemGot?.Invoke(this, eArg);
		}
	}
}
