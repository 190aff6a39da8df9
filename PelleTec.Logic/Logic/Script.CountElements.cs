/*
 * Counts entries in a delimited list string, returning the count as text and passing any
 * exception, including a null list, to ExceptionHandler.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace PelleTec.Logic
{
    public abstract partial class Script
    {






        protected string CountElements(string list)
        {
            try
            {
                ShowMessage(Settings.Default._InfoMsgNewestScriptCountElementList + list + Settings.Default._InfoMsgNewestScriptCountElementList2, MessageStyle.Normal, null);
                // Blank input yields the configured zero instead of 1.
                if (list.Trim().Count() > 0)
                {
                    // Separators plus one: "a;b;c" gives 3 if the setting's first character is
                    // ";".
                    var listCount = list.Count(c => c == Settings.Default._Semicolon.First()) + 1;
                    return listCount.ToString();
                }
                else
                {
                    return Settings.Default._zero;
                }
            }
            catch (Exception ex)
            {
                return ExceptionHandler(ex, Settings.Default._pageCountElements, true);
            }
        }
    }
}
