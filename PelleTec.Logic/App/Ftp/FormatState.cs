/*
 * Exposes a format entry's size, margin and a set of on/off states, backed by one size field and
 * one flags bit set. Every getter except Available calls EnsureLoaded before reading, and
 * Available reads through Size and Margin, so it loads too. Every setter checks canModify first
 * and throws InvalidOperationException when it is false, before anything changes. A flag is turned
 * off by ANDing with a mask that names the flags to keep. Margin is not stored here: it is
 * forwarded to Owner, and only while HasMargin is set.
 */
namespace App.Ftp
{
	internal partial class FormatState
	{
		/// <summary>
		/// Reading loads the state first. Writing stores the value without loading and also sets or
		/// clears Pending.
		/// </summary>
		public short Size {
			get {
				EnsureLoaded();
				return size;
			}
			set {
				if (canModify == false) {
					throw new System.InvalidOperationException(StringTable.Get(40352));
				}
				size = value;
				// The check uses the newly stored value. Zero, negatives and short.MaxValue count
				// as no usable size and clear Pending; anything else sets it. Example: Size = 0,
				// -5 or 32767 drops Pending, while Size = 120 sets it.
				if (size <= 0 || size == 32767) {
					// Pending is not in this mask, so the AND clears it and keeps the flags that
					// are named. Any flag left out of the mask is cleared as well.
					flags &=
						FormatFlags.Default |
						FormatFlags.IsClosed |
						FormatFlags.IsHidden |
						FormatFlags.IsActive |
						FormatFlags.IsFocused |
						FormatFlags.IsChecked |
						FormatFlags.IsDirty |
						FormatFlags.IsLocked |
						FormatFlags.IsModified |
						FormatFlags.IsSorted |
						FormatFlags.IsFiltered |
						FormatFlags.IsReadOnly |
						FormatFlags.IsBold |
						FormatFlags.IsItalic |
						FormatFlags.IsUnderlined |
						FormatFlags.IsStruckOut |
						FormatFlags.IsSelected |
						FormatFlags.IsExpanded |
						FormatFlags.IsWrapped |
						FormatFlags.IsAligned |
						FormatFlags.IsEnabled |
						FormatFlags.IsIndented |
						FormatFlags.IsHighlighted |
						FormatFlags.IsVisible |
						FormatFlags.IsLinked |
						FormatFlags.IsEmbedded |
						FormatFlags.IsTrimmed |
						FormatFlags.IsPadded |
						FormatFlags.IsCollapsed |
						FormatFlags.IsGrouped |
						FormatFlags.IsPinned;
				}
				else {
					// Setting an already set bit changes nothing, so repeated valid sizes leave
					// Pending set until a zero, negative or 32767 size arrives.
					flags |= FormatFlags.Pending;
				}
			}
		}

		public short Margin {
			get {
				EnsureLoaded();
				// Without HasMargin the margin counts as zero, whatever Owner holds.
				if ((flags & FormatFlags.HasMargin) != 0) {
					// Owner is dereferenced here, so it must be non-null whenever HasMargin is
					// set.
					return (short)Owner.Margin;
				}
				return 0;
			}
			set {
				if (canModify == false) {
					throw new System.InvalidOperationException(StringTable.Get(40352));
				}
				// Unlike the flag setters, this one loads first, because it has to read HasMargin
				// to decide whether to forward the value.
				EnsureLoaded();
				// When HasMargin is clear, the value is dropped silently and no exception is
				// thrown.
				if ((flags & FormatFlags.HasMargin) != 0) {
					Owner.Margin = value;
				}
			}
		}

		public short Available {
			get {
				// Subtracting two shorts gives an int, which is narrowed back to short. A margin
				// larger than the size would give a negative result, which is clamped below.
				// Example: Size 100 and Margin 30 give 70; Size 20 and Margin 30 give -10,
				// returned as 0.
				short result = (short)(Size -
					Margin);
				if (result < 0) {
					result = 0;
				}
				return result;
			}
		}

		public bool IsPending {
			get {
				EnsureLoaded();
				// Only the Size setter changes Pending. Every boolean setter below keeps it,
				// because each clearing mask names Pending.
				return (flags & FormatFlags.Pending) != 0;
			}
		}

		/// <summary>
		/// Each boolean property from here on follows one pattern: the getter loads and tests one
		/// bit, and the setter ORs that bit in or ANDs it out.
		/// </summary>
		public bool IsClosed {
			get {
				EnsureLoaded();
				return ((flags & FormatFlags.IsClosed) != 0);
			}
			// The flag setters do not call EnsureLoaded; they edit flags as they stand when the
			// setter runs.
			set {
				if (canModify == false) {
					throw new System.InvalidOperationException(StringTable.Get(40352));
				}
				if (value) {
					flags |= FormatFlags.IsClosed;
				}
				else {
					// The mask leaves out IsClosed, so only that bit is cleared here, and Pending
					// and the other named states survive.
					flags &=
						FormatFlags.Default |
						FormatFlags.IsHidden |
						FormatFlags.IsActive |
						FormatFlags.IsFocused |
						FormatFlags.IsChecked |
						FormatFlags.IsDirty |
						FormatFlags.IsLocked |
						FormatFlags.IsModified |
						FormatFlags.IsSorted |
						FormatFlags.IsFiltered |
						FormatFlags.Pending |
						FormatFlags.IsReadOnly |
						FormatFlags.IsBold |
						FormatFlags.IsItalic |
						FormatFlags.IsUnderlined |
						FormatFlags.IsStruckOut |
						FormatFlags.IsSelected |
						FormatFlags.IsExpanded |
						FormatFlags.IsWrapped |
						FormatFlags.IsAligned |
						FormatFlags.IsEnabled |
						FormatFlags.IsIndented |
						FormatFlags.IsHighlighted |
						FormatFlags.IsVisible |
						FormatFlags.IsLinked |
						FormatFlags.IsEmbedded |
						FormatFlags.IsTrimmed |
						FormatFlags.IsPadded |
						FormatFlags.IsCollapsed |
						FormatFlags.IsGrouped |
						FormatFlags.IsPinned;
				}
			}
		}

		public bool IsHidden {
			get {
				EnsureLoaded();
				return ((flags & FormatFlags.IsHidden) != 0);
			}
			set {
				if (canModify == false) {
					throw new System.InvalidOperationException(StringTable.Get(40352));
				}
				if (value) {
					flags |= FormatFlags.IsHidden;
				}
				else {
					// Same pattern, with IsHidden as the one flag left out of the mask.
					flags &=
						FormatFlags.Default |
						FormatFlags.IsClosed |
						FormatFlags.IsActive |
						FormatFlags.IsFocused |
						FormatFlags.IsChecked |
						FormatFlags.IsDirty |
						FormatFlags.IsLocked |
						FormatFlags.IsModified |
						FormatFlags.IsSorted |
						FormatFlags.IsFiltered |
						FormatFlags.Pending |
						FormatFlags.IsReadOnly |
						FormatFlags.IsBold |
						FormatFlags.IsItalic |
						FormatFlags.IsUnderlined |
						FormatFlags.IsStruckOut |
						FormatFlags.IsSelected |
						FormatFlags.IsExpanded |
						FormatFlags.IsWrapped |
						FormatFlags.IsAligned |
						FormatFlags.IsEnabled |
						FormatFlags.IsIndented |
						FormatFlags.IsHighlighted |
						FormatFlags.IsVisible |
						FormatFlags.IsLinked |
						FormatFlags.IsEmbedded |
						FormatFlags.IsTrimmed |
						FormatFlags.IsPadded |
						FormatFlags.IsCollapsed |
						FormatFlags.IsGrouped |
						FormatFlags.IsPinned;

				}
			}
		}

		/// <summary>
		/// Read-only is just one stored bit. canModify alone decides whether setters may run, and
		/// this bit does not block them.
		/// </summary>
		public bool IsReadOnly {
			get {
				EnsureLoaded();
				return ((flags & FormatFlags.IsReadOnly) != 0);
			}
			set {
				if (canModify == false) {
					throw new System.InvalidOperationException(StringTable.Get(40352));
				}
				if (value) {
					flags |= FormatFlags.IsReadOnly;
				}
				else {
					// The mask omits IsReadOnly, so clearing it leaves every state named in the
					// mask as it was.
					flags &=
						FormatFlags.Default |
						FormatFlags.IsClosed |
						FormatFlags.IsHidden |
						FormatFlags.IsActive |
						FormatFlags.IsFocused |
						FormatFlags.IsChecked |
						FormatFlags.IsDirty |
						FormatFlags.IsLocked |
						FormatFlags.IsModified |
						FormatFlags.IsSorted |
						FormatFlags.IsFiltered |
						FormatFlags.Pending |
						FormatFlags.IsBold |
						FormatFlags.IsItalic |
						FormatFlags.IsUnderlined |
						FormatFlags.IsStruckOut |
						FormatFlags.IsSelected |
						FormatFlags.IsExpanded |
						FormatFlags.IsWrapped |
						FormatFlags.IsAligned |
						FormatFlags.IsEnabled |
						FormatFlags.IsIndented |
						FormatFlags.IsHighlighted |
						FormatFlags.IsVisible |
						FormatFlags.IsLinked |
						FormatFlags.IsEmbedded |
						FormatFlags.IsTrimmed |
						FormatFlags.IsPadded |
						FormatFlags.IsCollapsed |
						FormatFlags.IsGrouped |
						FormatFlags.IsPinned;

				}
			}
		}

		public bool IsSelected {
			get {
				EnsureLoaded();
				return ((flags & FormatFlags.IsSelected) != 0);
			}
			set {
				if (canModify == false) {
					throw new System.InvalidOperationException(StringTable.Get(40352));
				}
				if (value) {
					flags |= FormatFlags.IsSelected;
				}
				else {
					// IsSelected is the only flag missing from this mask, so it is the one
					// cleared.
					flags &=
						FormatFlags.Default |
						FormatFlags.IsClosed |
						FormatFlags.IsHidden |
						FormatFlags.IsActive |
						FormatFlags.IsFocused |
						FormatFlags.IsChecked |
						FormatFlags.IsDirty |
						FormatFlags.IsLocked |
						FormatFlags.IsModified |
						FormatFlags.IsSorted |
						FormatFlags.IsFiltered |
						FormatFlags.Pending |
						FormatFlags.IsReadOnly |
						FormatFlags.IsBold |
						FormatFlags.IsItalic |
						FormatFlags.IsUnderlined |
						FormatFlags.IsStruckOut |
						FormatFlags.IsExpanded |
						FormatFlags.IsWrapped |
						FormatFlags.IsAligned |
						FormatFlags.IsEnabled |
						FormatFlags.IsIndented |
						FormatFlags.IsHighlighted |
						FormatFlags.IsVisible |
						FormatFlags.IsLinked |
						FormatFlags.IsEmbedded |
						FormatFlags.IsTrimmed |
						FormatFlags.IsPadded |
						FormatFlags.IsCollapsed |
						FormatFlags.IsGrouped |
						FormatFlags.IsPinned;

				}
			}
		}

		public bool IsExpanded {
			get {
				EnsureLoaded();
				return ((flags & FormatFlags.IsExpanded) != 0);
			}
			set {
				if (canModify == false) {
					throw new System.InvalidOperationException(StringTable.Get(40352));
				}
				if (value) {
					flags |= FormatFlags.IsExpanded;
				}
				else {
					// IsExpanded is the only flag missing from this mask, so it is the one
					// cleared.
					flags &=
						FormatFlags.Default |
						FormatFlags.IsClosed |
						FormatFlags.IsHidden |
						FormatFlags.IsActive |
						FormatFlags.IsFocused |
						FormatFlags.IsChecked |
						FormatFlags.IsDirty |
						FormatFlags.IsLocked |
						FormatFlags.IsModified |
						FormatFlags.IsSorted |
						FormatFlags.IsFiltered |
						FormatFlags.Pending |
						FormatFlags.IsReadOnly |
						FormatFlags.IsBold |
						FormatFlags.IsItalic |
						FormatFlags.IsUnderlined |
						FormatFlags.IsStruckOut |
						FormatFlags.IsSelected |
						FormatFlags.IsWrapped |
						FormatFlags.IsAligned |
						FormatFlags.IsEnabled |
						FormatFlags.IsIndented |
						FormatFlags.IsHighlighted |
						FormatFlags.IsVisible |
						FormatFlags.IsLinked |
						FormatFlags.IsEmbedded |
						FormatFlags.IsTrimmed |
						FormatFlags.IsPadded |
						FormatFlags.IsCollapsed |
						FormatFlags.IsGrouped |
						FormatFlags.IsPinned;

				}
			}
		}

		/// <summary>
		/// IsEnabled is stored like the others, and no getter or setter in this file reads it to
		/// allow or refuse a change.
		/// </summary>
		public bool IsEnabled {
			get {
				EnsureLoaded();
				return ((flags & FormatFlags.IsEnabled) != 0);
			}
			set {
				if (canModify == false) {
					throw new System.InvalidOperationException(StringTable.Get(40352));
				}
				if (value) {
					flags |= FormatFlags.IsEnabled;
				}
				else {
					// The mask omits IsEnabled, so only that bit drops, and Pending and the other
					// named states stay.
					flags &=
						FormatFlags.Default |
						FormatFlags.IsClosed |
						FormatFlags.IsHidden |
						FormatFlags.IsActive |
						FormatFlags.IsFocused |
						FormatFlags.IsChecked |
						FormatFlags.IsDirty |
						FormatFlags.IsLocked |
						FormatFlags.IsModified |
						FormatFlags.IsSorted |
						FormatFlags.IsFiltered |
						FormatFlags.Pending |
						FormatFlags.IsReadOnly |
						FormatFlags.IsBold |
						FormatFlags.IsItalic |
						FormatFlags.IsUnderlined |
						FormatFlags.IsStruckOut |
						FormatFlags.IsSelected |
						FormatFlags.IsExpanded |
						FormatFlags.IsWrapped |
						FormatFlags.IsAligned |
						FormatFlags.IsIndented |
						FormatFlags.IsHighlighted |
						FormatFlags.IsVisible |
						FormatFlags.IsLinked |
						FormatFlags.IsEmbedded |
						FormatFlags.IsTrimmed |
						FormatFlags.IsPadded |
						FormatFlags.IsCollapsed |
						FormatFlags.IsGrouped |
						FormatFlags.IsPinned;

				}
			}}
	}
}
