/*
 * Checks MessageBox property rules that throw without any window, then shows the box modally and
 * inspects or drives it from inside its own message loop. Show starts a 500 ms Windows Forms timer
 * before ShowDialog, so Tick runs on the UI thread while the box is open and hands the newest open
 * form to the test's action. A failing action closes the form to end the loop, and the error is
 * rethrown after ShowDialog returns. Actions that only read leave the box open, so those tests
 * rely on Timeout to close it.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using MessageBox = Welranix.Windows.Forms.MessageBox;

public class MessageBoxRuleTests
{
	[Fact]
	public void NegativeTimeoutIsRefused()
	{
		Assert.Throws<ArgumentOutOfRangeException>(() => new MessageBox().Timeout = -1);
	}

	[Fact]
	public void FormatThatDoesNotFormatIsRefusedAndThePreviousStays()
	{
		var box = new MessageBox { TimeoutTextFormat = "{0} s" };
		// The setter refuses a format that asks for a second value and leaves "{0} s" in place.
		Assert.Throws<FormatException>(() => box.TimeoutTextFormat = "{1} s");
		Assert.Equal("{0} s", box.TimeoutTextFormat);
	}
}

public class MessageBoxWindowTests
{
	// Shows the box and, half a second later, acts on it as the user would.
	private static DialogResult Show(MessageBox box, Action<Form> act, IWin32Window owner = null)
	{
		Exception error = null;
		var timer = new Timer { Interval = 500 };
		timer.Tick += delegate
		{
			// The timer is stopped first so the action runs only once, even while the box stays
			// open for seconds.
			timer.Stop();
			// This assumes the box is the most recently opened form.
			Form form = Application.OpenForms[Application.OpenForms.Count - 1];
			try { act(form); }
			catch (Exception e) { error = e; form.Close(); }
		};
		timer.Start();
		DialogResult result = box.ShowDialog(owner);
		if (error != null) throw error;
		return result;
	}

	private static T[] Controls<T>(Form form)
	{
		return form.Controls.OfType<T>().ToArray();
	}

	private static Button Button(Form form, string text)
	{
		// Single throws when no button, or more than one, carries that text, and that fails the
		// test.
		return Controls<Button>(form).Single(b => b.Text == text);
	}

	[Fact]
	public void ShowDialogShowsTheBoxAndReturnsThePressedButton()
	{
		var box = new MessageBox { Message = "Go on?", Caption = "Question", Buttons = MessageBoxButtons.YesNoCancel, Icon = MessageBoxIcon.Question, DefaultButton = MessageBoxDefaultButton.Button2 };
		string title = null, focused = null;
		string[] buttons = null;
		DialogResult result = Show(box, form =>
		{
			title = form.Text;
			buttons = Controls<Button>(form).Select(b => b.Text).ToArray();
			focused = form.ActiveControl.Text;
			Button(form, "Cancel").PerformClick();
		});
		Assert.Equal("Question", title);
		Assert.Equal(new[] { "Yes", "No", "Cancel" }, buttons);
		// Button2 of Yes, No and Cancel is No, which must have focus when the box opens.
		Assert.Equal("No", focused);
		Assert.Equal(DialogResult.Cancel, result);
		Assert.False(box.IsTimedOut);
	}

	[Fact]
	public void ServiceNotificationDropsTheOwner()
	{
		var box = new MessageBox { Options = MessageBoxOptions.ServiceNotification };
		// shownOwner starts as owner, so a null value proves the box cleared the owner rather than
		// the action never running.
		Form owner = new Form(), shownOwner = owner;
		Show(box, form => { shownOwner = form.Owner; form.Close(); }, owner);
		Assert.Null(shownOwner);
	}

	[Fact]
	public void WithNoCaptionTheTitleIsTheIconNameOrTheResourceCaption()
	{
		// The action only reads the title, so the one-second timeout is what closes each box here.
		var box = new MessageBox { Icon = MessageBoxIcon.Warning, Timeout = 1 };
		string title = null;
		Show(box, form => title = form.Text);
		Assert.Equal("Warning", title);
		// The box timing out shows that the timer found it under that title.
		Assert.True(box.IsTimedOut);

		box.Icon = MessageBoxIcon.None;
		Show(box, form => title = form.Text);
		Assert.Equal("Message", title);
		Assert.True(box.IsTimedOut);
	}

	[Fact]
	public void TheCheckBoxStandsAboveTheButtonsAndItsStateIsKept()
	{
		var box = new MessageBox { Caption = "Remember", Buttons = MessageBoxButtons.OKCancel, CheckBoxEnabled = true, CheckBoxText = "Remember me" };
		string text = null;
		bool aboveButtons = false, buttonsInside = false;
		DialogResult result = Show(box, form =>
		{
			CheckBox checkBox = Controls<CheckBox>(form).Single();
			Button ok = Button(form, "OK");
			text = checkBox.Text;
			// Bottom at or above Top lets the two controls touch but not overlap.
			aboveButtons = checkBox.Bottom <= ok.Top;
			buttonsInside = ok.Bottom <= form.ClientSize.Height;
			checkBox.Checked = true;
			ok.PerformClick();
		});
		Assert.Equal("Remember me", text);
		Assert.True(aboveButtons);
		Assert.True(buttonsInside);
		Assert.Equal(DialogResult.OK, result);
		Assert.True(box.Checked);
	}

	[Fact]
	public void TimeoutCountsDownAndPressesTheDefaultButton()
	{
		var box = new MessageBox { Caption = "Countdown", Buttons = MessageBoxButtons.YesNo, DefaultButton = MessageBoxDefaultButton.Button2, Timeout = 2, TimeoutTextFormat = "{0} s left" };
		string countdown = null;
		// The label is read at 0.5 s, while it still shows 2; the timeout then presses Button2,
		// which is No.
		Assert.Equal(DialogResult.No, Show(box, form => countdown = Controls<Label>(form).Single().Text));
		Assert.Equal("2 s left", countdown);
		Assert.True(box.IsTimedOut);

		// Past the last button the first one is pressed; without DisplayTimeout there is no label.
		box.DefaultButton = MessageBoxDefaultButton.Button3;
		box.Timeout = 1;
		box.DisplayTimeout = false;
		int labels = -1;
		Assert.Equal(DialogResult.Yes, Show(box, form => labels = Controls<Label>(form).Length));
		Assert.Equal(0, labels);
		Assert.True(box.IsTimedOut);

		// The click at 0.5 s comes before the two-second timeout, so IsTimedOut is false.
		box.Timeout = 2;
		Assert.Equal(DialogResult.No, Show(box, form => Button(form, "No").PerformClick()));
		Assert.False(box.IsTimedOut);
	}

	[Fact]
	public void TheSameComponentShowsItsCheckBoxAndCountdownAgain()
	{
		// Showing one instance twice checks that a second ShowDialog builds both extra controls
		// again; the texts are the defaults, with 1 filled into the countdown format.
		var box = new MessageBox { Caption = "Again", CheckBoxEnabled = true, Timeout = 1 };
		for (int i = 0; i < 2; i++)
		{
			string checkBoxText = null, countdown = null;
			Assert.Equal(DialogResult.OK, Show(box, form =>
			{
				checkBoxText = Controls<CheckBox>(form).Single().Text;
				countdown = Controls<Label>(form).Single().Text;
			}));
			Assert.Equal("Do not show again", checkBoxText);
			Assert.Equal("Closing in 1 seconds", countdown);
			Assert.True(box.IsTimedOut);
		}
	}
}
