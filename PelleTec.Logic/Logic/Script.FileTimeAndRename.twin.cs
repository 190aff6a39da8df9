/*
 * Reads or sets a file's last-write time, locally or on the remote side, and renames remote files
 * either singly or by a wildcard extension swap. Each method logs a command message, checks its
 * preconditions by throwing PelleTecCommandException, and routes any exception through
 * ExceptionHandler, whose return value becomes the method's string result. Remote work needs a
 * logged-in conversation. When a path has a folder part, the code saves the current remote
 * directory, changes into the folder, acts on the bare file name and changes back. The catch
 * blocks attempt the same restore and swallow any error from it.
 */
namespace PelleTec.Logic
{
	public abstract partial class Script
	{
		/// <summary>
		/// Returns the time as zero-padded "year-month-day hour:minute:second" text, or whatever
		/// ExceptionHandler returns on failure.
		/// </summary>
		protected string GetFileTime(Script.Location location, string path)
		{
			System.IO.FileInfo fileInfo;
			string fileTime;
			string result;
			if (location == Script.Location.Local)
			{
				try
				{
					ShowMessage("FTP: Get file time for " + path + ":", Script.MessageStyle.Command, null);
					if (!System.IO.File.Exists(path))
					{
						// The 550 code is thrown here so that the catch below turns it into the
						// result string, like any other failure.
						throw new PelleTecCommandException
						{
							error_message = "Response: " + path + " does not exist.",
							error_code = 550
						};
					}
					fileInfo = new System.IO.FileInfo(path);
					// The padding makes month 3 appear as "03" and minute 7 as "07", so every
					// result has the same fixed width.
					fileTime = string.Format("{0:0000}-{1:00}-{2:00} {3:00}:{4:00}:{5:00}", fileInfo.LastWriteTime.Year, fileInfo.LastWriteTime.Month, fileInfo.LastWriteTime.Day, fileInfo.LastWriteTime.Hour, fileInfo.LastWriteTime.Minute, fileInfo.LastWriteTime.Second);
					ShowMessage("Response: " + fileTime, Script.MessageStyle.Response, null);
					result = fileTime;
				}
				catch (System.Exception ex)
				{
					// showMessage is false here, so the failure is not displayed at this point.
					result = ExceptionHandler(ex, path, showMessage: false);
				}
			}
			else
			{
				// This stays empty unless the directory was actually changed, so the catch only
				// restores a directory it left.
				string previousDirectory = "";
				try
				{
					ShowMessage("FTP: Get file time for " + path + ":", Script.MessageStyle.Command, null);
					if (!conversation.IsLoggedIn())
					{
						throw new PelleTecCommandException
						{
							error_message = "Response: Not logged in.",
							error_code = 530
						};
					}
					// An empty folder means the file is addressed in the current remote directory,
					// and no directory change is made.
					SeparatePath(path, out var folder, out var fileName);
					if (folder.Length > 0)
					{
						previousDirectory = conversation.GetCurrentDirectory();
						conversation.ChangeDirectory(folder);
					}
					System.DateTime dateTime = conversation.GetFileDateTime(fileName);
					if (folder.Length > 0)
					{
						conversation.ChangeDirectory(previousDirectory);
					}
					fileTime = string.Format("{0:0000}-{1:00}-{2:00} {3:00}:{4:00}:{5:00}", dateTime.Year, dateTime.Month, dateTime.Day, dateTime.Hour, dateTime.Minute, dateTime.Second);
					ShowMessage("Response: " + fileTime, Script.MessageStyle.Response, null);
					result = fileTime;
				}
				catch (System.Exception ex2)
				{
					try
					{
						// A failed restore is ignored so that the original exception, not the
						// restore error, is the one reported.
						if (previousDirectory.Length > 0)
						{
							conversation.ChangeDirectory(previousDirectory);
						}
					}
					catch
					{
					}
					result = ExceptionHandler(ex2, path, showMessage: false);
				}
			}
			return result;
		}

		/// <summary>
		/// Returns an empty string on success; on failure the remote directory is restored where
		/// possible and ExceptionHandler supplies the result.
		/// </summary>
		protected string RenameFile(string origname, string newname)
		{
			string previousDirectory = "";
			try
			{
				ShowMessage("FTP: Rename " + origname + " to " + newname + ".", Script.MessageStyle.Command, null);
				if (!conversation.IsLoggedIn())
				{
					throw new PelleTecCommandException
					{
						error_message = "Response: Not logged in.",
						error_code = 530
					};
				}
				SeparatePath(origname, out var sourceFolder, out var sourceName);
				SeparatePath(newname, out var targetFolder, out var targetName);
				// When the source name holds a wildcard, the target must be an "*.ext" pattern.
				// When it does not, the target must not hold one either. Mixed forms are
				// rejected before anything is renamed.
				if (DoesFilenameContainWildcards(sourceName) && !IsAsteriskDotWildcard(targetName))
				{
					throw new PelleTecCommandException
					{
						error_message = "Response: The names are in wrong format.",
						error_code = 550
					};
				}
				if (!DoesFilenameContainWildcards(sourceName) && DoesFilenameContainWildcards(targetName))
				{
					throw new PelleTecCommandException
					{
						error_message = "Response: Target file name is not valid.",
						error_code = 550
					};
				}
				// This is captured before either branch. The catch therefore tries a restore even
				// after a direct rename, which never changes directory.
				previousDirectory = conversation.GetCurrentDirectory();
				int renamedCount = 0;
				if (!DoesFilenameContainWildcards(sourceName))
				{
					// A single-file rename resolves both full paths and issues one Rename, without
					// changing directory.
					string sourcePath = ResolveRemotePath(origname);
					string targetPath = ResolveRemotePath(newname);
					ShowMessage("FTP: Rename " + sourcePath + " to " + targetPath, Script.MessageStyle.Command, null);
					conversation.Rename(sourcePath, targetPath);
				}
				else
				{
					// The files are listed and renamed in the folder part of origname.
					if (sourceFolder.Length > 0)
					{
						conversation.ChangeDirectory(sourceFolder);
					}
					System.Collections.Generic.List<string> fileNames = conversation.GetFileNames(sourceName);
					// The target has already passed IsAsteriskDotWildcard, so the text after the
					// first '*' is the new extension. For example, "*.bak" gives ".bak".
					int starIndex = targetName.IndexOf('*');
					string newExtension = targetName.Substring(starIndex + 1);
					using (System.Collections.Generic.List<string>.Enumerator enumerator = fileNames.GetEnumerator())
					{
						while (enumerator.MoveNext())
						{
							string current = enumerator.Current;
							// Files that match the exclusion list are skipped and not counted in
							// renamedCount.
							if (exclusionFilter.DoesFileMatchDownloadExclusionList(conversation.GetCurrentDirectory(), current))
							{
								continue;
							}
							// Only the part after the last dot is replaced. With ".bak",
							// "report.txt" becomes "report.bak", "a.b.c" becomes "a.b.bak", and
							// "README", which has no dot, becomes "README.bak".
							int extensionStart = current.LastIndexOf('.');
							if (extensionStart == -1)
							{
								extensionStart = current.Length;
							}
							string renamedName = current.Substring(0, extensionStart);
							renamedName += newExtension;
							ShowMessage("FTP: Rename " + current + " to " + renamedName, Script.MessageStyle.Command, null);
							conversation.Rename(current, renamedName);
							renamedCount++;
						}
					}
					if (sourceFolder.Length > 0)
					{
						conversation.ChangeDirectory(previousDirectory);
					}
				}
				// The direct branch never increments renamedCount, so this warning applies only
				// when a wildcard pattern renamed nothing.
				if (renamedCount == 0 && DoesFilenameContainWildcards(origname))
				{
					ShowMessage("Response: No files to rename that match rename exclusions.", Script.MessageStyle.Warning, null);
				}
				return "";
			}
			catch (System.Exception ex)
			{
				try
				{
					if (previousDirectory.Length > 0)
					{
						conversation.ChangeDirectory(previousDirectory);
					}
				}
				catch
				{
				}
				return ExceptionHandler(ex, origname);
			}
		}


		/// <summary>
		/// Returns an empty string on success. The new time is parsed and validated before the
		/// local or remote file is touched.
		/// </summary>
		protected string SetFileTime(Script.Location location, string path, string new_date_time)
		{
			string previousDirectory = "";
			try
			{
				switch (location)
				{
				case Script.Location.Local:
					ShowMessage("FTP: Set file time for " + path + " to " + new_date_time + ".", Script.MessageStyle.Command, null);
					break;
				case Script.Location.Remote:
					ShowMessage("FTP: Set file time for " + path + " to " + new_date_time + ".", Script.MessageStyle.Command, null);
					break;
				}
				// The pattern only checks the shape of the text: a year from 2000 to 2099,
				// two-digit month and day, an hour of any digit count optionally preceded by
				// hyphens, and minutes and seconds from 00 to 59. A month of "13" or an hour of
				// "25" passes the pattern, but the DateTime constructor then throws and marks the
				// input invalid.
				System.Text.RegularExpressions.Match match = System.Text.RegularExpressions.Regex.Match(new_date_time, "^(?<year>20[0-9]{2})-(?<month>[0-1][0-9])-(?<day>[0-3][0-9])\\s+\\-*(?<hour>[0-9]+)\\:(?<minute>[0-5][0-9])\\:(?<second>[0-5][0-9])$", System.Text.RegularExpressions.RegexOptions.None);
				bool invalid = false;
				// newTime is used only if parsing succeeds, because any failure sets invalid
				// and throws.
				System.DateTime newTime = System.DateTime.Now;
				if (match.Success)
				{
					try
					{
						string year = match.Groups["year"].Value;
						string month = match.Groups["month"].Value;
						string day = match.Groups["day"].Value;
						string hour = match.Groups["hour"].Value;
						string minute = match.Groups["minute"].Value;
						string second = match.Groups["second"].Value;
						newTime = new System.DateTime(int.Parse(year), int.Parse(month), int.Parse(day), int.Parse(hour), int.Parse(minute), int.Parse(second));
					}
					catch
					{
						invalid = true;
					}
				}
				else
				{
					invalid = true;
				}
				if (invalid)
				{
					throw new PelleTecCommandException
					{
						error_message = new_date_time + " is not valid date time.",
						error_code = 550
					};
				}
				switch (location)
				{
				case Script.Location.Local:
					ShowMessage("Local: Set file time for " + path + " to " + new_date_time, Script.MessageStyle.Command, null);
					// Local files need no login check. The time is passed as a DateTime with
					// unspecified kind.
					System.IO.File.SetLastWriteTime(path, newTime);
					break;
				case Script.Location.Remote:
				{
					if (!conversation.IsLoggedIn())
					{
						throw new PelleTecCommandException
						{
							error_message = "Response: Not logged in.",
							error_code = 530
						};
					}
					SeparatePath(path, out var folder, out var fileName);
					if (folder.Length > 0)
					{
						previousDirectory = conversation.GetCurrentDirectory();
						conversation.ChangeDirectory(folder);
					}
					ShowMessage("FTP: Set file time for " + path + " to " + new_date_time, Script.MessageStyle.Command, null);
					// The time is set on the bare file name inside the folder that was just
					// entered.
					conversation.SetFileDateTime(fileName, newTime);
					if (folder.Length > 0)
					{
						conversation.ChangeDirectory(previousDirectory);
					}
					break;
				}
				}
			}
			catch (System.Exception ex)
			{
				try
				{
					if (previousDirectory.Length > 0)
					{
						conversation.ChangeDirectory(previousDirectory);
					}
				}
				catch
				{
				}
				// Unlike GetFileTime, this call uses ExceptionHandler's default for showMessage.
				return ExceptionHandler(ex, path);
			}
			return "";
		}
	}
}
