/*
 * Holds three flags that all start true. Two of them can be cleared but never set back to true,
 * and the third is assigned freely.
 */
using UnityEngine;

public class BackButtonFlags {
	private bool closeDialogInEngine = true;
	private bool backButtonEnabled = true;
	private bool reportDialogDismissed = true;

	public BackButtonFlags() {}

	public bool BackButtonEnabled {
		get { return backButtonEnabled; }
		// ANDs in the new value, so once this is false, assigning true leaves it false.
		set { backButtonEnabled &= value; }
	}

	public bool CloseDialogInEngine {
		get { return closeDialogInEngine; }
		set { closeDialogInEngine &= value; }
	}

	public bool ReportDialogDismissed {
		get { return reportDialogDismissed; }
		set { reportDialogDismissed = value; }
	}
}
