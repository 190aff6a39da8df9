/*
 * Logon kinds for a registered task; the numbers are passed to COM unchanged, so don't renumber
 * them.
 */
using System.Runtime.InteropServices;

namespace TaskScheduler
{
	[TypeIdentifier("e34cb9f1-c7f7-424c-be29-027dcc09363a", "TaskScheduler._TASK_LOGON_TYPE")]
	public enum _TASK_LOGON_TYPE
	{
		TASK_LOGON_NONE = 0,
		TASK_LOGON_PASSWORD = 1,
		TASK_LOGON_S4U = 2,
		TASK_LOGON_INTERACTIVE_TOKEN = 3,
		TASK_LOGON_GROUP = 4,
		TASK_LOGON_SERVICE_ACCOUNT = 5,
		TASK_LOGON_INTERACTIVE_TOKEN_OR_PASSWORD = 6
	}
}
