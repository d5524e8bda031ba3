using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Android.App;
using Android.Content;
using Android.Views;

/// <summary>
/// The host's part: starts MainActivity on the Android stand-in and works its screen as a person
/// would (tap a control by its text or name, type into the focused box, press a key, answer a
/// dialog) and reads the visible page back as text.
/// </summary>
public static class Host
{
	public static void Start()
	{
		ActivityHost.Start(typeof(MainActivity));
		Settle();
	}

	/// <summary>Waits until the UI thread has nothing due, twice in a row, so workers' posts are run.</summary>
	public static void Settle()
	{
		for (int i = 0; i < 3; i++)
		{
			ActivityHost.WaitForIdle();
			Thread.Sleep(30);
		}
		ActivityHost.WaitForIdle();
	}

	static int s_iStarted;

	/// <summary>
	/// Each visible control with a text or a name (kind, name, text; a check box's state as [x] or [ ]; a button or check
	/// box with neither, by the label beside it in parentheses), grids' rows as the page shows them, the shown dialogs,
	/// then the activities started since.
	/// </summary>
	public static string Screen()
	{
		Settle();
		StringBuilder pText = new StringBuilder();
		ActivityHost.RunSync(() =>
		{
			if (CWndMobile.m_pInstance != null) Walk(CWndMobile.m_pInstance, pText);
			foreach (Dialog pDialog in ActivityHost.Dialogs)
			{
				var d = ActivityHost.Describe(pDialog);
				pText.AppendLine("Dialog [" + d.Title + "] " + d.Message + " | items: " + string.Join(", ", d.Items) + " | buttons: " + string.Join(", ", Array.FindAll(d.Buttons, s => s != null)));
			}
			Intent[] aStarted = ActivityHost.StartedActivities;
			for (; s_iStarted < aStarted.Length; s_iStarted++)
				pText.AppendLine("Started activity: " + aStarted[s_iStarted].Action + " " + aStarted[s_iStarted].Data + " " + aStarted[s_iStarted].Type);
		});
		return pText.ToString();
	}

	static void Walk(Control pControl, StringBuilder pText)
	{
		if (!pControl.Visible) return;
		string sText = pControl is CTextBox || pControl is CButton || pControl is CLabel || pControl is CCheckBox ? pControl.Text : null;
		string sBeside = Beside(pControl);
		if (!string.IsNullOrEmpty(sText) || pControl is CTextBox || pControl is CButton || pControl is CPictureBox || pControl is CCheckBox)
			pText.AppendLine(pControl.GetType().Name + (string.IsNullOrEmpty(pControl.Name) ? "" : " " + pControl.Name) + (sBeside == null ? "" : " (" + sBeside + ")") + ": " + (sText ?? "").Replace("\r", "").Replace("\n", " / ") + (pControl is CCheckBox pCheckBox ? (pCheckBox.Checked ? "[x]" : "[ ]") : ""));
		// A check box's own box is part of it.
		if (pControl is CCheckBox) return;
		if (pControl is DataGrid pGrid && pGrid.Adapter != null)
		{
			foreach (DataRowView pRow in pGrid.Adapter.m_pDataTable.DefaultView)
				pText.AppendLine("  row: " + string.Join(" | ", pRow.Row.ItemArray));
		}
		// A browser's page as its text lines (the print preview).
		if (pControl is WebBrowser pBrowser && pBrowser.Url != null && System.IO.File.Exists(pBrowser.Url.LocalPath))
		{
			string sPage = System.IO.File.ReadAllText(pBrowser.Url.LocalPath);
			sPage = System.Text.RegularExpressions.Regex.Replace(sPage.Substring(Math.Max(0, sPage.IndexOf("<body"))).Replace("<br>", "\n"), "<[^>]*>", "");
			foreach (string sLine in System.Net.WebUtility.HtmlDecode(sPage).Replace((char)160, (char)32).Split('\n'))
				if (sLine.Trim().Length > 0) pText.AppendLine("  page: " + sLine.TrimEnd());
		}
		for (int i = 0; i < pControl.Controls.Count; i++) Walk(pControl.Controls[i], pText);
	}

	/// <summary>
	/// For a button or check box with no text and no name: the text of its own label in the same row of its table, else
	/// null. In a row that begins with a label, that is the nearest label before the control; in a row that begins with
	/// the control, the nearest label after it.
	/// </summary>
	static string Beside(Control pControl)
	{
		if (!(pControl is CButton || pControl is CCheckBox) || !string.IsNullOrEmpty(pControl.Text) || !string.IsNullOrEmpty(pControl.Name) || pControl.Parent is CCheckBox) return null;
		for (Control pCell = pControl; pCell.Parent != null; pCell = pCell.Parent)
		{
			Control pFirst = pCell;
			for (int i = 0; i < pCell.Parent.Controls.Count; i++)
				if (pCell.Parent.Controls[i] is Control pOther && pOther.Visible && pOther.Top == pCell.Top && pOther.Left < pFirst.Left)
					pFirst = pOther;
			bool bBefore = pFirst != pCell && Label(pFirst) != null;
			string sLabel = null;
			int iDistance = int.MaxValue;
			for (int i = 0; i < pCell.Parent.Controls.Count; i++)
				if (pCell.Parent.Controls[i] is Control pOther && pOther != pCell && pOther.Visible && pOther.Top == pCell.Top && Label(pOther) != null && (pOther.Left < pCell.Left) == bBefore && Math.Abs(pOther.Left - pCell.Left) < iDistance)
				{
					sLabel = Label(pOther).Replace("\r", "").Replace("\n", " / ").Trim();
					iDistance = Math.Abs(pOther.Left - pCell.Left);
				}
			if (sLabel != null) return sLabel;
		}
		return null;
	}

	/// <summary>The text of a table cell that holds only a label, else null.</summary>
	static string Label(Control pCell) => pCell.Controls.Count == 1 && pCell.Controls[0] is CLabel pLabel && !string.IsNullOrEmpty(pLabel.Text) ? pLabel.Text : null;

	static void Find(Control pControl, string sTarget, List<Control> aFound, List<Control> aBeside)
	{
		if (!pControl.Visible) return;
		if (sTarget.Equals(pControl.Name, StringComparison.OrdinalIgnoreCase) || ((pControl is CButton || pControl is CTextBox || pControl is CCheckBox || pControl is CLabel) && sTarget.Equals((pControl.Text ?? "").Replace("\r", "").Replace("\n", " / ").Trim(), StringComparison.OrdinalIgnoreCase)))
			aFound.Add(pControl);
		if (sTarget.Equals(Beside(pControl), StringComparison.OrdinalIgnoreCase))
			aBeside.Add(pControl);
		for (int i = 0; i < pControl.Controls.Count; i++) Find(pControl.Controls[i], sTarget, aFound, aBeside);
	}

	/// <summary>
	/// Taps the top-most visible control with that text or name (a text box also gets the focus; a button or check box
	/// without either by the label beside it first), else a grid row's cell with that text. "TEXT #N" taps the N-th
	/// of them from the top of the screen.
	/// </summary>
	public static bool Tap(string sTarget)
	{
		Settle();
		System.Text.RegularExpressions.Match pNth = System.Text.RegularExpressions.Regex.Match(sTarget, @"^(.*) #(\d+)$");
		int iNth = pNth.Success ? int.Parse(pNth.Groups[2].Value) : 0;
		if (pNth.Success) sTarget = pNth.Groups[1].Value;
		List<Control> aFound = new List<Control>(), aBeside = new List<Control>();
		ActivityHost.RunSync(() => { if (CWndMobile.m_pInstance != null) Find(CWndMobile.m_pInstance, sTarget.Trim(), aFound, aBeside); });
		if (aBeside.Count > 0) aFound = aBeside;
		if (aFound.Count == 0)
		{
			bool bRow = ActivityHost.RunSync(() => CWndMobile.m_pInstance != null && TapRow(CWndMobile.m_pInstance, sTarget.Trim()));
			Settle();
			return bRow;
		}
		Control pTarget = aFound[iNth > 0 && iNth <= aFound.Count ? iNth - 1 : aFound.Count - 1];
		if (pTarget is CTextBox pBox) ActivityHost.RunSync(() => pBox.m_pEditText.RequestFocus());
		ActivityHost.Tap(pTarget is CTextBox pText ? (View)pText.m_pEditText : pTarget is CCheckBox pCheckBox ? pCheckBox.m_pBox.m_pAbsoluteLayout : pTarget.m_pAbsoluteLayout);
		Settle();
		return true;
	}

	/// <summary>Taps the first row of a visible grid that shows that text in a cell, on that cell.</summary>
	static bool TapRow(Control pControl, string sTarget)
	{
		if (!pControl.Visible) return false;
		if (pControl is DataGrid pGrid && pGrid.Adapter != null)
			for (int iRow = 0; iRow < pGrid.Adapter.Count; iRow++)
				foreach (DataGridColumn pColumn in pGrid.m_aColumns)
					if (sTarget.Equals(pGrid.Adapter.CellToString(iRow, pColumn).Trim(), StringComparison.OrdinalIgnoreCase)) { pGrid.OnCellClick(pColumn, iRow); return true; }
		for (int i = 0; i < pControl.Controls.Count; i++)
			if (TapRow(pControl.Controls[i], sTarget)) return true;
		return false;
	}

	public static bool Type(string sText)
	{
		bool bTyped = ActivityHost.TypeText(sText);
		Settle();
		return bTyped;
	}

	public static void Key(string sKey)
	{
		ActivityHost.PressKey(Enum.Parse<Keycode>(sKey, true));
		Settle();
	}

	/// <summary>Presses the top dialog's button or picks its item with that text.</summary>
	public static bool Pick(string sTarget)
	{
		Settle();
		Dialog[] aDialogs = ActivityHost.Dialogs;
		if (aDialogs.Length == 0) return false;
		Dialog pDialog = aDialogs[aDialogs.Length - 1];
		var d = ActivityHost.Describe(pDialog);
		DialogButtonType[] aButtons = { DialogButtonType.Positive, DialogButtonType.Negative, DialogButtonType.Neutral };
		for (int i = 0; i < 3; i++)
			if (sTarget.Equals(d.Buttons[i], StringComparison.OrdinalIgnoreCase)) { ActivityHost.PressButton(pDialog, aButtons[i]); Settle(); return true; }
		for (int i = 0; i < d.Items.Length; i++)
			if (sTarget.Equals(d.Items[i], StringComparison.OrdinalIgnoreCase)) { ActivityHost.PickItem(pDialog, i); Settle(); return true; }
		return false;
	}
}
