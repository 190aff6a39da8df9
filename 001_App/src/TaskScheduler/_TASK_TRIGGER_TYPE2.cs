using System.Runtime.InteropServices;

namespace TaskScheduler
{
	/// <summary>
	/// Value 10 is absent; numbers pass to the service unchanged, so never renumber.
	/// </summary>
	[TypeIdentifier("e34cb9f1-c7f7-424c-be29-027dcc09363a", "TaskScheduler._TASK_TRIGGER_TYPE2")]
	public enum _TASK_TRIGGER_TYPE2
	{
		TriggerKind0 = 0,
		TriggerKind1 = 1,
		TriggerKind2 = 2,
		TriggerKind3 = 3,
		TriggerKind4 = 4,
		TriggerKind5 = 5,
		TriggerKind6 = 6,
		TriggerKind7 = 7,
		TriggerKind8 = 8,
		TriggerKind9 = 9,
		TriggerKind11 = 11,
		TriggerKind12 = 12
	}
}
