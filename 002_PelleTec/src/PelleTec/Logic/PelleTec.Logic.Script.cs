namespace PelleTec.Logic
{
	public abstract partial class Script
	{
		protected string GetFileTime(Script.Location location, string path)
		{
			System.IO.FileInfo fileInfo;
			string @string;
			string result;
			if (location == Script.Location.Local)
			{
				try
				{
					ShowMessage("FTP: Get file time for " + path + ":", Script.MessageStyle.Command, null);
					if (!System.IO.File.Exists(path))
					{
						// The error codes follow FTP reply codes: 550 means the file is
						// unavailable and 530 means not logged in.
						throw new PelleTecCommandException
						{
							error_message = "Response: " + path + " does not exist.",
							error_code = 550
						};
					}
					fileInfo = new System.IO.FileInfo(path);
					// This produces "yyyy-MM-dd HH:mm:ss" in local time, e.g. "2024-03-05
					// 07:08:09". It is the same shape SetFileTime accepts.
					@string = string.Format("{0:0000}-{1:00}-{2:00} {3:00}:{4:00}:{5:00}", fileInfo.LastWriteTime.Year, fileInfo.LastWriteTime.Month, fileInfo.LastWriteTime.Day, fileInfo.LastWriteTime.Hour, fileInfo.LastWriteTime.Minute, fileInfo.LastWriteTime.Second);
					ShowMessage("Response: " + @string, Script.MessageStyle.Response, null);
					result = @string;
				}
				catch (System.Exception ex)
				{
					result = ExceptionHandler(ex, path, showMessage: false);
				}
			}
			else
			{
				string text = "";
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
					SeparatePath(path, out var path2, out var path3);
					if (path2.Length > 0)
					{
						// The server directory is changed only for a qualified path, and it is
						// restored afterward, including on error.
						text = conversation.GetCurrentDirectory();
						conversation.ChangeDirectory(path2);
					}
					System.DateTime dateTime = conversation.GetFileDateTime(path3);
					if (path2.Length > 0)
					{
						conversation.ChangeDirectory(text);
					}
					@string = string.Format("{0:0000}-{1:00}-{2:00} {3:00}:{4:00}:{5:00}", dateTime.Year, dateTime.Month, dateTime.Day, dateTime.Hour, dateTime.Minute, dateTime.Second);
					ShowMessage("Response: " + @string, Script.MessageStyle.Response, null);
					result = @string;
				}
				catch (System.Exception ex2)
				{
					// A failure while restoring the directory is swallowed so the original
					// exception is the one reported.
					try
					{
						if (text.Length > 0)
						{
							conversation.ChangeDirectory(text);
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

		protected string RenameFile(string origname, string newname)
		{
			string text = "";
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
				SeparatePath(origname, out var path, out var path2);
				SeparatePath(newname, out var path3, out var path4);
				// When the source name holds a wildcard, the target must be an "*.ext" pattern.
				// When it does not, the target must not hold one either. Mixed forms are
				// rejected before anything is renamed.
				if (DoesFilenameContainWildcards(path2) && !IsAsteriskDotWildcard(path4))
				{
					throw new PelleTecCommandException
					{
						error_message = "Response: The names are in wrong format.",
						error_code = 550
					};
				}
				if (!DoesFilenameContainWildcards(path2) && DoesFilenameContainWildcards(path4))
				{
					throw new PelleTecCommandException
					{
						error_message = "Response: Target file name is not valid.",
						error_code = 550
					};
				}
				// The directory is recorded before any rename so the catch block can return to it.
				text = conversation.GetCurrentDirectory();
				int num = 0;
				if (!DoesFilenameContainWildcards(path2))
				{
					string text2 = ResolveRemotePath(origname);
					string text3 = ResolveRemotePath(newname);
					ShowMessage("FTP: Rename " + text2 + " to " + text3, Script.MessageStyle.Command, null);
					conversation.Rename(text2, text3);
				}
				else
				{
					// The files are listed and renamed in the folder part of origname.
					if (path.Length > 0)
					{
						conversation.ChangeDirectory(path);
					}
					System.Collections.Generic.List<string> list = conversation.GetFileNames(path2);
					int num2 = path4.IndexOf('*');
					// Everything after the first '*' becomes the new extension, so "*.bak" gives
					// ".bak".
					string value = path4.Substring(num2 + 1);
					using (System.Collections.Generic.List<string>.Enumerator enumerator = list.GetEnumerator())
					{
						while (enumerator.MoveNext())
						{
							string current = enumerator.Current;
							// Names matched by the exclusion list are skipped and not counted.
							if (exclusionFilter.DoesFileMatchDownloadExclusionList(conversation.GetCurrentDirectory(), current))
							{
								continue;
							}
							// The text from the last dot onward is swapped for the new extension:
							// "a.b.txt" becomes "a.b.bak". A name with no dot keeps its whole
							// name, so "README" becomes "README.bak".
							int num3 = current.LastIndexOf('.');
							if (num3 == -1)
							{
								num3 = current.Length;
							}
							string text4 = current.Substring(0, num3);
							text4 += value;
							ShowMessage("FTP: Rename " + current + " to " + text4, Script.MessageStyle.Command, null);
							conversation.Rename(current, text4);
							num++;
						}
					}
					if (path.Length > 0)
					{
						conversation.ChangeDirectory(text);
					}
				}
				// This only warns and does not fail, so a wildcard rename that matches nothing
				// still returns success.
				if (num == 0 && DoesFilenameContainWildcards(origname))
				{
					ShowMessage("Response: No files to rename that match rename exclusions.", Script.MessageStyle.Warning, null);
				}
				return "";
			}
			catch (System.Exception ex)
			{
				try
				{
					if (text.Length > 0)
					{
						conversation.ChangeDirectory(text);
					}
				}
				catch
				{
				}
				return ExceptionHandler(ex, origname);
			}
		}


		protected string SetFileTime(Script.Location location, string path, string new_date_time)
		{
			string text = "";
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
				// The year must be 2000-2099. Month, day and hour are only loosely matched here,
				// so values like "2024-13-40" pass the pattern and are rejected by the DateTime
				// constructor below.
				System.Text.RegularExpressions.Match match = System.Text.RegularExpressions.Regex.Match(new_date_time, "^(?<year>20[0-9]{2})-(?<month>[0-1][0-9])-(?<day>[0-3][0-9])\\s+\\-*(?<hour>[0-9]+)\\:(?<minute>[0-5][0-9])\\:(?<second>[0-5][0-9])$", System.Text.RegularExpressions.RegexOptions.None);
				bool flag = false;
				// This value is used only if parsing succeeds, because any failure sets the flag
				// and throws.
				System.DateTime now = System.DateTime.Now;
				if (match.Success)
				{
					try
					{
						string value = match.Groups["year"].Value;
						string value2 = match.Groups["month"].Value;
						string value3 = match.Groups["day"].Value;
						string value4 = match.Groups["hour"].Value;
						string value5 = match.Groups["minute"].Value;
						string value6 = match.Groups["second"].Value;
						now = new System.DateTime(int.Parse(value), int.Parse(value2), int.Parse(value3), int.Parse(value4), int.Parse(value5), int.Parse(value6));
					}
					catch
					{
						flag = true;
					}
				}
				else
				{
					flag = true;
				}
				if (flag)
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
					System.IO.File.SetLastWriteTime(path, now);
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
					SeparatePath(path, out var path2, out var path3);
					if (path2.Length > 0)
					{
						text = conversation.GetCurrentDirectory();
						conversation.ChangeDirectory(path2);
					}
					ShowMessage("FTP: Set file time for " + path + " to " + new_date_time, Script.MessageStyle.Command, null);
					conversation.SetFileDateTime(path3, now);
					if (path2.Length > 0)
					{
						conversation.ChangeDirectory(text);
					}
					break;
				}
				}
			}
			catch (System.Exception ex)
			{
				try
				{
					if (text.Length > 0)
					{
						conversation.ChangeDirectory(text);
					}
				}
				catch
				{
				}
				return ExceptionHandler(ex, path);
			}
			return "";
		}
	}
}
