/*
 * Copies files between a local directory and a remote one over the script's connection object, in
 * one of four ways chosen by SyncMethod: upload or download, each with or without deleting the
 * source files. Sync logs a readable command line, checks the connection and both directories, and
 * gets a clock offset between the server and this machine. It then moves both the process working
 * directory and the remote directory to the sync roots before handing off to UploadDirectory or
 * DownloadDirectory. Both directories are put back afterwards, and also when an exception is
 * caught, as far as they were recorded. The offset comes from the clockDiffSeconds field when
 * clockDiffSet is true, otherwise from MeasureClockDifference.
 */
using System;
using System.Windows.Forms;
using System.Runtime.Remoting;
using System.IO;
using App.Ftp;
using PelleTec.Logic;
namespace PelleTec.Logic
{
	public abstract partial class Script
	{
		/// <summary>
		/// Returns "" on success, otherwise whatever ExceptionHandler returns for the caught
		/// exception. wildcard must not be null because its Length is read; an empty wildcard means
		/// every file ("*.*").
		/// </summary>
		protected string Sync(string local_dir, string remote_dir, SyncMethod method, bool subdirs, string wildcard)
		{
			string cwd = "";
			string currentdir = "";
			try
			{
				currentdir = Directory.GetCurrentDirectory();
				string command = "";

				// The four ifs pick one template from subdirs and whether wildcard is empty. For
				// example, subdirs=false with wildcard "*.txt" gives: sync (@METHOD@). local: "a",
				// remote: "b", wildcard: "*.txt".
				if (subdirs == true)
				{
					if (wildcard.Length > 0)
					{
						command = "sync (@METHOD@). local: \"" + local_dir + "\", remote: \"" + remote_dir + "\", subdirs, wildcard: \"" + wildcard + "\"";
					}
				}

				if (subdirs == false)
				{
					if (wildcard.Length > 0)
					{
						command = "sync (@METHOD@). local: \"" + local_dir + "\", remote: \"" + remote_dir + "\", wildcard: \"" + wildcard + "\"";
					}
				}

				if (subdirs == true && wildcard.Length == 0)
				{
					command = "sync (@METHOD@). local: \"" + local_dir + "\", remote: \"" + remote_dir + "\", subdirs";
				}

				if (subdirs == false && wildcard.Length == 0)
				{
					command = "sync (@METHOD@). local: \"" + local_dir + "\", remote: \"" + remote_dir + "\"";
				}

				string commandmethod = "";

				switch (method)
				{
					case SyncMethod.DOWNLOAD:
						commandmethod = "download";
						break;
					case SyncMethod.DOWNLOAD_DELETE:
						commandmethod = "download_delete";
						break;
					case SyncMethod.UPLOAD:
						commandmethod = "upload";
						break;
					case SyncMethod.UPLOAD_DELETE:
						commandmethod = "upload_delete";
						break;
				}

				// A method value outside the four cases leaves commandmethod empty, so the logged
				// text reads "sync ()".
				command = command.Replace("@METHOD@", commandmethod);

				ShowMessage(command, MessageStyle.MESSAGESTYLE_INFO, null);

				// A missing connection throws with an empty message and code 0, before cwd is
				// read.
				if (conversation.IsConnected())
				{
				}
				else
				{
					throw new PelleTecCommandException()
					{
						error_message = "",
						error_code = 0
					};
				}
				// cwd stays "" until this point, which tells the catch block whether the remote
				// directory needs restoring.
				cwd = conversation.GetCurrentDirectory();
				string filemask;

				if (wildcard.Length == 0)
				{
					filemask = "*.*";
				}
				else
				{
					filemask = wildcard;
				}

				if (conversation.IsConnected())
				{
				}
				else
				{
					throw new PelleTecCommandException()
					{
						error_message = "",
						error_code = 0
					};
				}

				ShowMessage("Calculating upload/download speed ...", MessageStyle.MESSAGESTYLE_INFO, null);

				TimeSpan clock_diff;

				// For example, clockDiffSeconds = 90 gives a 1:30 offset without any upload. The
				// logged value truncates toward zero, so -2.7 s shows as -2.
				if (clockDiffSet == false)
				{
					clock_diff = MeasureClockDifference();
				}
				else
				{
					clock_diff = new TimeSpan(0, 0, clockDiffSeconds);
				}

				ShowMessage("Total wait time - " + Math.Truncate(clock_diff.TotalSeconds).ToString() + " seconds", MessageStyle.MESSAGESTYLE_DEBUG, null);

				if (Directory.Exists(local_dir) == false)
				{
					throw new PelleTecCommandException()
					{
						error_message = "local dir '" + local_dir + "' does not exist",
						error_code = 0
					};
				}

				if (conversation.DirectoryExists(remote_dir) == false)
				{
					throw new PelleTecCommandException()
					{
						error_message = "remote dir '" + remote_dir + "' does not exist",
						error_code = 0
					};
				}

				// UploadDirectory and DownloadDirectory receive no paths, so both current
				// directories must point at the sync roots before they are called.
				Directory.SetCurrentDirectory(local_dir);
				conversation.ChangeDirectory(remote_dir);

				string msg;
				switch (method)
				{
					case SyncMethod.UPLOAD:
						msg = "--- Upload & insert --- Remote: " + remote_dir + "   <--   Local: " + local_dir + " ---";
						if (subdirs == false)
						{
							msg = msg + "   NO subdirs!";
						}
						ShowMessage(msg, MessageStyle.MESSAGESTYLE_TRACE, null);
						UploadDirectory(subdirs, filemask, false, clock_diff);
						break;
					case SyncMethod.UPLOAD_DELETE:
						msg = "--- Upload & insert --- Remote: " + remote_dir + "   <--   Local: " + local_dir + " ---";
						if (subdirs == false)
						{
							msg = msg + "   NO subdirs!";
						}
						msg = msg + "   Source files are deleted!";
						ShowMessage(msg, MessageStyle.MESSAGESTYLE_TRACE, null);
						UploadDirectory(subdirs, filemask, true, clock_diff);
						break;
					case SyncMethod.DOWNLOAD:
						msg = "--- Download & insert --- Local: " + local_dir + "   <--   Remote: " + remote_dir + " ---";
						if (subdirs == false)
						{
							msg = msg + "   NO subdirs!";
						}
						ShowMessage(msg, MessageStyle.MESSAGESTYLE_TRACE, null);
						DownloadDirectory(subdirs, filemask, false, clock_diff);
						break;
					case SyncMethod.DOWNLOAD_DELETE:
						msg = "--- Download & insert --- Local: " + local_dir + "   <--   Remote: " + remote_dir + " ---";
						if (subdirs == false)
						{
							msg = msg + "   NO subdirs!";
						}
						msg = msg + "   Source files are deleted!";
						ShowMessage(msg, MessageStyle.MESSAGESTYLE_TRACE, null);
						DownloadDirectory(subdirs, filemask, true, clock_diff);
						break;
				}

				conversation.ChangeDirectory(cwd);

				Directory.SetCurrentDirectory(currentdir);
			}
			catch (Exception e)
			{
				// Restoring can itself fail, for instance when the connection is gone. That
				// failure is swallowed so the original exception still reaches ExceptionHandler.
				try
				{
					Directory.SetCurrentDirectory(currentdir);

					if (cwd.Length > 0)
					{
						conversation.ChangeDirectory(cwd);
					}
				}
				catch
				{

				}
				return ExceptionHandler(e, "Could not sync directories!", true);
			}
			return "";
		}

		/// <summary>
		/// Writes a small temporary file, uploads it by bare name, reads the server's timestamp for
		/// it and returns remote time minus local time. A positive result means the server clock
		/// reads ahead; for example, remote 12:00:05 and local 12:00:02 give +3 s.
		/// </summary>
		private TimeSpan MeasureClockDifference()
		{
			string temppath = Path.GetTempFileName();
			string tempdir = Path.GetDirectoryName(temppath);
			string tempfilename = Path.GetFileName(temppath);

			ShowMessage("Tempfilename including path: " + temppath, MessageStyle.MESSAGESTYLE_DEBUG, null);
			ShowMessage("Tempdirectory: " + tempdir, MessageStyle.MESSAGESTYLE_DEBUG, null);
			ShowMessage("Tempfilename: " + tempfilename, MessageStyle.MESSAGESTYLE_DEBUG, null);

			StreamWriter writer;
			writer = File.CreateText(temppath);
			writer.WriteLine("PELLETEC - temporary file used for uploading/downloading speed calculation - it is deleted!");
			writer.Close();
			string old_dir = Directory.GetCurrentDirectory();

			// UploadFile is given only the file name, so the temp directory has to be current
			// during the upload. The old directory is set back before the remote timestamp is
			// read.
			Directory.SetCurrentDirectory(tempdir);

			conversation.UploadFile(tempfilename, null, null);

			Directory.SetCurrentDirectory(old_dir);

			DateTime remotedate = conversation.GetFileDateTime(tempfilename);

			ShowMessage("Remote datetime: " + remotedate.ToLongTimeString(), MessageStyle.MESSAGESTYLE_DEBUG, null);
			ShowMessage("Loacal datetime: " + DateTime.Now.ToLongTimeString(), MessageStyle.MESSAGESTYLE_DEBUG, null);

			// A failed deletion only produces a warning, and the offset is still returned.
			// DateTime.Now is read again at the return, slightly later than the value that was
			// logged.
			try
			{
				File.Delete(temppath);
				conversation.DeleteFile(tempfilename);
			}
			catch (Exception e)
			{
				ShowMessage("Could not delete temporary file " + e.Message, MessageStyle.MESSAGESTYLE_WARNING, null);
			}

			return remotedate - DateTime.Now;
		}
	}
}
