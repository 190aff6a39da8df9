using System.Runtime.InteropServices;

namespace TaskScheduler
{
	/// <summary>
	/// Values pass to the task service unchanged, so never renumber them.
	/// </summary>
	[TypeIdentifier("e34cb9f1-c7f7-424c-be29-027dcc09363a", "TaskScheduler._TASK_ACTION_TYPE")]
	public enum _TASK_ACTION_TYPE
	{
		ActionKind0 = 0,
		ActionKind5 = 5,
		ActionKind6 = 6,
		ActionKind7 = 7
	}
}
