/*
 * Trigger kinds passed to ITriggerCollection.Create; each value crosses to COM as its raw number,
 * so values must not change.
 */
using System.Runtime.InteropServices;

namespace TaskScheduler
{
	[TypeIdentifier("e34cb9f1-c7f7-424c-be29-027dcc09363a", "TaskScheduler._TASK_TRIGGER_TYPE2")]
	public enum _TASK_TRIGGER_TYPE2
	{
		TASK_TRIGGER_EVENT = 0,
		TASK_TRIGGER_TIME = 1,
		TASK_TRIGGER_DAILY = 2,
		TASK_TRIGGER_WEEKLY = 3,
		TASK_TRIGGER_MONTHLY = 4,
		TASK_TRIGGER_MONTHLYDOW = 5,
		TASK_TRIGGER_IDLE = 6,
		TASK_TRIGGER_REGISTRATION = 7,
		TASK_TRIGGER_BOOT = 8,
		TASK_TRIGGER_LOGON = 9,
		/// <summary>
		/// No member has value 10, so numbering jumps from 9 to 11.
		/// </summary>
		TASK_TRIGGER_SESSION_STATE_CHANGE = 11,
		TASK_TRIGGER_CUSTOM_TRIGGER_01 = 12
	}
}
