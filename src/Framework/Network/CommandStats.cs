/*
 * Collects per-command timing and payload-size statistics in four buckets: an all-time total, the
 * current calendar day, the previous active day and the most recent single call.
 * CommandStats.NewCall is the entry point. It first rolls the daily bucket over when the local
 * date has changed, then replaces the last-call bucket and passes the same seven measurements to
 * the daily, total and last buckets. Each Stats bucket keeps running totals, minimums, maximums
 * and averages that it updates in place on every call, so no record of individual calls is stored.
 */
using UnityEngine;
using System;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace Framework.Network
{
	[System.Serializable]
	public class CommandStats 
	{
		private string _commandName;
		/// <summary>
		/// Local date of the current daily bucket. Only its day, month and year are compared, so
		/// the time of day stored here has no effect on rollover.
		/// </summary>
		private DateTime _lastDailyDate;
		private Stats _totalStats;
		private Stats _dailyStats;
		/// <summary>
		/// Holds the daily bucket as it stood when the date last changed. If no calls arrive for
		/// several days, it holds the last day that had calls, not the calendar day before today.
		/// </summary>
		private Stats _yesterdayStats;
		/// <summary>
		/// Replaced by a fresh Stats on every NewCall, so it only ever reflects one call, with
		/// TotalCalls equal to 1 after the first call.
		/// </summary>
		private Stats _lastStats;

		public CommandStats(string strCommand)
		{
			_commandName			= strCommand;
			// Starting at now means calls on the construction day go straight into the daily
			// bucket, and the first call on a later calendar day triggers the first rollover.
			_lastDailyDate			= DateTimeOffset.Now.DateTime;
			_totalStats				= new Stats();
			_dailyStats				= new Stats();
			_yesterdayStats			= new Stats();
			_lastStats				= new Stats();
		}

		#region getters / setters
		
		public string CommandName
		{
			get { return _commandName; }
			set { _commandName = value; }
		}
		
		public DateTime LastDailyDate
		{
			get { return _lastDailyDate; }
			set { _lastDailyDate = value; }
		}
		
		public Stats TotalStats
		{
			get { return _totalStats; }
			set { _totalStats = value; }
		}

		public Stats DailyStats
		{
			get { return _dailyStats; }
			set { _dailyStats = value; }
		}
		
		public Stats YesterdayStats
		{
			get { return _yesterdayStats; }
			set { _yesterdayStats = value; }
		}

		public Stats LastStats {
			get {
				return _lastStats;
			}
			set {
				_lastStats = value;
			}
		}

		#endregion


		/// <summary>
		/// Records one call's measurements. nSize and nSizeEncoded are stored in the FromServer
		/// fields of each bucket, while nSizeFromClient and nSizeFromClientEncoded go to the
		/// FromClient fields.
		/// </summary>
		public void NewCall(float fProcessingTimeTotal, float fProcessingTimeExcludingEncoding, bool bException, int nSize, int nSizeEncoded, int nSizeFromClient, int nSizeFromClientEncoded)
		{
			DateTime today = DateTimeOffset.Now.DateTime;
			// Compares date parts in local time. For example, a last date of 23:59 on one day and
			// a call at 00:01 on the next differ in Day, so the rollover runs even though only two
			// minutes passed.
			if (today.Day != _lastDailyDate.Day || today.Month != _lastDailyDate.Month || today.Year != _lastDailyDate.Year)
			{
				_lastDailyDate		= today;
				// The daily object itself is moved here and a new one takes its place, so the
				// yesterday bucket stops receiving calls from this point on.
				_yesterdayStats		= _dailyStats;
				_dailyStats			= new Stats();
			}

			// A new bucket is created before the NewCall calls below; reusing the old one would
			// make the last-call figures accumulate like the total.
			_lastStats = new Stats();

			// The daily and total buckets both receive every call after the rollover check, so the
			// total always counts at least as many calls as the daily bucket.
			_dailyStats.NewCall(fProcessingTimeTotal, fProcessingTimeExcludingEncoding, bException, nSize, nSizeEncoded, nSizeFromClient, nSizeFromClientEncoded);
			_totalStats.NewCall(fProcessingTimeTotal, fProcessingTimeExcludingEncoding, bException, nSize, nSizeEncoded, nSizeFromClient, nSizeFromClientEncoded);
			_lastStats.NewCall(fProcessingTimeTotal, fProcessingTimeExcludingEncoding, bException, nSize, nSizeEncoded, nSizeFromClient, nSizeFromClientEncoded);
		}

		/// <summary>
		/// Running aggregate of call counts, processing times and payload sizes. NewCall updates
		/// every field, and the public setters let callers overwrite any value directly.
		/// </summary>
		[System.Serializable]
		public class Stats
		{
			private int _nTotalCalls;
			private int _nTotalExceptions;
			
			private float _fProcessingTimeTotal;
			private float _fProcessingTimeMin;
			private float _fProcessingTimeMax;
			/// <summary>
			/// Averages are recomputed from the running total on each call rather than kept as a
			/// moving average.
			/// </summary>
			private float _fProcessingTimeAverage;

			private float _fProcessingTimeExcludingEncodingTotal;
			private float _fProcessingTimeExcludingEncodingMin;
			private float _fProcessingTimeExcludingEncodingMax;
			private float _fProcessingTimeExcludingEncodingAverage;

			private int _nSizeFromClientTotal;
			private int _nSizeFromClientMin;
			private int _nSizeFromClientMax;
			/// <summary>
			/// Integer averages are truncated toward zero by the int cast in NewCall.
			/// </summary>
			private int _nSizeFromClientAverage;

			private int _nSizeFromClientEncodedTotal;
			private int _nSizeFromClientEncodedMin;
			private int _nSizeFromClientEncodedMax;
			private int _nSizeFromClientEncodedAverage;
			
			private int _nSizeFromServerTotal;
			private int _nSizeFromServerMin;
			private int _nSizeFromServerMax;
			private int _nSizeFromServerAverage;
			
			private int _nSizeFromServerEncodedTotal;
			private int _nSizeFromServerEncodedMin;
			private int _nSizeFromServerEncodedMax;
			private int _nSizeFromServerEncodedAverage;
			
			public Stats()
			{
				//ints
				_nTotalCalls						= 0;
				_nTotalExceptions					= 0;
				
				//floats
				_fProcessingTimeTotal				= 0;
				// Sentinels: max starts at -1 and min at 1e+08, so the first recorded value
				// replaces both. A bucket with no calls still reports these sentinel values.
				_fProcessingTimeMax					= -1;
				_fProcessingTimeMin					= 1e+08f;
				_fProcessingTimeAverage				= 0;
				
				//floats
				_fProcessingTimeExcludingEncodingTotal = 0;
				_fProcessingTimeExcludingEncodingMin = 1e+08f;
				_fProcessingTimeExcludingEncodingMax = -1;
				_fProcessingTimeExcludingEncodingAverage = 0;

				//clients
				_nSizeFromClientTotal				= 0;
				// 999999999 plays the same sentinel role for the int sizes that 1e+08 plays for
				// the times.
				_nSizeFromClientMin					= 999999999;
				_nSizeFromClientMax					= -1;
				_nSizeFromClientAverage				= 0;
				
				_nSizeFromClientEncodedTotal		= 0;
				_nSizeFromClientEncodedMin			= 999999999;
				_nSizeFromClientEncodedMax			= -1;
				_nSizeFromClientEncodedAverage		= 0;

				//server
				_nSizeFromServerTotal				= 0;
				_nSizeFromServerMin					= 999999999;
				_nSizeFromServerMax					= -1;
				_nSizeFromServerAverage				= 0;
				
				_nSizeFromServerEncodedTotal		= 0;
				_nSizeFromServerEncodedMin			= 999999999;
				_nSizeFromServerEncodedMax			= -1;
				_nSizeFromServerEncodedAverage		= 0;
			}
			
			#region getters / setters
			
			public int TotalCalls
			{
				get { return _nTotalCalls; }
				set { _nTotalCalls = value; }
			}
			
			public int TotalExceptions
			{
				get { return _nTotalExceptions; }
				set { _nTotalExceptions = value; }
			}
			
			public float ProcessingTimeTotal
			{
				get { return _fProcessingTimeTotal; }
				set { _fProcessingTimeTotal = value; }
			}

			public float ProcessingTimeMax {
				get {
					return _fProcessingTimeMax;
				}
				set {
					_fProcessingTimeMax = value;
				}
			}
			
			public float ProcessingTimeMin
			{
				get { return _fProcessingTimeMin; }
				set { _fProcessingTimeMin = value; }
			}
			
			public float ProcessingTimeExcludingEncodingTotal
			{
				get { return _fProcessingTimeExcludingEncodingTotal; }
				set { _fProcessingTimeExcludingEncodingTotal = value; }
			}
			
			public float ProcessingTimeAverage
			{
				get { return _fProcessingTimeAverage; }
				set { _fProcessingTimeAverage = value; }
			}
			
			public float ProcessingTimeExcludingEncodingMax
			{
				get { return _fProcessingTimeExcludingEncodingMax; }
				set { _fProcessingTimeExcludingEncodingMax = value; }
			}
			
			public float ProcessingTimeExcludingEncodingMin
			{
				get { return _fProcessingTimeExcludingEncodingMin; }
				set { _fProcessingTimeExcludingEncodingMin = value; }
			}
			
			public float ProcessingTimeExcludingEncodingAverage
			{
				get { return _fProcessingTimeExcludingEncodingAverage; }
				set { _fProcessingTimeExcludingEncodingAverage = value; }
			}

			public int SizeFromClientTotal
			{
				get { return _nSizeFromClientTotal; }
				set { _nSizeFromClientTotal = value; }
			}
			
			public int SizeFromClientMin
			{
				get { return _nSizeFromClientMin; }
				set { _nSizeFromClientMin = value; }
			}
			
			public int SizeFromClientMax
			{
				get { return _nSizeFromClientMax; }
				set { _nSizeFromClientMax = value; }
			}
			
			public int SizeFromClientAverage
			{
				get { return _nSizeFromClientAverage; }
				set { _nSizeFromClientAverage = value; }
			}

			public int SizeFromClientEncodedTotal
			{
				get { return _nSizeFromClientEncodedTotal; }
				set { _nSizeFromClientEncodedTotal = value; }
			}
			
			public int SizeFromClientEncodedMin
			{
				get { return _nSizeFromClientEncodedMin; }
				set { _nSizeFromClientEncodedMin = value; }
			}
			
			public int SizeFromClientEncodedMax
			{
				get { return _nSizeFromClientEncodedMax; }
				set { _nSizeFromClientEncodedMax = value; }
			}
			
			public int SizeFromClientEncodedAverage
			{
				get { return _nSizeFromClientEncodedAverage; }
				set { _nSizeFromClientEncodedAverage = value; }
			}


			public int SizeFromServerTotal
			{
				get { return _nSizeFromServerTotal; }
				set { _nSizeFromServerTotal = value; }
			}
			
			public int SizeFromServerMin
			{
				get { return _nSizeFromServerMin; }
				set { _nSizeFromServerMin = value; }
			}
			
			public int SizeFromServerMax
			{
				get { return _nSizeFromServerMax; }
				set { _nSizeFromServerMax = value; }
			}
			
			public int SizeFromServerAverage
			{
				get { return _nSizeFromServerAverage; }
				set { _nSizeFromServerAverage = value; }
			}
			
			public int SizeFromServerEncodedTotal
			{
				get { return _nSizeFromServerEncodedTotal; }
				set { _nSizeFromServerEncodedTotal = value; }
			}
			
			public int SizeFromServerEncodedMin
			{
				get { return _nSizeFromServerEncodedMin; }
				set { _nSizeFromServerEncodedMin = value; }
			}
			
			public int SizeFromServerEncodedMax
			{
				get { return _nSizeFromServerEncodedMax; }
				set { _nSizeFromServerEncodedMax = value; }
			}
			
			public int SizeFromServerEncodedAverage
			{
				get { return _nSizeFromServerEncodedAverage; }
				set { _nSizeFromServerEncodedAverage = value; }
			}
			
			#endregion
			
			
			/// <summary>
			/// Updates all aggregates from one call in place. TotalCalls is incremented first, so
			/// every average below divides by a count of at least one.
			/// </summary>
			public void NewCall(float fProcessingTimeTotal, float fProcessingTimeExcludingEncoding, bool bException, int nSize, int nSizeEncoded, int nSizeFromClient, int nSizeFromClientEncoded)
			{
				_nTotalCalls++;
				_nTotalExceptions	= (bException ? (_nTotalExceptions+1) : _nTotalExceptions);
				
				_fProcessingTimeTotal	+= fProcessingTimeTotal;
				// Each value is compared with the current extremes. For example, times 0.2 then
				// 0.5 give min 0.2 and max 0.5, and the first call overwrites both sentinels.
				_fProcessingTimeMin		= (fProcessingTimeTotal < _fProcessingTimeMin ? (fProcessingTimeTotal) : _fProcessingTimeMin);
				_fProcessingTimeMax		= (fProcessingTimeTotal > _fProcessingTimeMax ? (fProcessingTimeTotal) : _fProcessingTimeMax);
				// Example: totals of 0.2 and 0.5 over 2 calls give an average of 0.35.
				_fProcessingTimeAverage	= _fProcessingTimeTotal / _nTotalCalls;
				
				_fProcessingTimeExcludingEncodingTotal += fProcessingTimeExcludingEncoding;
				_fProcessingTimeExcludingEncodingMin = (fProcessingTimeExcludingEncoding < _fProcessingTimeExcludingEncodingMin ? (fProcessingTimeExcludingEncoding) : _fProcessingTimeExcludingEncodingMin);
				_fProcessingTimeExcludingEncodingMax = (fProcessingTimeExcludingEncoding > _fProcessingTimeExcludingEncodingMax ? (fProcessingTimeExcludingEncoding) : _fProcessingTimeExcludingEncodingMax);
				_fProcessingTimeExcludingEncodingAverage = _fProcessingTimeExcludingEncodingTotal / _nTotalCalls;
				
				// The server-side fields take the nSize arguments, in the same order in which
				// CommandStats.NewCall passes them.
				_nSizeFromServerTotal	+= nSize;
				_nSizeFromServerMin		= (nSize < _nSizeFromServerMin ? (nSize) : _nSizeFromServerMin);
				_nSizeFromServerMax		= (nSize > _nSizeFromServerMax ? (nSize) : _nSizeFromServerMax);
				// The float division result is then truncated. A total of 10 bytes over 3 calls
				// gives 3.33, stored as 3.
				_nSizeFromServerAverage	= (int)((float)_nSizeFromServerTotal / (float)_nTotalCalls);
				
				_nSizeFromServerEncodedTotal	+= nSizeEncoded;
				_nSizeFromServerEncodedMin		= (nSizeEncoded < _nSizeFromServerEncodedMin ? (nSizeEncoded) : _nSizeFromServerEncodedMin);
				_nSizeFromServerEncodedMax		= (nSizeEncoded > _nSizeFromServerEncodedMax ? (nSizeEncoded) : _nSizeFromServerEncodedMax);
				_nSizeFromServerEncodedAverage	= (int)((float)_nSizeFromServerEncodedTotal / (float)_nTotalCalls);

				//client side
				_nSizeFromClientTotal	+= nSizeFromClient;
				_nSizeFromClientMin		= (nSizeFromClient < _nSizeFromClientMin ? (nSizeFromClient) : _nSizeFromClientMin);
				_nSizeFromClientMax		= (nSizeFromClient > _nSizeFromClientMax ? (nSizeFromClient) : _nSizeFromClientMax);
				_nSizeFromClientAverage	= (int)((float)_nSizeFromClientTotal / (float)_nTotalCalls);
				
				_nSizeFromClientEncodedTotal	+= nSizeFromClientEncoded;
				_nSizeFromClientEncodedMin		= (nSizeFromClientEncoded < _nSizeFromClientEncodedMin ? (nSizeFromClientEncoded) : _nSizeFromClientEncodedMin);
				_nSizeFromClientEncodedMax		= (nSizeFromClientEncoded > _nSizeFromClientEncodedMax ? (nSizeFromClientEncoded) : _nSizeFromClientEncodedMax);
				_nSizeFromClientEncodedAverage	= (int)((float)_nSizeFromClientEncodedTotal / (float)_nTotalCalls);
			}
		}
	}

}
