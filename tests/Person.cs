using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace Tests
{
	/// <summary>
	/// Does a person's part while a construction runs: presses the splash's button once it is
	/// enabled, and closes the message box that follows, noting what each showed.
	/// </summary>
	public class Person
	{
		public string ButtonText, Caption, Message;

		public static Person Watch(Action construct)
		{
			Person person = new Person();
			bool done = false;
			Thread watcher = new Thread(() => { while (!Volatile.Read(ref done)) { person.Look(); Thread.Sleep(100); } });
			watcher.Start();
			try { construct(); }
			finally { Volatile.Write(ref done, true); watcher.Join(); }
			return person;
		}

		private void Look()
		{
			foreach (Form form in Application.OpenForms.Cast<Form>().ToArray())
			{
				try
				{
					if (form.Name == "SplashScreen")
					{
						Button button = (Button)form.Controls.Find("button1", false)[0];
						form.Invoke(new Action(() => { if (button.Enabled && ButtonText == null) { ButtonText = button.Text; button.PerformClick(); } }));
					}
					else form.Invoke(new Action(() =>
					{
						Caption = form.Text;
						// Mono's message box keeps its text in this field.
						Message = (string)form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
						form.Close();
					}));
				}
				catch (InvalidOperationException) { } // the form closed meanwhile
			}
		}
	}
}
