/*
 * Implements script commands on the shared Script class: listing local or remote files and
 * directories into a delimited string, reading a numbered command-line argument, formatting the
 * current local time, sending a raw FTP command, switching a transfer mode, sleeping and stopping
 * the process. Each command first announces itself through ShowMessage with the Command_Header
 * style, then does its work. GetList, GetParam, GetTime, RawCommand and SetModeZ catch any
 * exception and return what ExceptionHandler produces, while Sleep and Stop have no handler.
 * Remote work goes through the shared session field, and its runtime type decides which operations
 * are allowed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.IO;
using App;

namespace PelleTec.Logic
{
	public abstract partial class Script
	{
		/// <summary>
		/// Fills returned_list with entry names, not full paths, found locally or through session,
		/// joined by a separator from the string table. The return value is a status: the same
		/// success string the other commands return, or the ExceptionHandler result, in which case
		/// returned_list is empty. Locally, a null or empty wildcard_exp lists everything;
		/// remotely, it is passed through unchanged.
		/// </summary>
		protected string GetList(string list_variable_name, out string returned_list, GetListWhat what, string wildcard_exp)
		{
			try
			{
				// This label is used only in the header message; an enum value that matches no
				// case leaves it empty.
				string what_str = "";
				switch (what)
				{
					case GetListWhat.LOCAL_FILES:
						what_str = EncodedStringTable.ReadString(22180);
						break;
					case GetListWhat.LOCAL_DIRECTORIES:
						what_str = EncodedStringTable.ReadString(22203);
						break;
					case GetListWhat.REMOTE_FILES:
						what_str = EncodedStringTable.ReadString(22238);
						break;
					case GetListWhat.REMOTE_DIRECTORIES:
						what_str = EncodedStringTable.ReadString(22263);
						break;
				}
				// An empty but non-null wildcard still takes the second header form.
				if (wildcard_exp == null)
				{
					ShowMessage(EncodedStringTable.ReadString(22300) + list_variable_name + EncodedStringTable.ReadString(22317) + what_str + EncodedStringTable.ReadString(18438), MessageStyle.Command_Header);
				}
				else
					ShowMessage(EncodedStringTable.ReadString(22300) + list_variable_name + EncodedStringTable.ReadString(22317) + what_str + EncodedStringTable.ReadString(22320) + wildcard_exp + EncodedStringTable.ReadString(6324), MessageStyle.Command_Header);

				List<string> names = new List<string>();
				// j holds the noun for the count message: singular when exactly one entry was
				// found, plural otherwise, including zero.
				string j = "";

				switch (what)
				{
					case GetListWhat.LOCAL_FILES:
						ShowMessage(EncodedStringTable.ReadString(22325));
						List<string> file_paths;
						// Local files and local directories are both read from the same directory
						// path taken from the string table.
						if (wildcard_exp != null && wildcard_exp.Length > 0)
							file_paths = Directory.GetFiles(EncodedStringTable.ReadString(1741), wildcard_exp).ToList();
						else
							file_paths = Directory.GetFiles(EncodedStringTable.ReadString(1741)).ToList();

						foreach (string s in file_paths)
						{
							// Only the name part is kept, so the folder prefix is dropped from
							// every entry.
							FileInfo fi = new FileInfo(s);
							names.Add(fi.Name);
						}

						if (names.Count == 1)
							j = EncodedStringTable.ReadString(22426);
						else
							j = EncodedStringTable.ReadString(22435);
						break;
					case GetListWhat.LOCAL_DIRECTORIES:
						ShowMessage(EncodedStringTable.ReadString(22446));

						List<string> directory_paths;
						if (wildcard_exp != null && wildcard_exp.Length > 0)
							directory_paths = Directory.GetDirectories(EncodedStringTable.ReadString(1741), wildcard_exp).ToList();
						else
							directory_paths = Directory.GetDirectories(EncodedStringTable.ReadString(1741)).ToList();

						foreach (string s in directory_paths)
						{
							DirectoryInfo fi = new DirectoryInfo(s);
							names.Add(fi.Name);
						}

						if (names.Count == 1)
							j = EncodedStringTable.ReadString(22557);
						else
							j = EncodedStringTable.ReadString(22576);
						break;
					case GetListWhat.REMOTE_FILES:
						ShowMessage(EncodedStringTable.ReadString(22599));

						// The provider's list replaces the empty one; a null result would throw at
						// Count and end in the catch.
						names = session.ListFiles(wildcard_exp);
						if (names.Count == 1)
							j = EncodedStringTable.ReadString(22426);
						else
							j = EncodedStringTable.ReadString(22435);
						break;
					case GetListWhat.REMOTE_DIRECTORIES:
						ShowMessage(EncodedStringTable.ReadString(22446));

						names = session.ListDirectories(wildcard_exp);
						if (names.Count == 1)
							j = EncodedStringTable.ReadString(22557);
						else
							j = EncodedStringTable.ReadString(22576);
						break;

				}

				// Reports the count with the noun chosen above, e.g. 3 followed by the plural
				// noun.
				ShowMessage(EncodedStringTable.ReadString(22702) + names.Count.ToString() + EncodedStringTable.ReadString(3312) + j);
				returned_list = "";

				foreach (string name in names)
					returned_list += name + EncodedStringTable.ReadString(22711);

				// TrimEnd removes every trailing '|' character, not just one, so a last name that
				// itself ends in '|' loses those characters too; with no names the result stays
				// empty.
				returned_list = returned_list.TrimEnd('|');

				return EncodedStringTable.ReadString(10640);
			}
			catch (Exception e)
			{
				// An out parameter must be assigned on every path, so a failure yields an empty
				// list.
				returned_list = "";
				return ExceptionHandler(e, EncodedStringTable.ReadString(22714));
			}
		}
		/// <summary>
		/// Returns the command-line argument at the 1-based position given in s. A non-numeric or
		/// non-positive s throws a command exception with code 18012, which the catch hands to
		/// ExceptionHandler. A position past the last argument gives an empty string rather than an
		/// error.
		/// </summary>
		protected string GetParam(string s)
		{
			try
			{
			ShowMessage(EncodedStringTable.ReadString(22729) + s + EncodedStringTable.ReadString(6324), MessageStyle.Command_Header);
			int num;
			if (int.TryParse(s, out num) == false)
				throw new PelleTecCommandException() { error_message = EncodedStringTable.ReadString(22750), error_code = 18012 };

				if (num <= 0)
				throw new PelleTecCommandException() { error_message = EncodedStringTable.ReadString(22750), error_code = 18012 };

				List<string> arguments = Environment.GetCommandLineArgs().ToList();
			if (arguments.Count > 0)
			{
				// When the environment variable named in the string table is set, the first
				// argument is dropped before indexing. Example: with args [x, a, b] and s "2", the
				// result is "b" when the variable is set and "a" when it is not.
				string environment_variable = Environment.GetEnvironmentVariable(EncodedStringTable.ReadString(99));
				if(environment_variable != null)
						arguments.RemoveAt(0);
			}

			if (num > arguments.Count)
				return "";

				// Here num is between 1 and Count, so num - 1 is a valid index.
				return arguments[num - 1];
			}
			catch (Exception e)
			{
				return ExceptionHandler(e, EncodedStringTable.ReadString(22890));
			}
		}
		/// <summary>
		/// Returns the current local time laid out according to format. UNDEFINED gets its own
		/// header and then falls back to FORMAT0, so every defined path produces a value.
		/// </summary>
		protected string GetTime(GetTimeFormat format)
		{
			try
			{
				string s = "";

				if (format != GetTimeFormat.UNDEFINED)
				{
					switch (format)
					{
						case GetTimeFormat.FORMAT0:
							s = EncodedStringTable.ReadString(22907);
							break;
						case GetTimeFormat.FORMAT1:
							s = EncodedStringTable.ReadString(22922);
							break;
						case GetTimeFormat.FORMAT2:
							s = EncodedStringTable.ReadString(22937);
							break;
						case GetTimeFormat.FORMAT3:
							s = EncodedStringTable.ReadString(22952);
							break;
						case GetTimeFormat.FORMAT4:
							s = EncodedStringTable.ReadString(22967);
							break;
						case GetTimeFormat.YEAR:
							s = EncodedStringTable.ReadString(22982);
							break;
						case GetTimeFormat.MONTH:
							s = EncodedStringTable.ReadString(22991);
							break;
						case GetTimeFormat.DAY:
							s = EncodedStringTable.ReadString(23002);
							break;
						case GetTimeFormat.HOUR:
							s = EncodedStringTable.ReadString(23009);
							break;
						case GetTimeFormat.MIN:
							s = EncodedStringTable.ReadString(23018);
							break;
						case GetTimeFormat.SEC:
							s = EncodedStringTable.ReadString(23025);
							break;
						case GetTimeFormat.WEEKDAY:
							s = EncodedStringTable.ReadString(23032);
							break;
					}
					ShowMessage(EncodedStringTable.ReadString(23047) + s + EncodedStringTable.ReadString(6324), MessageStyle.Command_Header);
				}
				else
				{
					ShowMessage(EncodedStringTable.ReadString(23066), MessageStyle.Command_Header);
					format = GetTimeFormat.FORMAT0;
				}

				string d = "";
				// DateTime.Now is read once, so all the fields used below come from the same
				// instant.
				DateTime ut = DateTime.Now;

				switch (format)
				{
					case GetTimeFormat.FORMAT0:
						d = String.Format(EncodedStringTable.ReadString(13545), ut.Year, ut.Month, ut.Day, ut.Hour, ut.Minute, ut.Second);
						break;
					case GetTimeFormat.FORMAT1:
						d = String.Format(EncodedStringTable.ReadString(23085), ut.Day, ut.Month, ut.Year, ut.Hour, ut.Minute);
						break;
					case GetTimeFormat.FORMAT2:
						d = String.Format(EncodedStringTable.ReadString(23154), ut.Year, ut.Month, ut.Day, ut.Hour, ut.Minute);
						break;
					case GetTimeFormat.FORMAT3:
						d = String.Format(EncodedStringTable.ReadString(23223), ut.Year, ut.Month, ut.Day);
						break;
					case GetTimeFormat.FORMAT4:
						d = String.Format(EncodedStringTable.ReadString(23260), ut.Hour, ut.Minute);
						break;
					case GetTimeFormat.YEAR:
						d = String.Format(EncodedStringTable.ReadString(23285), ut.Year);
						break;
					case GetTimeFormat.MONTH:
						d = String.Format(EncodedStringTable.ReadString(23298), ut.Month);
						break;
					// MONTH, DAY, HOUR, MIN and SEC share one format string and differ only in the
					// value passed.
					case GetTimeFormat.DAY:
						d = String.Format(EncodedStringTable.ReadString(23298), ut.Day);
						break;
					case GetTimeFormat.HOUR:
						d = String.Format(EncodedStringTable.ReadString(23298), ut.Hour);
						break;
					case GetTimeFormat.MIN:
						d = String.Format(EncodedStringTable.ReadString(23298), ut.Minute);
						break;
					case GetTimeFormat.SEC:
						d = String.Format(EncodedStringTable.ReadString(23298), ut.Second);
						break;
					case GetTimeFormat.WEEKDAY:
						// Weekday text comes from the string table, not from the culture's day
						// names.
						switch (ut.DayOfWeek)
						{
							case System.DayOfWeek.Sunday:
								d = EncodedStringTable.ReadString(23311);
								break;
							case System.DayOfWeek.Monday:
								d = EncodedStringTable.ReadString(23318);
								break;
							case System.DayOfWeek.Tuesday:
								d = EncodedStringTable.ReadString(23325);
								break;
							case System.DayOfWeek.Wednesday:
								d = EncodedStringTable.ReadString(23332);
								break;
							case System.DayOfWeek.Thursday:
								d = EncodedStringTable.ReadString(23339);
								break;
							case System.DayOfWeek.Friday:
								d = EncodedStringTable.ReadString(23346);
								break;
							case System.DayOfWeek.Saturday:
								d = EncodedStringTable.ReadString(23353);
								break;
						}
						break;
				}
				// An enum value that no case matches returns an empty string.
				return d;
			}
			catch (Exception e)
			{
				return ExceptionHandler(e, EncodedStringTable.ReadString(23360));
			}
		}
		/// <summary>
		/// Sends s unchanged over an FTP session and returns the server's reply. The checks run in
		/// order: connection alive, session not SFTP, command not blank. Each failure throws a
		/// command exception that the catch converts.
		/// </summary>
		protected string RawCommand(string s)
		{
			try
			{
				ShowMessage(EncodedStringTable.ReadString(23375) + s + EncodedStringTable.ReadString(6324), Script.MessageStyle.Command_Header);

				if (session.IsConnectionAlive() == false)
					throw new PelleTecCommandException() { error_message = EncodedStringTable.ReadString(12019), error_code = (int)PelleTec.Error.Logic_Script_NotConnected };

				// This is an exact type comparison, so a subclass of SftpStorageProvider is not
				// rejected here.
				if (session.GetType() == typeof(SftpStorageProvider))
					throw new PelleTecCommandException() { error_message = EncodedStringTable.ReadString(23400), error_code = 18087 };

				// A null s throws at Trim and is reported through ExceptionHandler like the other
				// failures.
				if (s.Trim().Length == 0)
					throw new PelleTecCommandException() { error_message = EncodedStringTable.ReadString(23495), error_code = 18088 };

				string reply = "";

				// FtpFileStore2 is tried first; a session of neither type sends nothing and
				// returns an empty reply.
				if (session as FtpFileStore2 != null)
					reply = (session as FtpFileStore2).SendRawCommand(s);
				else if (session as FtpFileStore != null)
					reply = (session as FtpFileStore).SendRawCommand(s);

				ShowMessage(EncodedStringTable.ReadString(23536) + reply);

				return reply;
			}
			catch (Exception e)
			{
				return ExceptionHandler(e, EncodedStringTable.ReadString(23583));
			}
		}
		/// <summary>
		/// Turns the session's transfer mode on or off. Only sessions whose runtime type is exactly
		/// FtpFileStore2 or FtpFileStore are accepted; any other type, subclasses included, throws
		/// code 18001.
		/// </summary>
		protected string SetModeZ(bool activate) 
		{
			try
			{
				if (activate)
					ShowMessage(EncodedStringTable.ReadString(23604), MessageStyle.Command_Header);
				else
					ShowMessage(EncodedStringTable.ReadString(23633), MessageStyle.Command_Header);

				if (session.GetType() == typeof(FtpFileStore2))
					(session as FtpFileStore2).SetTransferMode(activate);
				else if (session.GetType() == typeof(FtpFileStore))
					(session as FtpFileStore).SetTransferMode(activate);
				else
					throw new PelleTecCommandException() { error_message = EncodedStringTable.ReadString(23664), error_code = 18001 };

				return EncodedStringTable.ReadString(10640);
			}
			catch (Exception e)
			{
				return ExceptionHandler(e, EncodedStringTable.ReadString(23856));
			}
		}
		/// <summary>
		/// Blocks the calling thread for s seconds. Exceptions from ParseInt or Thread.Sleep reach
		/// the caller, since there is no catch here. Exactly one second gets its own message; any
		/// other value, zero included, uses the general message with the number.
		/// </summary>
		protected string Sleep(string s)
		{
			ShowMessage(EncodedStringTable.ReadString(23873) + s + EncodedStringTable.ReadString(6324), MessageStyle.Command_Header);

			int sleepTimeSeconds = ParseInt(s);

			if (sleepTimeSeconds == 1)
				ShowMessage(EncodedStringTable.ReadString(23888), MessageStyle.Normal);
			else
				ShowMessage(EncodedStringTable.ReadString(23929) + sleepTimeSeconds.ToString() + EncodedStringTable.ReadString(23954), MessageStyle.Normal);
			// Converts seconds to milliseconds, e.g. "5" sleeps 5000 ms; zero only gives up the
			// rest of the current time slice.
			Thread.Sleep(sleepTimeSeconds * 1000);
			return EncodedStringTable.ReadString(10640);
		}
		protected string Stop()
		{
			ShowMessage(EncodedStringTable.ReadString(23973), MessageStyle.Command_Header);
			ShowMessage(EncodedStringTable.ReadString(23986));

			// Reports completion with 0 and false before the exit, since nothing after
			// Environment.Exit runs.
			this.report_finished_callback(0, false);

			Environment.Exit(0);

			// Environment.Exit does not return, so this line is not reached in practice, but the
			// compiler still requires a return.
			return EncodedStringTable.ReadString(10640);
		}
	}
}
