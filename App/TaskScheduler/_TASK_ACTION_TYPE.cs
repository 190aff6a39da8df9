/*
 * Action kinds a task can run; numbers match the COM type library, so gaps must stay.
 */
using System.Runtime.InteropServices;

namespace TaskScheduler
{
	[TypeIdentifier("e34cb9f1-c7f7-424c-be29-027dcc09363a", "TaskScheduler._TASK_ACTION_TYPE")]
	public enum _TASK_ACTION_TYPE
	{
		TASK_ACTION_EXEC = 0,
		TASK_ACTION_COM_HANDLER = 5,
		TASK_ACTION_SEND_EMAIL = 6,
		TASK_ACTION_SHOW_MESSAGE = 7
	}
}
