using System;
using System.Collections.Generic;
using UnityEngine;

namespace Briralix.CloudHelper
{
	/// <summary>
	/// Base of the cloud save services. Save, read and delete requests are queued and run one at a
	/// time: a service calls NextRequest(true) when the running one is done, the next one starts,
	/// and once the queue is empty the finish callback from Initialize runs. While the app is in
	/// the background no new request is started.
	/// </summary>
	public abstract class ISyncWrapper : MonoBehaviour
	{
		public abstract class RequestInfo
		{
			public readonly string FileName;

			protected RequestInfo(string fileName)
			{
				FileName = fileName;
			}
		}

		public class SaveRequestInfo : RequestInfo
		{
			public readonly byte[] Data;
			public readonly TimeSpan Date;
			public readonly Action<string, bool> Callback;

			public SaveRequestInfo(string fileName, byte[] data, TimeSpan date, Action<string, bool> callback) : base(fileName)
			{
				Data = data;
				Date = date;
				Callback = callback;
			}
		}

		public class ReadRequestInfo : RequestInfo
		{
			public readonly Action<string, TimeSpan, byte[]> Callback;

			public ReadRequestInfo(string fileName, Action<string, TimeSpan, byte[]> callback) : base(fileName)
			{
				Callback = callback;
			}
		}

		public class DeleteRequestInfo : RequestInfo
		{
			public readonly Action<string, bool> Callback;

			public DeleteRequestInfo(string fileName, Action<string, bool> callback) : base(fileName)
			{
				Callback = callback;
			}
		}

		protected Action _finishCallback;

		private readonly Queue<RequestInfo> _requests = new Queue<RequestInfo>();
		private bool _running;
		private bool _inBackground;

		public abstract bool Authenticated { get; }

		public abstract void Initialize(Action initCallback, Action finishCallback);

		public abstract void GetAllRecords(Action<Dictionary<string, TimeSpan>> callback);

		public abstract void DeleteAllRecords();

		protected abstract void SaveRecord(SaveRequestInfo requestInfo);

		protected abstract void ReadRecord(ReadRequestInfo requestInfo);

		protected abstract void DeleteRecord(DeleteRequestInfo requestInfo);

		public void SaveRecord(string fileName, byte[] data, TimeSpan date, Action<string, bool> callback)
		{
			AddToRequestList(new SaveRequestInfo(fileName, data, date, callback));
		}

		public void ReadRecord(string fileName, Action<string, TimeSpan, byte[]> callback)
		{
			AddToRequestList(new ReadRequestInfo(fileName, callback));
		}

		public void DeleteRecord(string fileName, Action<string, bool> callback)
		{
			AddToRequestList(new DeleteRequestInfo(fileName, callback));
		}

		public void ApplicationInBackground(bool inBackground)
		{
			_inBackground = inBackground;
			NextRequest(false);
		}

		protected void AddToRequestList(RequestInfo requestInfo)
		{
			_requests.Enqueue(requestInfo);
			NextRequest(false);
		}

		/// <summary>
		/// finished: the running request is done and leaves the queue. Does nothing while another
		/// request runs or the app is in the background.
		/// </summary>
		protected void NextRequest(bool finished)
		{
			if (finished && _running)
			{
				_running = false;
				_requests.Dequeue();
				if (_requests.Count == 0 && _finishCallback != null)
				{
					_finishCallback();
				}
			}

			if (_running || _inBackground || _requests.Count == 0)
			{
				return;
			}

			_running = true;
			var requestInfo = _requests.Peek();
			if (requestInfo is SaveRequestInfo saveRequestInfo)
			{
				SaveRecord(saveRequestInfo);
			}
			else if (requestInfo is ReadRequestInfo readRequestInfo)
			{
				ReadRecord(readRequestInfo);
			}
			else
			{
				DeleteRecord((DeleteRequestInfo)requestInfo);
			}
		}
	}
}
