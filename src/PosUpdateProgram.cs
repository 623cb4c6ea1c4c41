/*
 * Runs as a console loop that drains a queue of POS update batches and pushes each queued UPC's
 * current price and register data to the store registers. DoWork first builds the shared static
 * services and the POS interface, then blocks in TestPosInterface until the registers answer,
 * opens the item files and starts polling. Roughly once a minute it also runs
 * ProcessAutoApplyBatches, which turns due product batches into new queue entries. Each queue
 * header goes through ProcessPosBatch, which hands every unfinished item to
 * ProcessOnePosQueueItem. That method picks a price and adjusts discountable and link data, then
 * sends the item and its linked UPCs through UpdatePOS. The two AppDb fields are created fresh for
 * every header and disposed after it, so the item methods depend on DoWork having set them first.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using System.Configuration;
using System.Drawing;
using System.Reflection;
using System.Threading;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

using CTS.Common;
using CTS.Data;
using CTS.Framework;
using SD.LLBLGen.Pro.ORMSupportClasses;
using Serilog;

using CydeRex.Store.Biz;
using CydeRex.Shared.Biz;
using CydeRex.Shared.Dal;
using CydeRex.Shared.Dal.EntityClasses;
using CydeRex.Shared.Dal.DatabaseSpecific;
using CydeRex.Shared.Dal.HelperClasses;

using CydeRex.Pos.Ibm;
using CydeRex.Data.AppDb;

#endregion Using Directives


namespace CydeRex.Store
{
	class PosUpdateProgram
	{
		#region Interface declarations
		private static string _serverAppConnectionProfile = string.Empty;
		#endregion Declarations

		#region Service declarations
		/// <summary>
		/// Shared service instances created once in DoWork and used by every static method below,
		/// so none of them may be called before DoWork has assigned them.
		/// </summary>
		private static PosQueueService _posQueueService = null;
		private static CydeRex.Store.Biz.ProductService _storeProdService = null;
		private static ProductBatchService _prodBatchService = null;
		private static CydeRex.Shared.Biz.ProductService _prodService = null;
		/// <summary>
		/// Per-batch database wrappers: DoWork creates both just before ProcessPosBatch and
		/// disposes and nulls them in its finally block, so they are only valid while a batch is
		/// being processed.
		/// </summary>
		private static AppDb _appDb = null;
		private static AppDb _appDbNoTrack = null;
		#endregion Service declarations

		#region POS interface declarations
		/// <summary>
		/// Either the IBM register interface or the null interface, chosen from the
		/// EnableNullPosInterface app setting in DoWork.
		/// </summary>
		private static IPosInterface _posInterface = null;
		#endregion POS interface declarations

		#region Variables

		/// <summary>
		/// Set once when DoWork starts; ShouldContinueRunning measures total run time from it.
		/// </summary>
		private static DateTime _startedTime;
		/// <summary>
		/// Left at DateTime.MinValue until the first auto-apply pass, so the first loop iteration
		/// always runs ProcessAutoApplyBatches; it is only updated when that method reaches its
		/// end.
		/// </summary>
		private static DateTime _lastAutoApplyCheck;
		private static DateTime _lastHeartbeat;
		private static SqlConnection _cnNoTrack;
		#endregion Variables

		[STAThread]
		static int Main(string[] args)
		{
			try
			{
				// The ConsoleApp wraps the whole run; if its mutex can't be acquired the program
				// returns -1 without doing any work.
				using (ConsoleApp ca = new ConsoleApp(args, false))
				{
                    if (ca.AcquireMutex() == false)
                        return -1;

                    return DoWork(ca);
				}
			}
			catch (Exception ex)
			{
				// Any exception that escapes DoWork, including one thrown while building the
				// ConsoleApp, is passed to the shared handler and turns into exit code -1.
				ExceptionHandler.Handle(ex);
				return -1;
			}
		}

      		static int DoWork(ConsoleApp ca)
		{

			try
			{
                // Only the exact value "Y" selects the null interface; a missing setting or any
                // other value uses the IBM 4680 interface.
                if (ConfigurationManager.AppSettings["EnableNullPosInterface"] != "Y")
                    _posInterface = new Ibm4680PosInterface();
                else
                    _posInterface = new NullPosInterface();
				// The services must exist before TestPosInterface runs, because that method
				// reports to the monitor through _posQueueService.
				_posQueueService = new PosQueueService();
				_storeProdService = new CydeRex.Store.Biz.ProductService();
				_prodBatchService = new ProductBatchService();
				_prodService = new CydeRex.Shared.Biz.ProductService();

				_startedTime = DateTime.Now;

				// test connection before starting processing
				TestPosInterface();

				// open item files at startup
				_posInterface.OpenItemFiles();

				// The outer loop only ends after at least one batch has been processed, because
				// ShouldContinueRunning is checked only on the busy path; while the queue stays
				// empty it keeps polling every 5 seconds, however long it has run.
				bool continueProcessing = true;
				while (continueProcessing)
				{
					// show heartbeat every hour
					TimeSpan ts = DateTime.Now.Subtract(_lastHeartbeat);
					// _lastHeartbeat starts at DateTime.MinValue, so the first pass logs a
					// heartbeat at once.
					if (_lastHeartbeat == DateTime.MinValue || ts.TotalHours >= 1)
					{
						Log.Debug(".");
						_lastHeartbeat = DateTime.Now;
					}

					PosMonitorMessage pmm = null;

					// auto apply batches every minute
					ts = DateTime.Now.Subtract(_lastAutoApplyCheck);
					// The strict greater-than test means auto-apply runs when more than one full
					// minute has passed since the last completed pass; any amount of time since
					// DateTime.MinValue qualifies on the first iteration.
					if (ts.TotalMinutes > 1)
						ProcessAutoApplyBatches(ca);

					// check for POS updates
					Int32 queueKey = 0;
					// A key of 0 means the queue has nothing unprocessed; the retry wrapper
					// rethrows lasting SQL failures, which end DoWork through its outer catch.
					queueKey = GetNextPosQueueHeaderId();
					
					if (queueKey == 0)
					{
						pmm = new PosMonitorMessage("No POS maintenance to send.", Color.Chocolate, Color.WhiteSmoke);
						pmm.SignalRefresh = false;
						_posQueueService.LogToMonitor(pmm);
						// On an empty queue the process forces a full collection and sleeps 5
						// seconds before polling again.
						GC.Collect(2, GCCollectionMode.Default);
						Thread.Sleep(5000);
					}
					else
					{
						// refresh settings
						ca.LoadStaticSettings();

						// Settings are reloaded before the batches are sent, so configuration
						// changes take effect at the next non-empty queue check.
						pmm = new PosMonitorMessage("Sending maintenance now.", Color.White, Color.Green);
						pmm.IsError = true;
						_posQueueService.LogToMonitor(pmm);

						int batches = 0;

						// process batches until there are no more
						while (queueKey != 0)
						{
							try
							{
								// Use AppDb database access
                                _appDb = new AppDb(CydeRex.Store.Biz.Utils.NewConnection(ConnectionType.Store), "PosUpdate");
                                // The no-tracking connection backs _appDbNoTrack, which
                                // ProcessOnePosQueueItem uses for MarkSent calls.
                                _cnNoTrack = App.Instance.Connection.NewConnection(null, "NoTrack");
                                _appDbNoTrack = new AppDb(_cnNoTrack, "PosUpdate");

								ProcessPosBatch(queueKey);
								batches++;
							}
							catch (RcoException ex)
							{
								// An RcoException from ProcessPosBatch (ProcessOnePosQueueItem
								// rethrows these unchanged) starts a recovery loop here instead of
								// ending the program.
								string origErrorMsg = String.Format("{0}", ex.Message);
								pmm = new PosMonitorMessage(origErrorMsg, Color.White, Color.Red);
								pmm.IsError = true;
								_posQueueService.LogToMonitor(pmm);
								Log.Error(ex.Message);
								DateTime downStart = DateTime.Now;
								// Starting lastEmail in 1900 makes the first failed test send an
								// email at once; after that one is sent at most every 60 minutes
								// while the connection stays down.
								DateTime lastEmail = new DateTime(1900, 1, 1);
								bool ok = false;
								// Polls every 5 seconds, resetting and re-testing the POS
								// connection, and does not leave until a test succeeds; the loop
								// then continues with the next unprocessed queue key.
								while (!ok)
								{
									Thread.Sleep(5000);
									_posInterface.ResetConnection();
									ServiceResult sr = _posInterface.TestConnection();
									if (sr.Successful)
									{
										TimeSpan connDown = DateTime.Now.Subtract(downStart);
										// Hours use TotalHours cast to int, so an outage of 26 h 3
										// m 7 s shows as "26:03:07" instead of wrapping at 24.
										string upMsg = String.Format("POS connection restored.  Was down for {0:00}:{1:00}:{2:00}",
											(int)connDown.TotalHours, connDown.Minutes, connDown.Seconds);
										pmm = new PosMonitorMessage(upMsg, Color.White, Color.Green);
										pmm.IsError = true;
										_posQueueService.LogToMonitor(pmm);
										ok = true;
									}
									else
									{
										// A failed test is reported with its exception message
										// when there is one, otherwise with the result's joined
										// messages.
										string errMsg = sr.Exception != null ? sr.Exception.Message : sr.MessagesToString();
										pmm = new PosMonitorMessage(errMsg, Color.White, Color.Red);
										pmm.IsError = true;
										_posQueueService.LogToMonitor(pmm);
										Log.Error(errMsg);
										if (DateTime.Now.Subtract(lastEmail).TotalMinutes > 60)
										{
											TimeSpan connDown = DateTime.Now.Subtract(downStart);
											// The email carries the message of the original error
											// plus the current down time, with the latest test
											// exception as its inner exception.
											Exception opsEmail = new Exception(
												String.Format("{0} [down for {1:00}:{2:00}:{3:00}]",
												origErrorMsg, (int)connDown.TotalHours, connDown.Minutes, connDown.Seconds), sr.Exception);
											ExceptionHandler.Handle(opsEmail);
											lastEmail = DateTime.Now;
										}
									}
								}
							}
							catch (Exception ex)
							{
								// Any other failure in a batch is reported to the monitor and then
								// handed to ca.ExitFatal; the 5-second pause follows that call.
								string origErrorMsg = String.Format("{0}", ex.Message);
								pmm = new PosMonitorMessage(origErrorMsg, Color.White, Color.Red);
								pmm.IsError = true;
								_posQueueService.LogToMonitor(pmm);

								ca.ExitFatal(ex);
								Thread.Sleep(5000);
							}
							finally
							{
								// Runs after success or failure, so each batch's AppDb objects are
								// disposed and the fields are nulled before the next header gets
								// new ones.
								if (_appDb != null)
									_appDb.Dispose();
								if (_appDbNoTrack != null)
									_appDbNoTrack.Dispose();
								_appDb = null;
								_appDbNoTrack = null;
							}
							queueKey = _posQueueService.GetNextUnprocessedPosQueueHeaderKey();
						}
						// The summary counts headers processed in this busy period; a header
						// counts only when ProcessPosBatch returned without throwing.
						pmm = new PosMonitorMessage(String.Format("{0:n0} POS batches applied", batches), Color.Chocolate, Color.WhiteSmoke);
						pmm.SignalRefresh = true;
						pmm.IsError = true;
						Log.Information(pmm.Text);
						_posQueueService.LogToMonitor(pmm);
						
						GC.Collect(2, GCCollectionMode.Default);

						// Checked only here, after a burst of batches, so a run stops once 60
						// minutes have passed since start and the current burst has drained.
						continueProcessing = ShouldContinueRunning();
					}
				}

				Log.Information("exiting");
				// Environment.Exit ends the process with code 0, so the return statement after it
				// does not run.
				Environment.Exit(0);
				return 0;
			}
			catch (Exception ex)
			{
				Log.Error(ex, "ERROR");
				ca.ExitFatal(ex);
				// After logging and ExitFatal, the process is killed outright so that no other
				// thread keeps it alive; the return value after it is not reached.
				Process.GetCurrentProcess().Kill();	// kill all threads
				return -1;
			}
		}

		/// <summary>
		/// Loads one queue header with its items, making up to 5 attempts with a 10-second pause
		/// between them. Any ORMQueryExecutionException is retried, but a SqlException is retried
		/// only for numbers 1205 and -2; other SQL errors are rethrown at once. Setting retryCount
		/// to -1 on success ends the loop. Example: five deadlocks in a row count retryCount down
		/// 5, 4, 3, 2, 1 to 0, and the fifth one is rethrown after about 40 seconds of waiting.
		/// </summary>
		static PosQueueHeaderEntity GetPosQueueHeaderEntity(int posQueueHeaderKey)
		{
			PosQueueHeaderEntity posQueueHeaderEntity = null;
			int retryCount = 5;
			int retries = 0;
			while (retryCount > 0)
			{
				try
				{
					if (retries > 0)
						Log.Debug(String.Format("retrying operation (retry count:{0})", retries));
					posQueueHeaderEntity = _posQueueService.GetPosQueueHeaderByHeaderKey(posQueueHeaderKey, true);
					retryCount = -1;
				}
				catch (ORMQueryExecutionException ex)
				{
					Log.Error(ex.Message);
					retryCount--;
					retries++;
					if (retryCount == 0)
						throw;
					else
					{
						Log.Debug("retry in 10 seconds...");
						Thread.Sleep(10000);
					}
				}
				catch (SqlException ex)
				{
					Log.Error(ex, ex.Message);
					// NOTE:  number 1205 is deadlock
					if (ex.Number == 1205 || ex.Number == -2)
					{
						retryCount--;
						retries++;
						if (retryCount == 0)
							throw;
						else
						{
							Log.Debug("retry in 10 seconds...");
							Thread.Sleep(10000);
						}
					}
					else
						throw;
				}
			}
			return posQueueHeaderEntity;
		}

		/// <summary>
		/// Returns the next unprocessed queue header key, where 0 means none, retrying up to 5
		/// times with 10-second pauses. Only SqlException numbers 1205 and 2 are retried; other SQL
		/// errors and every non-SQL exception go straight to the caller. The -1 initial value is
		/// never returned, because the loop only ends by a successful read or a throw.
		/// </summary>
		static int GetNextPosQueueHeaderId()
		{
			Int32 posQueueHeaderKey = -1;
			int retryCount = 5;
			int retries = 0;
			while (retryCount > 0)
			{
				try
				{
					if (retries > 0)
						Log.Debug(String.Format("retrying operation (retry count:{0})", retries));
					posQueueHeaderKey = _posQueueService.GetNextUnprocessedPosQueueHeaderKey();
					retryCount = -1;
				}
				catch (SqlException ex)
				{
					Log.Error(ex, ex.Message);
					// NOTE:  number 1205 is deadlock
					// number 2 is 'pooling has finished' (PushDB down)
					if (ex.Number == 1205 || ex.Number == 2)
					{
						retryCount--;
						retries++;
						if (retryCount == 0)
							throw;
						else
						{
							Log.Debug("retry in 10 seconds...");
							Thread.Sleep(10000);
						}
					}
					else
						throw;
				}
			}
			return posQueueHeaderKey;
		}


		/// <summary>
		/// Tests connection to POS registers
		/// Retries every minute until pos successfully responds
		/// </summary>
		static void TestPosInterface()
		{
			PosMonitorMessage pmm = null;
			// The 1900 start value makes the first failure carrying an exception send an email
			// right away; later ones within 60 minutes are only written to the error log.
			DateTime lastEmail = new DateTime(1900, 1, 1);
			// Blocks until the registers answer, checking once a minute. A failed result that
			// carries no Exception is checked again without a message.
			ServiceResult sr = _posInterface.TestConnection();
			bool warning = false;
			// downStart stays at MinValue while the connection is up and is set on the first
			// failed pass, so the down time covers every one-minute retry.
			DateTime downStart = DateTime.MinValue;
			while (!sr.Successful)
			{
				if (downStart == DateTime.MinValue)
					downStart = DateTime.Now;
				String errMessage = null;
				if (sr.Exception != null)
				{
					TimeSpan ts = DateTime.Now.Subtract(lastEmail);
					TimeSpan connDown = DateTime.Now.Subtract(downStart);
					// Message shows the exception, time down so far ("g" TimeSpan format) and the
					// next check time in sortable "s" format, which is one minute ahead to match
					// the sleep below.
					errMessage = String.Format("{0} [down for {1:g}, next check at {2:s}]", sr.Exception.Message, connDown, DateTime.Now.AddMinutes(1));
					if (ts.TotalMinutes > 60)
					{
						Exception opsEmail = new Exception(errMessage, sr.Exception);
						ExceptionHandler.Handle(opsEmail);
						lastEmail = DateTime.Now;
					}
					else
					{
						Log.Error(errMessage);
					}

					pmm = new PosMonitorMessage(errMessage, Color.White, Color.Red);
					pmm.IsError = true;
					_posQueueService.LogToMonitor(pmm);
				}
				// The connection is reset before each re-test, so every check after the first
				// starts from a fresh connection.
				Thread.Sleep(60000);
				_posInterface.ResetConnection();
				sr = _posInterface.TestConnection();
				// Marks that at least one failure happened, which decides between the "restored"
				// report (also sent through ExceptionHandler as an RcoException) and the plain
				// "up" message.
				warning = true;
			}

			if (warning)
			{
				TimeSpan connDown = DateTime.Now.Subtract(downStart);
				string msg = String.Format("POS connection restored.  Was down for {0:00}:{1:00}:{2:00}",
					(int)connDown.TotalHours, connDown.Minutes, connDown.Seconds);
				pmm = new PosMonitorMessage(msg, Color.White, Color.Green);
				pmm.IsError = true;
				_posQueueService.LogToMonitor(pmm);
				RcoException re = new RcoException(msg, 0);
				ExceptionHandler.Handle(re);
			}
			else
			{
				pmm = new PosMonitorMessage("POS connection is up.", Color.White, Color.Green);
				_posQueueService.LogToMonitor(pmm);
			}
		}

		/// <summary>
		/// Asks the batch service for batches due for auto-apply and, for each row in every
		/// returned table, creates a POS update batch. Rows whose creation fails are skipped
		/// silently. For batches found in the header table, it stamps the ON or OFF sent time,
		/// saves with a no-tracking adapter and writes an audit row. Only those rows count toward
		/// the summary, so a created batch whose header lookup returns a new entity is queued but
		/// not counted. _lastAutoApplyCheck is updated only if the whole pass finishes, so a throw
		/// here makes the next loop iteration try again.
		/// </summary>
		static void ProcessAutoApplyBatches(ConsoleApp ca)
		{
			PosMonitorMessage pmm = null;
			int applied = 0;
			ProductBatchService pbs = new ProductBatchService();
			DataSet ds = pbs.FindBatchesToAutoApply();
			foreach (DataTable dt in ds.Tables)
			{
				foreach (DataRow dr in dt.Rows)
				{
					// Direct casts: each row must carry a non-null int BatchId and non-null string
					// Description and direction, or the cast throws.
					int batchId = (int)dr["BatchId"];
					string batchDesc = (string)dr["Description"];
					string direction = (string)dr["direction"];
					ServiceResult sr = _posQueueService.CreatePosUpdateBatch(batchId, null, "PosUpdate", "PosUpdate", "AutoApply", null, ca.Assembly.GetName().Name);
					if (!sr.Successful)
						continue;
					pmm = new PosMonitorMessage(String.Format("Auto-applied batch {0:n0}: {1}.  Direction: {2}",
						batchId, batchDesc, direction), Color.White, Color.Blue);
					pmm.SignalRefresh = false;
					_posQueueService.LogToMonitor(pmm);
					Log.Information(pmm.Text);

					ProductBatchHeaderEntity pbh = pbs.GetByBatchId(batchId);
					if (!pbh.IsNew)
					{
						// Only the exact values "ON" and "OFF" stamp a sent time; any other
						// direction is still saved, audited and counted.
						if (direction == "ON")
							pbh.AutoApplyOnSentTime = DateTime.Now;
						else if (direction == "OFF")
							pbh.AutoApplyOffSentTime = DateTime.Now;

						using (DataAccessAdapter dataAccessAdapter = CydeRex.Shared.Biz.Utils.NewAdapter(ConnectionType.Store, "NoTrack"))
						{
							dataAccessAdapter.SaveEntity(pbh);
						}

						pbs.Audit(batchId, "AutoApply", String.Format("Auto-applied for '{0}'", direction), "PosUpdate", "PosUpdate", ca.Assembly.GetName().Name);
						applied++;
					}
				}
			}

			if (applied == 0)
			{
				pmm = new PosMonitorMessage("No batches to auto-apply.", Color.Chocolate, Color.WhiteSmoke);
				pmm.SignalRefresh = false;
			}
			else
			{
				String queueMessage = String.Format("{0:n0} batches auto-applied", applied);
				pmm = new PosMonitorMessage(queueMessage, Color.White, Color.Blue);
				pmm.SignalRefresh = true;
			}
			_posQueueService.LogToMonitor(pmm);

			_lastAutoApplyCheck = DateTime.Now;
		}

        static bool ShouldContinueRunning()
        {
            // Restart limit in minutes; DoWork only checks this after processing at least one
            // batch.
            TimeSpan runTime = DateTime.Now.Subtract(_startedTime);
            // restart after this much running time
            return runTime.TotalMinutes < 60;
        }

		// Loop through PosQueue objects and send them to the 4680
		public static void ProcessPosBatch(Int32 posQueueHeaderKey)
		{
			PosQueueHeaderEntity pqhe = GetPosQueueHeaderEntity(posQueueHeaderKey);
			PosMonitorMessage pmm = new PosMonitorMessage(
				String.Format("Sending POS batch {0:n0} ({1:n0} items)", pqhe.HeaderKey, pqhe.PosQueueItem.Count),
				Color.White, Color.Blue);
			pmm.SignalRefresh = true;
			_posQueueService.LogToMonitor(pmm);
			Log.Debug(pmm.Text);

			pqhe.ProcessStartTime = DateTime.Now;
			_posQueueService.SaveEntity(pqhe, true);

			// loop through the batches
			int itemCtr = 0;
			int sendCtr = 0;
			foreach (PosQueueItemEntity pqi in pqhe.PosQueueItem)
			{
				// itemCtr counts every item, skipped ones included, so the "n/total" in the log is
				// the item's position in the header, while sendCtr counts only items actually
				// handed on.
				itemCtr++;

				// skip it if it's already been done					
				if (pqi.TestOriginalFieldValueForNull(PosQueueItemFieldIndex.ProcessStopTime) == false)
					continue;

				// show what we're sending
				String logMessage = String.Format("sending {0} ({1:g0}/{2:g0})", StringUtils.FormatUpc(pqi.Upc), itemCtr, pqhe.PosQueueItem.Count);
				_posQueueService.LogToMonitor(logMessage, Color.Green, Color.White);
				Log.Information(logMessage);

				// Update one POS queue item
				ProcessOnePosQueueItem(pqi);
				sendCtr++;
			}

			pqhe.ProcessStopTime = DateTime.Now;
			_posQueueService.SaveEntity(pqhe, true);

			// log elapsed time			
			TimeSpan elapsed = pqhe.ProcessStopTime.Subtract(pqhe.ProcessStartTime);
			// Items per second uses sendCtr, for example 120 sent in 60 seconds gives 2.00; the
			// message itself reports the header's full item count, skipped items included. With
			// zero elapsed seconds the double division yields infinity or NaN rather than
			// throwing.
			double speed = Convert.ToDouble(sendCtr) / elapsed.TotalSeconds;
			string finalMessage = String.Format("{0:n0} items sent in {1:00}:{2:00}:{3:00} ({4:n2} items/sec)  Source:{5}",
				pqhe.PosQueueItem.Count, (int)elapsed.TotalHours, elapsed.Minutes, elapsed.Seconds, speed, pqhe.Source);
			pmm = new PosMonitorMessage(finalMessage, Color.Blue, Color.White);
			pmm.IsError = true;
			pmm.SignalRefresh = true;
			_posQueueService.LogToMonitor(pmm);
			Log.Information(pmm.Text);

			// Clearing and disposing the item collection lets the header's items be released
			// before the next header is loaded.
			pqhe.PosQueueItem.Clear();
			pqhe.PosQueueItem.Dispose();
			pqhe = null;
		}

		/// <summary>
		/// Prices and sends one queued UPC. Checks run in a fixed order: product on file, not
		/// "MODEL UPC", POS valid, Register4680 and ProductStore present, normal price present,
		/// pricing row found. Each failing check saves the item with a status, Successful flag and
		/// stop time, then returns. On the main path it writes the 'C' price, adjusts discountable
		/// and promo data, sets the coupon, and sends the linked UPCs and then the item itself
		/// through UpdatePOS. Only RcoException leaves this method; any other exception is recorded
		/// on the queue item.
		/// </summary>
		public static void ProcessOnePosQueueItem(PosQueueItemEntity pqi)
		{
			StringBuilder logMessage = new StringBuilder();
			ProductEntity pe = null;
			Register4680Entity reg4680 = null;
			ProductStoreEntity ps = null;
			ProductPriceEntity pp = null;
			string upc = string.Empty;

			try
			{
				// update the start time so we can monitor progress by looking at posqueueitem table
				pqi.ProcessStartTime = DateTime.Now;
				// Saved before any lookup so that an item stuck partway shows a start time with no
				// stop time in the queue table.
				_posQueueService.SaveEntity(pqi, false);

				// make sure we have as few records as possible attached to the context
				pqi.Fields.State = EntityState.Fetched;

				upc = pqi.Upc;
				pe = _prodService.GetProductByUpcWithAllDetails(upc);

				if (pe.IsNew)
				{
					string logMsg = String.Format("{0} is not on file.  Removed from front end.", upc);

					ServiceResult sr1 = _posInterface.DeleteItem(pqi.Upc);
					pqi.ProcessStatus = sr1.MessagesToString();
					pqi.Successful = true;
					pqi.ProcessStopTime = DateTime.Now;
					_posQueueService.SaveEntity(pqi);
					PosMonitorMessage pmm = new PosMonitorMessage(logMsg, Color.White, Color.Red);
					pmm.IsError = true;
					_posQueueService.LogToMonitor(pmm);
					return;
				}

				// skip MODEL UPC items (they are fixed in db via data fix procs but buy manager will insert them by itself.
				if (pe.BrandItemDescription.ToUpper() == "MODEL UPC")
				{
					string message = String.Format("{0} not sent because description is 'MODEL UPC'", StringUtils.FormatUpc(upc));				

					pqi.ProcessStatus = message;
					pqi.Successful = false;
					pqi.ProcessStopTime = DateTime.Now;
					_posQueueService.SaveEntity(pqi);
					PosMonitorMessage pmm = new PosMonitorMessage(message, Color.White, Color.Red);
					pmm.IsError = true;
					_posQueueService.LogToMonitor(pmm);

					// insert POS errors audit in audit table
					_appDb.Audit.Insert(new Audit
					{
						AuditType = AuditType.PosQueue, AuditAction = "DataFix",
						Key1 = pe.Upc, RowDescr = message,
						AppUser = pqi.PosQueueHeader.LoginName, StoreId = Settings.Shared.StoreNumber
					});
					return;
				}

				ps = _prodService.GetProductStoreEntity(pe, Settings.Shared.StoreNumber);

				// return if this item is not POS VALID
				if (ps.Posvalid == false)
				{
					// A non-POS-valid item is deleted from the registers; if the delete fails the
					// item is marked unsuccessful and returns before the batch detail is marked
					// sent.
					ServiceResult sr1 = _posInterface.DeleteItem(pqi.Upc);
					if (sr1.Successful == false)
					{
						pqi.ProcessStatus = sr1.MessagesToString();
						pqi.Successful = false;
						pqi.ProcessStopTime = DateTime.Now;
						_posQueueService.SaveEntity(pqi);
						PosMonitorMessage pmm1 = new PosMonitorMessage(sr1.MessagesToString(), Color.White, Color.Red);
						pmm1.IsError = true;
						_posQueueService.LogToMonitor(pmm1);
						return;
					}

					string logMsg = String.Format("{0} is not PosValid.  Removed from front end.", upc);
					// MarkSent is only called when the item's stored Batchid is non-null, so items
					// queued without a batch never touch batch detail rows.
					if (pqi.TestOriginalFieldValueForNull(PosQueueItemFieldIndex.Batchid) == false)
					{
						ServiceResult sr3 = _appDbNoTrack.ProductBatchDetail.MarkSent(pqi.Batchid, upc);
						logMessage.Append(sr3.MessagesToString());
					}

					pqi.ProcessStatus = logMsg;
					pqi.Successful = true;
					pqi.ProcessStopTime = DateTime.Now;
					_posQueueService.SaveEntity(pqi);
					PosMonitorMessage pmm = new PosMonitorMessage(logMsg, Color.White, Color.Red);
					pmm.IsError = true;
					_posQueueService.LogToMonitor(pmm);
					return;
				}

				// find a price entity with a price type 'C' for this upc 
				List<int> foundIndexes = pe.ProductPrice.FindMatches(new PredicateExpression(ProductPriceFields.PriceType == "C"));
				if (foundIndexes.Count > 0)
					pp = pe.ProductPrice[foundIndexes[0]];
				else
					pp = new ProductPriceEntity("C", Settings.Shared.StoreNumber, upc);

				// do some pre-testing to see if we have valid data to POS

				// make sure we have a shelftag and productstore record
				if (pe.Register4680.Count == 0)
				{
					string logMsg = String.Format("Register4680 not found for {0}", StringUtils.FormatUpc(upc));
					pqi.ProcessStatus = logMsg;
					pqi.Successful = false;
					pqi.ProcessStopTime = DateTime.Now;
					_posQueueService.SaveEntity(pqi);
					PosMonitorMessage pmm = new PosMonitorMessage(logMsg, Color.White, Color.Red);
					pmm.IsError = true;
					_posQueueService.LogToMonitor(pmm);

					// insert POS errors audit in audit table
					_appDb.Audit.Insert(new Audit
					{
						AuditType = AuditType.PosQueue, AuditAction = "DataFix",
						Key1 = pe.Upc, RowDescr = logMsg,
						AppUser = pqi.PosQueueHeader.LoginName, StoreId = Settings.Shared.StoreNumber
					});
					return;
				}

				if (pe.ProductStore.Count == 0)
				{
					string logMsg = String.Format("ProductStore not found for {0}", StringUtils.FormatUpc(upc));
					pqi.ProcessStatus = logMsg;
					pqi.Successful = false;
					pqi.ProcessStopTime = DateTime.Now;
					_posQueueService.SaveEntity(pqi);
					PosMonitorMessage pmm = new PosMonitorMessage(logMsg, Color.White, Color.Red);
					pmm.IsError = true;
					_posQueueService.LogToMonitor(pmm);

					// insert POS errors audit in audit table
					_appDb.Audit.Insert(new Audit
					{
						AuditType = AuditType.PosQueue, AuditAction = "DataFix",
						Key1 = pe.Upc, RowDescr = logMsg,
						AppUser = pqi.PosQueueHeader.LoginName, StoreId = Settings.Shared.StoreNumber
					});
					return;
				}

				// retrieve normal pricing (we need this for defaults and wic testing)
				ProductPriceEntity normalPp = _prodService.GetProductPriceEntity(pe, "N", Settings.Shared.StoreNumber);

				// make sure we have the required parts for posting
				reg4680 = pe.Register4680[0];

				if (normalPp.IsNew)
				{
					string logMsg = String.Format("{0} normal price is missing.", StringUtils.FormatUpc(upc));
					pqi.ProcessStatus = logMsg;
					pqi.Successful = false;
					pqi.ProcessStopTime = DateTime.Now;
					_posQueueService.SaveEntity(pqi);
					PosMonitorMessage pmm = new PosMonitorMessage(logMsg, Color.White, Color.Red);
					pmm.IsError = true;
					_posQueueService.LogToMonitor(pmm);

					// insert POS errors audit in audit table
					_appDb.Audit.Insert(new Audit
					{
						AuditType = AuditType.PosQueue, AuditAction = "DataFix",
						Key1 = pe.Upc, RowDescr = logMsg,
						AppUser = pqi.PosQueueHeader.LoginName, StoreId = Settings.Shared.StoreNumber
					});
					return;
				}

				string productStoreWriteResult = null;
				if (pqi.TestOriginalFieldValueForNull(PosQueueItemFieldIndex.Batchid) == false)
				{
					// Mark the productbatchdetailstore as sent so we don't send if multiple times if POSupdate is restarted
					// Make sure that the posqueueitem has a batchid before calling MarkSent to protect it from empty batchids

					// check if the batchid still exists.  should exist, but checks added to workaround an orphan record bug found in patch 4597
					ProductBatchDetail pbd = _appDb.ProductBatchDetail.Get(pqi.Batchid, pqi.Upc);
					if (pbd != null)
					{
						ServiceResult sr3 = _appDbNoTrack.ProductBatchDetail.MarkSent(pqi.Batchid, upc);
						productStoreWriteResult = sr3.MessagesToString();
					}
				}

				#region Update Pricing Entity 'C'
				string priceMethod = "";
				decimal price = 0M;
				short dealQty = 0, promoCode = 0;
				decimal dealPrice = 0;
				byte multiPriceGroup = 0;
				string couponUpc = null;
				decimal posPrice = 0.0M;
				ProductPriceEntity fap = null;
				DataTable dt = null;
				// This retry is bounded by time, not only by count. A deadlock or timeout is
				// retried every 30 seconds, but once five minutes have passed since this point the
				// SqlException is rethrown. The fifth failed attempt rethrows it as well.
				DateTime maxTime = DateTime.Now.AddMinutes(5);	// max time to retry

				// find the most immediate batch (with normal pricing as a last resort)
				int retryCount = 5;
				int retries = 0;
				while (retryCount > 0)
				{
					try
					{
						if (retries > 0)
							Log.Debug(String.Format("retrying operation (retry count:{0})", retries));
						dt = _storeProdService.FindLowestPriceByUpc(upc);
						retryCount = -1;
					}
					catch (SqlException ex)
					{
						Log.Error(ex, ex.Message);
						// NOTE:  number 1205 is deadlock
						if (ex.Number == 1205 || ex.Number == -2)
						{
							retryCount--;
							retries++;
							// The five-minute limit is checked only after a deadlock or timeout,
							// so a long-running query that finally fails after the deadline is
							// rethrown even if attempts remain.
							if (retryCount == 0 || DateTime.Now > maxTime)
								throw;

							Log.Debug("retry in 30 seconds...");
							Thread.Sleep(30000);
						}
						else
							throw;
					}
				}

				int batchId = 0;

				using (dt)
				{
					// An empty result means neither a batch nor a normal price could be found for
					// the UPC, and the item fails with a DataFix audit row.
					if (dt.Rows.Count == 0)
					{
						string logMsg = String.Format("Unable to determine pricing for {0}", StringUtils.FormatUpc(upc));
						pqi.ProcessStatus = logMsg;
						pqi.Successful = false;
						pqi.ProcessStopTime = DateTime.Now;
						_posQueueService.SaveEntity(pqi);
						PosMonitorMessage pmm = new PosMonitorMessage(logMsg, Color.White, Color.Red);
						pmm.IsError = true;
						_posQueueService.LogToMonitor(pmm);

						// insert POS errors audit in audit table
						_appDb.Audit.Insert(new Audit
						{
							AuditType = AuditType.PosQueue, AuditAction = "DataFix",
							Key1 = upc, RowDescr = logMsg,
							AppUser = pqi.PosQueueHeader.LoginName, StoreId = Settings.Shared.StoreNumber
						});
						return;
					}

					// Only the first row is used; the column names read below must be present in
					// the rows FindLowestPriceByUpc returns.
					DataRow dr = dt.Rows[0];

					bool hasNoPrice = false;
					foundIndexes = pe.ProductPrice.FindMatches(new PredicateExpression(ProductPriceFields.PriceType == "N"));
					if (foundIndexes.Count > 0)
						fap = pe.ProductPrice[foundIndexes[0]];
					else
						hasNoPrice = true;

					// make sure we at least have a normal price to work from
					if (dr["batchid"] == DBNull.Value && hasNoPrice)
					{
						string logMsg = String.Format("Normal price not found for {0}", StringUtils.FormatUpc(upc));
						pqi.ProcessStatus = logMsg;
						pqi.Successful = false;
						pqi.ProcessStopTime = DateTime.Now;
						_posQueueService.SaveEntity(pqi);
						PosMonitorMessage pmm = new PosMonitorMessage(logMsg, Color.White, Color.Red);
						pmm.IsError = true;
						_posQueueService.LogToMonitor(pmm);

						// insert POS errors audit in audit table
						_appDb.Audit.Insert(new Audit
						{
							AuditType = AuditType.PosQueue, AuditAction = "DataFix",
							Key1 = upc, RowDescr = logMsg,
							AppUser = pqi.PosQueueHeader.LoginName, StoreId = Settings.Shared.StoreNumber
						});
						return;
					}

					// if we don't have a batch, use the normal price
					if (dr["batchid"] == DBNull.Value)
					{
						batchId = 0;
						logMessage.Append(", normal price");
						priceMethod = fap.PriceMethod;
						price = fap.Price;
						dealQty = fap.DealQty;
						if (dealQty == 0) dealQty = 1;
						dealPrice = fap.DealPrice;
						multiPriceGroup = fap.MultiPriceGroup;

						posPrice = price / dealQty;
					}
					else
					{
						// Batch path: values come from the batch columns; deal price and coupon
						// are optional, and posPrice stays 0 unless scan_price is non-null.
						batchId = (int)dr["batchid"];
						logMessage.AppendFormat(", from batchid {0:n0}", dr["batchid"]);
						priceMethod = (string)dr["batch_price_method"];
						price = (decimal)dr["batch_price"];
						dealQty = (short)dr["batch_multiple"];
						if (dealQty == 0) dealQty = 1;
						dealPrice = 0;
						if (dr["batch_deal_price"] != DBNull.Value)
							dealPrice = (decimal)dr["batch_deal_price"];
						multiPriceGroup = (byte)dr["batch_multi_price_group"];
						promoCode = (short)dr["batch_promo_code"];
						if (dr["coupon_upc"] != DBNull.Value)
							couponUpc = (string)dr["coupon_upc"];
						if (dr["scan_price"] != DBNull.Value)
							posPrice = (decimal)dr["scan_price"];
					}
				}
				#endregion Pricing

				#region WIC balance check
				// special test for wic items to see if price changed during batch apply
				if (ps.Wic)
				{
					// The WIC check reads pp's price before it is overwritten below, so it
					// compares the previous 'C' unit price with the new one; for example an old 2
					// for 3.00 (1.50) against a new 1.40 writes an audit with OldVal 1.50 and
					// NewVal 1.40.
					decimal wicPrice = MathUtils.SafeDivide(pp.Price,pp.DealQty,2);
					if (Math.Round(posPrice, 2) != wicPrice)
					{
						_appDb.Audit.Insert(new Audit
						{
							AuditType = AuditType.PosQueue, AuditAction = "WIC",
							Key1 = upc, ColName = "UnitPrice", NewVal = String.Format("{0:n2}",posPrice), OldVal = String.Format("{0:n2}",wicPrice),
							AppUser = pqi.PosQueueHeader.LoginName, HostName = Environment.MachineName, StoreId = Settings.Shared.StoreNumber,
							RowDescr = String.Format("Normal Price: {0}/{1:n2}", fap.DealQty, fap.Price)
						});
					}
				}
				#endregion WIC balance check

				#region Update POS Queue for UpcBasics, ProductPrice AND ProductPriceDetail and Audit record
				// update the normal pricing record
				pp.PriceMethod = priceMethod;
				pp.Price = price;
				pp.DealQty = dealQty;
				pp.DealPrice = dealPrice;
				pp.MultiPriceGroup = multiPriceGroup;

				pp.AuditSource = Assembly.GetEntryAssembly().GetName().Name;
				_prodService.SaveEntity(pp);
				#endregion ProductPrice and Audit record

				#region Update ProductBatchDetailStore / IN PROCESS ITEM UPDATE (pp. 239-240, Meeting Notes, v2013-08-15)
				// if we sent a batch not the normal '0', see if we need to turn on/off the discountable flag
				// only for live control discountable batches (for now, just regular batches) that start today or earlier and end today or later
				if (pqi.TestOriginalFieldValueForNull(PosQueueItemFieldIndex.Batchid) == false)
				{
					// Uses the queue item's own batch, not the batch picked for pricing, to decide
					// on the discountable changes below.
					ProductBatchHeaderEntity pbh = _prodBatchService.GetByBatchId(pqi.Batchid);
					if (!pbh.IsNew)
					{
						// These changes only apply when the batch has a non-null discountable
						// value and its in-process-updates flag is set to 1.
						if (!pbh.TestCurrentFieldValueForNull(ProductBatchHeaderFieldIndex.BatchDiscountable) &&
							pbh.TestCurrentFieldValueForNull(ProductBatchHeaderFieldIndex.ShowInProcessItemUpdates) == false)
						{
							if (pbh.ShowInProcessItemUpdates == 1)
							{
                                bool forceDiscountable = false;
                                bool restoreDiscountable = false;
								// Three cases: an ended batch only restores; a started batch
								// forces off, but restores instead when this UPC is not in its
								// details; a batch that has not started sets neither flag and
								// changes nothing.
								if (pbh.EndDate < DateTime.Today)
								{
                                    // Batch has ENDED -- Force turn off of discountable and remove any ProductBatchDetailStore records
									forceDiscountable = true;
									restoreDiscountable = true;                                    
								}
								else if (pbh.StartDate <= DateTime.Today)
								{
									forceDiscountable = true;
									restoreDiscountable = false;

									// if this upc doesnt belong in the batch, turn discountable back on
									ProductBatchDetailEntity pbd = _prodBatchService.GetDetailByBatchIdUpc(pbh.BatchId, upc);
									if (pbd.IsNew)
										restoreDiscountable = true;
								}
								
								if (forceDiscountable && !restoreDiscountable)
								{
									// The store-level row records what was done when discountable
									// was turned off. EnableDiscountableAtBatchEnd true means it
									// was on and this run turned it off; false means it was
									// already off. An existing row leaves everything as it is, so
									// a repeated run does not flip the flag again.
									ProductBatchDetailStore pbs = _appDb.ProductBatchDetailStore.Get(pbh.BatchId, Settings.Shared.StoreNumber, upc);
									if (reg4680.Discountable && pbs == null)
									{
										// only update if it's ON
										// Insert productbatchdetailstore with record that means "Turned Off Discountable for this batch"
										if (pbs == null)
										{
											_appDb.ProductBatchDetailStore.Insert(new ProductBatchDetailStore
											{
												BatchId = pbh.BatchId,
												StoreId = Settings.Shared.StoreNumber,
												Upc = upc,
												EnableDiscountableAtBatchEnd = true
											});
										}

										logMessage.Append(", Discountable turned off");
										reg4680.Discountable = false;
										reg4680.AuditSource = Assembly.GetEntryAssembly().GetName().Name;
										_prodService.SaveEntity(reg4680, true);
									}
									else if (pbs == null)
									{
										// Insert productbatchdetailstore with record that means "Did not Turn Off Discountable for this batch"
										_appDb.ProductBatchDetailStore.Insert(new ProductBatchDetailStore
										{
											BatchId = pbh.BatchId,
											StoreId = Settings.Shared.StoreNumber,
											Upc = upc,
											EnableDiscountableAtBatchEnd = false
										});
									}
								}
								else if (restoreDiscountable && !reg4680.Discountable)
								{
									// only update if it's OFF
									if (_prodBatchService.CheckActiveControlDiscountableBatchExists(upc))
									{
										// Other active control discountable batches exist, leave discountable as-is
										logMessage.Append(", No active ControlDiscount batches, Discountable remains as-is");
									}
									else
									{
										ProductBatchDetailStore pbs = _appDb.ProductBatchDetailStore.Get(pbh.BatchId, Settings.Shared.StoreNumber, upc);
										if(pbs != null)
										{
											// only update if it's OFF
											// Remove productbatchdetailstore rows for that batch
											// Only turn Discountable on if the productbatchdetailstore record has the EnableDiscountableAtBatchEnd flag set to true
											if (pbs.EnableDiscountableAtBatchEnd)
											{
												logMessage.Append(", Discountable restored to ON");
												reg4680.Discountable = true;
												reg4680.AuditSource = Assembly.GetEntryAssembly().GetName().Name;
												_prodService.SaveEntity(reg4680, true);
											}

											_appDb.ProductBatchDetailStore.Delete(pbs);
										}
										else
										{
											// Turn Discountable flag to 1 (For backward compatibility beginning batch processing is supported only in v.32 )
											logMessage.Append(", Discountable turned on (legacy mode)");
											// With no store-level row to consult, discountable is
											// simply turned on.
											reg4680.Discountable = true;
											reg4680.AuditSource = Assembly.GetEntryAssembly().GetName().Name;
											_prodService.SaveEntity(reg4680, true);
										}
									}
								}
							}
						}
					}
				}
				#endregion ProductBatchDetailStore / IN PROCESS ITEM UPDATE (pp. 239-240, Meeting Notes, v2013-08-15)

				#region Update Register4680 with posin codes (for standard and also linked items)
				// For every product type other than 6 and 7, UserData1 takes the batch promo code,
				// which is 0 when the normal price was used.
				if (pe.ProductType != "6" && pe.ProductType != "7")
				{
					reg4680.UserData1 = promoCode;
					reg4680.AuditSource = Assembly.GetEntryAssembly().GetName().Name;
					_prodService.SaveEntity(reg4680, true);
				}
				#endregion Register4680 POSIN promo code lookup

				#region Update Coupon
				ProductPriceEntity fapCoupon = null;
				// The product store's coupon UPC is set from the pricing row, or cleared to null
				// when that row had none, and it is saved on every run.
				if (couponUpc != null)
				{
					ps.CouponUpc = couponUpc;
				}
				else
					ps.SetNewFieldValue((int)ProductStoreFieldIndex.CouponUpc, null);
				ps.AuditSource = Assembly.GetEntryAssembly().GetName().Name;
				_prodService.SaveEntity(ps);
				// Starts the list of UPCs to send with the coupon and its link chain; the list is
				// empty when there is no coupon.
				List<string> copyUpcs = GetCouponLinksRecursively(couponUpc);
				foreach (string cupc in copyUpcs)
				{
					// Each linked coupon UPC is logged by its last five characters with its 'N'
					// price, method and deal quantity.
					logMessage.AppendFormat(", LINK->{0}:", StringUtils.Right(cupc,5));
					fapCoupon = _prodService.GetProductPriceEntity(cupc, "N");
					logMessage.AppendFormat("{0:n2},{1},Limit {2:n0}", fapCoupon.Price, fapCoupon.PriceMethod, fapCoupon.DealQty);
				}
				#endregion Coupon

				#region Update UpcBasic with linked upcs
				// if this item has links, include those links
				if (reg4680.LinkCode > 0)
				{
					// use a string since it will have 0's prepended if possible
					copyUpcs.Add(StringUtils.ExpandUpc(String.Format("{0}", reg4680.LinkCode)));
					logMessage.AppendFormat(", link code {0}", reg4680.LinkCode);
				}

				// for standard items with deposit links, include the linked items prices recursively if they don't already exist
				if (reg4680.UserData2 > 0 && (pe.ProductType != "6" && pe.ProductType != "7"))
				{
					bool hasPrice = true;
					string depositCode = StringUtils.ExpandUpc(reg4680.UserData2.ToString());

					ProductEntity pe1 = _prodService.GetProductByUpc(depositCode);
					if (pe1.IsNew)
					{
						hasPrice = false;
						string logMsg = String.Format("Deposit code {0} not on file", StringUtils.FormatUpc(depositCode));
						pqi.ProcessStatus = logMsg;
						pqi.Successful = false;
						pqi.ProcessStopTime = DateTime.Now;
						_posQueueService.SaveEntity(pqi);
						PosMonitorMessage pmm = new PosMonitorMessage(logMsg, Color.White, Color.Red);
						pmm.IsError = true;
						_posQueueService.LogToMonitor(pmm);
						return;
					}

					ProductPriceEntity linkedPp = _prodService.GetProductPriceEntity(depositCode, "N");
					if (linkedPp.IsNew)
					{
						hasPrice = false;
						string logMsg = String.Format("Missing price for deposit code {0}", StringUtils.FormatUpc(depositCode));
						pqi.ProcessStatus = logMsg;
						pqi.Successful = false;
						pqi.ProcessStopTime = DateTime.Now;
						_posQueueService.SaveEntity(pqi);
						PosMonitorMessage pmm = new PosMonitorMessage(logMsg, Color.White, Color.Red);
						pmm.IsError = true;
						_posQueueService.LogToMonitor(pmm);
						return;
					}

					if (hasPrice)
					{
						copyUpcs.Add(StringUtils.ExpandUpc(reg4680.UserData2.ToString()));
						logMessage.AppendFormat(", linked item {0} included", reg4680.UserData2);
					}
					else
					{
						logMessage.AppendFormat(", deposit link {0} not setup correctly", reg4680.UserData2);
					}
				}

				// for deposits that have links (i.e., links to items that need to be included in POS Update,
				//	include the linked items prices recursively
				if (reg4680.UserData1 > 0 && (pe.ProductType == "6" || pe.ProductType == "7"))
				{
					if (reg4680.LinkCode > 0)
					{
						copyUpcs.Add(StringUtils.ExpandUpc(reg4680.LinkCode.ToString()));
						logMessage.AppendFormat(", link {0}", reg4680.LinkCode);
					}
				}

				// copy all linked prices (using type 'N' prices only to avoid being copied multiple times)
				foreach (string copyUpc in copyUpcs)
					_prodService.CopyProductPriceRecord(copyUpc, "N", "C");

				// update all links
				foreach (string copyUpc in copyUpcs)
					UpdatePOS(copyUpc);

				// send the deposit/file 01 as well since it's not linked to the items
				ServiceResult updatePosResult = UpdatePOS(pqi.Upc);
				if (updatePosResult.Messages.Count > 0)
					logMessage.AppendFormat(", {0}", updatePosResult.MessagesToString());
				#endregion UpcBasic links

				#region ProductBatchDetailStore result

				if (productStoreWriteResult != null)
					logMessage.Append(productStoreWriteResult);
				#endregion ProductBatchDetailStore result

				#region Write status message
				String logMsgTruncated = String.Format("PM:{0}, Price:{1:n2}, DealQty:{2:n0}, DealPrice:{3:n2}, MPGroup:{4:n0}{5}",
					priceMethod, price, dealQty, dealPrice, multiPriceGroup, logMessage.ToString());
				Log.Debug(logMsgTruncated);
				// The full message goes to the debug log; the stored status is cut to its first
				// 255 characters.
				if (logMsgTruncated.Length > 255)
					logMsgTruncated = StringUtils.Left(logMsgTruncated, 255);

				// The item's Batchid is replaced with the batch used for pricing, 0 for the normal
				// price.
				pqi.Batchid = batchId;
				pqi.ProcessStatus = logMsgTruncated;
				pqi.Successful = true;
				pqi.ProcessStopTime = DateTime.Now;
				_posQueueService.SaveEntity(pqi);
				#endregion Write status message

			}
			catch (RcoException)
			{
				// Rethrown untouched so that DoWork's recovery loop can wait for the registers to
				// come back.
				throw;
			}
			catch (Exception ex)
			{
				// Line breaks are removed from the message so that it fits on a single monitor
				// line.
				String errMessage = String.Format("Error Sending {0} ({1})", StringUtils.FormatUpc(pqi.Upc), ex.Message).Replace(Environment.NewLine, "");
				Exception opsException = new Exception(errMessage, ex);
				ExceptionHandler.Handle(opsException);

				// insert the message into the processstatus and then write the posQueueItem record to PushDB
				pqi.ProcessStatus = ex.Message.Substring(0, Math.Min(ex.Message.Length, 255));
				pqi.Successful = false;
				pqi.ProcessStopTime = DateTime.Now;
				_posQueueService.SaveEntity(pqi);

				// log error			
				PosMonitorMessage pmm = new PosMonitorMessage(errMessage, Color.White, Color.Red);
				pmm.IsError = true;
				_posQueueService.LogToMonitor(pmm);
			}
			finally
			{
				// make sure objects go away
				reg4680 = null;
				ps = null;
				pp = null;
				if (pe != null)
				{
					pe.Register4680.Clear();
					pe.Register4680.Dispose();
					pe.ProductPrice.Clear();
					pe.ProductPrice.Dispose();
					pe.ProductStore.Clear();
					pe.ProductStore.Dispose();
				}
				pe = null;
			}
		}

		/// <summary>
		/// Walks the coupon's LinkCode chain with a loop: it starts with the coupon UPC and follows
		/// each register's link. It stops at a missing register, a zero link, or a UPC already in
		/// the list. Example: coupon A links to B and B links back to A, which gives [A, B]. A null
		/// or empty coupon gives an empty list.
		/// </summary>
		static List<string> GetCouponLinksRecursively(string coupon)
		{
			List<string> upcs = new List<string>();
			if (String.IsNullOrEmpty(coupon) == false)
			{
				upcs.Add(coupon);
				string upc = coupon;
				while (true)
				{
					Register4680Entity reg4680 = _prodService.GetRegister4680Entity(upc);
					if (reg4680.IsNew || reg4680.LinkCode == 0)
						break;
					upc = StringUtils.ExpandUpc(reg4680.LinkCode.ToString());
					if (upcs.Contains(upc))
						break;
					upcs.Add(upc);
				}
			}
			return upcs;
		}

		/// <summary>
		/// Reloads the product with all its details so that the prices saved just before are the
		/// ones sent, reopens the item files if the interface reports them closed, then sends the
		/// item with the current batch's _appDb. The child collections are cleared afterward and
		/// the interface's result is returned.
		/// </summary>
		static ServiceResult UpdatePOS(string upc)
		{
			ServiceResult sr = null;
			ProductEntity pe = _prodService.GetProductByUpcWithAllDetails(upc);
			if(!_posInterface.IsItemFileOpen)
				_posInterface.OpenItemFiles();
			sr = _posInterface.UpdateItem(pe, _posQueueService, _appDb);
			pe.Register4680.Clear();
			pe.Register4680.Dispose();
			pe.ProductPrice.Clear();
			pe.ProductPrice.Dispose();
			pe.ProductStore.Clear();
			pe.ProductStore.Dispose();
			return sr;
		}
	}
}
