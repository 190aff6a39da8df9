/*
 * Validates one exclusion path and adds it to either the local or the remote list held by
 * exclusionList, reporting each stage through ShowMessage. AddExclusion splits the path with
 * SplitTrailingSeparator into a folder, a name and a directory flag. It rejects empty input and
 * wildcards in the folder, and for Location.LOCAL only it also requires a rooted folder. It then
 * shows one of twelve descriptive messages, chosen by the directory flag, by whether a folder was
 * given, by IsRootedPath and by whether the name has wildcards, before calling AddItemLocal or
 * AddItemRemote. Each rejection is thrown as a PelleTecCommandException with its own error code
 * and turned into a return value by ExceptionHandler.
 */
using System;

namespace PelleTec.Logic
{
    public abstract partial class Script
    {
        /// <summary>
        /// Adds one item to the exclusion filter and returns RET_OK on success. Every exception,
        /// including the syntax errors thrown below, is turned into a return value by
        /// ExceptionHandler, so callers never see it thrown.
        /// </summary>
        protected string AddExclusion(Location location, string path)
        {
            // The whole switch sits inside this try, so the success string at the end is returned
            // only when the chosen branch reaches its break without anything throwing.
            try
            {
                // Only Location.Local is matched explicitly. Any other Location value takes the
                // default branch and is added to the remote list.
                switch (location)
                {
                    // The local case uses error codes 18001, 18002 and 18005, while the default
                    // case uses 18003 and 18004, so a code tells both which check failed and which
                    // branch ran.
                    case Location.LOCAL:
                        {
                            // The raw path is echoed before any validation, so even an input
                            // rejected by the checks below leaves this header line on screen.
                            ShowMessage("Trying to add item " + path + " to exclusions list...", MessageStyle.Command_Header);
        
                            // Trim makes a whitespace-only path count as empty. A null path throws
                            // here instead, and the catch below reports it through
                            // ExceptionHandler.
                            if (path.Trim().Length == 0)
                            {
                                // Each error is built the same way: a new PelleTecCommandException
                                // gets an error_message and an error_code and is thrown, and the
                                // catch at the end handles it like any other exception.
                                PelleTecCommandException e = new PelleTecCommandException();
                                e.error_message = ("Path cannot be empty");
                                // 18001 marks an empty or whitespace-only path in the local
                                // branch; the remote branch reports the same condition as 18003.
                                e.error_code = 18001;
                                throw e;
                            }
        
                            // These three are filled only through the out parameters of
                            // SplitTrailingSeparator; C# requires that call to assign them before
                            // it returns, so they are set by the time the checks below read them.
                            string folder;
                            string name;
                            bool isdir;
                            // From here on, name is shown as the mask and folder as the location,
                            // and isdir picks between the directory and file wording.
                            SplitTrailingSeparator(path, out folder, out name, out isdir);
        
                            // This check runs before the rooted test, so such a folder is
                            // reported with this message rather than as a non-absolute path.
                            if (DoesFilenameContainWildcards(folder))
                            {
                                PelleTecCommandException e = new PelleTecCommandException();
                                e.error_message = ("Wildcarded path is not valid for this command");
                                // 18002 is the local code for a wildcard in the folder part;
                                // wildcards in the name part are allowed and make it a mask in the
                                // wording below.
                                e.error_code = 18002;
                                throw e;
                            }

                            // An empty folder skips the rooted test, so a bare name or mask with
                            // no location is accepted.
                            if (folder.Length > 0)
                            {
                                // IsPathRooted accepts "C:\data", "\data" and "\\server\share" but
                                // rejects "data\sub", so local locations must not be relative.
                                if (!System.IO.Path.IsPathRooted(folder))
                                {
                                    PelleTecCommandException e = new PelleTecCommandException();
                                    e.error_message = (folder + " is not valid local path");
                                    // The message names only the folder, not the whole path, so
                                    // the user sees the part that failed the rooted test.
                                    e.error_code = 18005;
                                    throw e;
                                }
                            }
        
                            // The branches below only choose the wording shown to the user. They
                            // do not change what is passed to the filter.
                            if (isdir)
                            {
                                // Three placement cases are told apart here: no folder at all, a
                                // folder for which IsRootedPath returns true, and any other
                                // folder. Each of these then splits on whether the name has
                                // wildcards, giving six directory messages.
                                if (folder.Length == 0)
                                {
                                    // A name in which DoesFilenameContainWildcards finds a
                                    // wildcard is described as a mask; any other name is described
                                    // as a single named directory.
                                    if (DoesFilenameContainWildcards(name))
                                    {
                                        ShowMessage("Adding directory mask " + name + " to exclusions list", MessageStyle.Command_Header);
                                    }
                                    else
                                    {
                                        ShowMessage("Adding directory " + name + " to exclusions list", MessageStyle.Command_Header);
                                    }
                                }
                                else if (IsRootedPath(folder))
                                {
                                    if (DoesFilenameContainWildcards(name))
                                    {
                                        // Both rooted wildcard messages, here and for files, end
                                        // at "matching mask" without naming the exclusions list.
                                        ShowMessage("Adding directories with mask " + name + " located in " + folder + " matching mask", MessageStyle.Command_Header);
                                    }
                                    else
                                    {
                                        ShowMessage("Adding directory " + name + " located in " + folder + " matching mask to exclusions list", MessageStyle.Command_Header);
                                    }
                                }
                                else
                                {
                                    if (DoesFilenameContainWildcards(name))
                                    {
                                        ShowMessage("Adding directories with mask " + name + " located in " + folder + " to exclusions list", MessageStyle.Command_Header);
                                    }
                                    else
                                    {
                                        ShowMessage("Adding directory " + name + " located in " + folder + " to exclusions list", MessageStyle.Command_Header);
                                    }
                                }
        
                            }
                            else
                            {
                                // The file branch repeats the directory branch with the same three
                                // placement cases and the same wildcard test, changing only the
                                // wording from directory to file.
                                if (folder.Length == 0)
                                {
                                    if (DoesFilenameContainWildcards(name))
                                    {
                                        ShowMessage("Adding file mask " + name + " to exclusions list", MessageStyle.Command_Header);
                                    }
                                    else
                                    {
                                        ShowMessage("Adding file " + name + " to exclusions list", MessageStyle.Command_Header);
                                    }
                                }
                                else if (IsRootedPath(folder))
                                {
                                    if (DoesFilenameContainWildcards(name))
                                    {
                                        ShowMessage("Adding files with mask " + name + " located in " + folder + " matching mask", MessageStyle.Command_Header);
                                    }
                                    else
                                    {
                                        ShowMessage("Adding file " + name + " located in " + folder + " matching mask to exclusions list", MessageStyle.Command_Header);
                                    }
                                }
                                else
                                {
                                    if (DoesFilenameContainWildcards(name))
                                    {
                                        ShowMessage("Adding files with mask " + name + " located in " + folder + " to exclusions list", MessageStyle.Command_Header);
                                    }
                                    else
                                    {
                                        ShowMessage("Adding file " + name + " located in " + folder + " to exclusions list", MessageStyle.Command_Header);
                                    }
                                }
                            }
        
                            // All the messages above are already shown even if this call throws.
                            // "Path added successfully" appears only after it returns.
                            exclusionList.AddItemLocal(isdir, name, folder);

                            // Reached only when AddItemLocal returns normally. The lines from here
                            // restate the values that were passed to it, so the mask and location
                            // shown are exactly the name and folder stored.
                            ShowMessage("Path added successfully", MessageStyle.Command_Header);
        
                            // This uses the same isdir value that chose between the directory and
                            // file wording above, so the type line and the earlier message always
                            // agree.
                            if (isdir)
                                ShowMessage("Item type: directory", MessageStyle.Command_Header);
                            else
                                ShowMessage("Item type: file", MessageStyle.Command_Header);
        
                            // name is printed as the mask even when it has no wildcards, so a
                            // plain file name also appears under Mask.
                            ShowMessage("Mask: " + name, MessageStyle.Command_Header);
                            // When no location was given, folder is empty and this prints an
                            // empty location.
                            ShowMessage("Location: " + folder, MessageStyle.Command_Header);
                        }
                        // Leaving the switch here leads past the catch to the success return at
                        // the end of the method.
                        break;
        
                    // The remote branch repeats the empty and wildcard checks but has no
                    // rooted test, so relative remote locations are accepted.
                    default:
                        {
                            // Apart from the rooted check, the error codes and the AddItemRemote
                            // call, this branch repeats the local one step for step, so a change
                            // to the validation or the wording has to be made in both places.
                            ShowMessage("Trying to add item " + path + " to exclusions list...", MessageStyle.Command_Header);
        
                            if (path.Trim().Length == 0)
                            {
                                PelleTecCommandException e = new PelleTecCommandException();
                                e.error_message = ("Path cannot be empty");
                                // 18003 and 18004 are the remote counterparts of the local codes
                                // 18001 and 18002.
                                e.error_code = 18003;
                                throw e;
                            }
        
                            string folder;
                            string name;
                            bool isdir;
                            SplitTrailingSeparator(path, out folder, out name, out isdir);
        
                            // As in the local branch, only the folder part is tested for
                            // wildcards, so a remote name may still be a mask.
                            if (DoesFilenameContainWildcards(folder))
                            {
                                PelleTecCommandException e = new PelleTecCommandException();
                                e.error_message = ("Wildcarded path is not valid for this command");
                                e.error_code = 18004;
                                throw e;
                            }
        
                            // With no rooted test earlier in this branch, a non-empty remote
                            // folder can also reach the last placement case below and get the
                            // plain "located in" wording.
                            if (isdir)
                            {
                                if (folder.Length == 0)
                                {
                                    if (DoesFilenameContainWildcards(name))
                                    {
                                        ShowMessage("Adding directory mask " + name + " to exclusions list", MessageStyle.Command_Header);
                                    }
                                    else
                                    {
                                        ShowMessage("Adding directory " + name + " to exclusions list", MessageStyle.Command_Header);
                                    }
                                }
                                else if (IsRootedPath(folder))
                                {
                                    if (DoesFilenameContainWildcards(name))
                                    {
                                        ShowMessage("Adding directories with mask " + name + " located in " + folder + " matching mask", MessageStyle.Command_Header);
                                    }
                                    else
                                    {
                                        ShowMessage("Adding directory " + name + " located in " + folder + " matching mask to exclusions list", MessageStyle.Command_Header);
                                    }
                                }
                                else
                                {
                                    if (DoesFilenameContainWildcards(name))
                                    {
                                        ShowMessage("Adding directories with mask " + name + " located in " + folder + " to exclusions list", MessageStyle.Command_Header);
                                    }
                                    else
                                    {
                                        ShowMessage("Adding directory " + name + " located in " + folder + " to exclusions list", MessageStyle.Command_Header);
                                    }
                                }
        
                            }
                            else
                            {
                                if (folder.Length == 0)
                                {
                                    if (DoesFilenameContainWildcards(name))
                                    {
                                        ShowMessage("Adding file mask " + name + " to exclusions list", MessageStyle.Command_Header);
                                    }
                                    else
                                    {
                                        ShowMessage("Adding file " + name + " to exclusions list", MessageStyle.Command_Header);
                                    }
                                }
                                else if (IsRootedPath(folder))
                                {
                                    if (DoesFilenameContainWildcards(name))
                                    {
                                        ShowMessage("Adding files with mask " + name + " located in " + folder + " matching mask", MessageStyle.Command_Header);
                                    }
                                    else
                                    {
                                        ShowMessage("Adding file " + name + " located in " + folder + " matching mask to exclusions list", MessageStyle.Command_Header);
                                    }
                                }
                                else
                                {
                                    if (DoesFilenameContainWildcards(name))
                                    {
                                        ShowMessage("Adding files with mask " + name + " located in " + folder + " to exclusions list", MessageStyle.Command_Header);
                                    }
                                    else
                                    {
                                        ShowMessage("Adding file " + name + " located in " + folder + " to exclusions list", MessageStyle.Command_Header);
                                    }
                                }
                            }
        
                            // Remote items go to a separate list from local ones, so the same text
                            // added under both locations is stored twice.
                            exclusionList.AddItemRemote(isdir, name, folder);

                            // As in the local branch, the success lines run only after
                            // AddItemRemote returns. If it throws, the Trying and Adding lines
                            // stay on screen but none of these lines appear.
                            ShowMessage("Path added successfully", MessageStyle.Command_Header);
        
                            if (isdir)
                                ShowMessage("Item type: directory", MessageStyle.Command_Header);
                            else
                                ShowMessage("Item type: file", MessageStyle.Command_Header);
        
                            // Mask and location are shown as stored, with no further normalisation
                            // between the split and this output.
                            ShowMessage("Mask: " + name, MessageStyle.Command_Header);
                            // An empty folder prints a bare "Location: " line here as well.
                            ShowMessage("Location: " + folder, MessageStyle.Command_Header);
                        }
                        // Like the local break, this leads to the success return. Neither branch
                        // can leave the switch without reaching that return, except by throwing.
                        break;
                }
            }
            catch (System.Exception e)
            {
                // Syntax errors and unexpected failures both end up here, and the caller gets
                // whatever ExceptionHandler returns instead of RET_OK.
                return ExceptionHandler(e, "AddExclusion", false);
            }
        
            // The success value is read from App.EncodedStringTable at index 10640 rather than
            // written as a literal. It is returned only when no exception was caught; otherwise
            // the catch returns the result of ExceptionHandler.
            return App.EncodedStringTable.ReadString(10640);
        }
    }
}
