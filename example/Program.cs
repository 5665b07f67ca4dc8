/*
 * Shows a Yes/No question with a check box and a 10-second timeout, with No preselected, then
 * prints the result, the check box state and whether the timeout ended it.
 */
using System;
using System.Windows.Forms;

class Program
{
	[STAThread]
	static void Main()
	{
		using (var box = new Welranix.Windows.Forms.MessageBox())
		{
			box.Message = "Save the changes to report.txt?";
			box.Caption = "Example";
			box.Buttons = MessageBoxButtons.YesNo;
			box.Icon = MessageBoxIcon.Question;
			box.DefaultButton = MessageBoxDefaultButton.Button2;
			box.CheckBoxEnabled = true;
			box.Timeout = 10;

			DialogResult result = box.ShowDialog();
			Console.WriteLine("Result: {0}, Checked: {1}, IsTimedOut: {2}", result, box.Checked, box.IsTimedOut);
		}
	}
}
