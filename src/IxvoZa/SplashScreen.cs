/*
 * Shows a borderless, topmost splash form on its own STA thread and fades it in with a timer.
 * ShowSplashScreen starts the thread, and CloseForm waits five seconds, raises closeRequested and
 * joins the thread. The tick handler then enables the button, and clicking it reverses the fade
 * until the form closes. Static fields carry this state across both threads. Two static helpers
 * build a dated string for a trial window and an MD5 hex digest.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Threading;
using System.Diagnostics;
using System.ComponentModel;
using System.Data;
using System.Text;
using System.Security.Cryptography;


namespace IxvoZa
{
	internal class SplashScreen : System.Windows.Forms.Form
	{
		/// <summary>
		/// The date loop's bound is inclusive, so this value yields one more entry than its number.
		/// </summary>
		private const int daysEnabled = 15; // change this to enable longer for your free software
		private static System.Windows.Forms.Timer timer;
		private System.ComponentModel.IContainer components;

		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.LinkLabel linkLabel1;
		private System.Windows.Forms.LinkLabel linkLabel2;
		private System.Windows.Forms.Button button1;
		private Label label2;
		private Label label3;
		
		/// <summary>
		/// The form starts fully transparent. The 10 ms timer raises Opacity by opacity_incr on
		/// each tick, so 0.01 per tick reaches 1 after about 100 ticks.
		/// </summary>
		public  SplashScreen(){
			
			InitializeComponent();
			label3.Visible = true;
			timer        = new System.Windows.Forms.Timer();
			Opacity      = 0;
			timer.Interval = 10;
			timer.Tick  += new System.EventHandler(timer_Tick);
			timer.Start();
			}

		/// <summary>
		/// Expects indate with the year at characters 0–3, the month at 5–6 and the day at 8–9. A
		/// shorter or non-numeric string throws from Substring or Convert, and an impossible date
		/// throws from the DateTime constructor.
		/// </summary>
		public static string getDateString(string indate)
		{
			StringBuilder sb = new StringBuilder();
			bool badDate = false;
			int dd, dm, dy;
			int year, month, day;
			dy = Convert.ToInt32(indate.Substring(0, 4));
			dm = Convert.ToInt32(indate.Substring(5, 2));
			dd = Convert.ToInt32(indate.Substring(8, 2));
			DateTime thedate = new DateTime(dy, dm, dd);
			
			DateTime date = new DateTime(thedate.Year , thedate.Month, thedate.Day);    
			// With daysEnabled at 15 this writes 16 entries. Index 3, for example, writes "A03{",
			// then the year, "&*&", the month, "|*|", the day without zero padding, and "}Z".
			for ( int i = 0; i <= daysEnabled; i++)
			{
				sb.Append("A");
				if (i < 10) 
					sb.Append("0");
				sb.Append(i.ToString());
				sb.Append("{");
				year = date.Year;
				month = date.Month;
				day = date.Day;


				sb.Append(year.ToString());
				sb.Append("&*&");
				sb.Append(month.ToString());
				sb.Append("|*|");
				sb.Append(day.ToString());
				sb.Append("}Z");
				
				// Set when any date in the window equals today's local date.
				if (date.Year == DateTime.Now.Year) 
					if (date.Month == DateTime.Now.Month) 
						if (date.Day == DateTime.Now.Day) 
							badDate = true;
				
				date = date.AddDays(1);

			}
			
			// If today falls outside the window, null is returned instead of the built string.
			if (!badDate)
				return null;

			return sb.ToString();
		}

		
		/// <summary>
		/// Encodes input as ASCII, so characters beyond ASCII become '?', and returns the 16-byte
		/// digest as 32 uppercase hex characters.
		/// </summary>
		public static string CalculateMD5Hash(string input)
		{
			// step 1, calculate MD5 hash from input
			MD5 md5 = System.Security.Cryptography.MD5.Create();
			byte[] inputBytes = System.Text.Encoding.ASCII.GetBytes(input);
			byte[] hash = md5.ComputeHash(inputBytes);

			// step 2, convert byte array to hex string
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < hash.Length; i++)
			{
				sb.Append(hash[i].ToString("X2"));
			}
			return sb.ToString();
		}




		/// <summary>
		/// These fields are static, so the calling thread and the splash thread share them.
		/// </summary>
		private static SplashScreen frmSplash = null;
		private static Thread mThread = null;
		private static double opacity_incr = 0.01;
		private static  double opacity_decr = 0.01;
		private static int counter = 0;
		private static bool closeRequested = false;
		public static bool allow = true;
		public static bool runnedOnce = false;
		private static void ShowForm()
		{
			frmSplash = new SplashScreen();
			Application.Run(frmSplash);
		}

		public static void ShowSplashScreen()
		{
			// Make sure it's only launched once.
			if( frmSplash != null )
				return;
			// The form runs its own message loop on this thread. STA is required for Windows
			// Forms, and IsBackground keeps the thread from holding the process open.
			mThread = new Thread(new ThreadStart(SplashScreen.ShowForm));
			mThread.IsBackground = true;
			mThread.SetApartmentState(ApartmentState.STA);
			mThread.Start();
		}
		

		/// <summary>
		/// Blocks the caller: it sleeps five seconds, flags the close, then waits until the user's
		/// click has faded the form out and Application.Run returns.
		/// </summary>
		public static void CloseForm()
		{
			if (mThread.ThreadState != System.Threading.ThreadState.Stopped){
			System.Threading.Thread.Sleep(5000);
			closeRequested = true;
			mThread.Join();
			}
		}

		private void timer_Tick(System.Object sender,System.EventArgs e){
			
			counter += timer.Interval;
			
			// closeRequested is written by the calling thread and read here on the UI thread, so
			// the button becomes usable on the first tick after CloseForm sets it.
			if (closeRequested){
				button1.Text = "Press to continue>>>";
				button1.Enabled = true;
			}

			if (opacity_incr>0) {
				if (Opacity<1) 
					Opacity +=opacity_incr;
			}
			else {

		// After the click opacity_incr is negative, so each tick lowers Opacity until it reaches 0
		// and Close ends the message loop.
		if (closeRequested){	
					if (button1.Enabled == false) button1.Enabled = true;
					if (Opacity > 0)
						Opacity+=opacity_incr;
					else
					Close();
				}
			
			}		
			}

		private void linkLabel1_LinkClicked(System.Object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{

			Process.Start((string)linkLabel1.Links[0].LinkData);			
		}

		private void linkLabel2_LinkClicked(System.Object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{

			Process.Start((string)linkLabel2.Links[0].LinkData);			
		}
		
		private void SplashScreen_Load(object sender, EventArgs e)
		{
		    linkLabel1.Links[0].LinkData = "http://www.vendor.example";          // homepage link
			linkLabel2.Links[0].LinkData = "http://www.vendor.example/english/DigitalClockPage.php"; // order on-line
		}

		/// <summary>
		/// Flips the fade direction and clears the static references, so a later ShowSplashScreen
		/// can start a new form.
		/// </summary>
		private void button1_Click(object sender, EventArgs e)
		{
			if (frmSplash != null)
					opacity_incr = -opacity_decr;
			counter = 0;
			mThread = null;
			frmSplash = null;
		}

		protected override void Dispose(bool disposing)
		{
			if( disposing ){if(components != null){components.Dispose();}}
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			label1 = new Label();
			linkLabel1 = new LinkLabel();
			linkLabel2 = new LinkLabel();
			button1 = new Button();
			label2 = new Label();
			label3 = new Label();
			SuspendLayout();
			// 
			// label1
			// 
			label1.AutoSize = true;
			label1.BackColor = Color.Transparent;
			label1.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(204)));
			label1.ForeColor = Color.MidnightBlue;
			label1.Location = new Point(154, 149);
			label1.Name = "label1";
			label1.Size = new Size(249, 16);
			label1.TabIndex = 0;
			label1.Text = "IxvoZa © 2007 ElnoVik";
			// 
			// linkLabel1
			// 
			linkLabel1.AutoSize = true;
			linkLabel1.BackColor = Color.Transparent;
			linkLabel1.Font = new Font("Tahoma", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
			linkLabel1.LinkColor = Color.Blue;
			linkLabel1.Location = new Point(173, 260);
			linkLabel1.Name = "linkLabel1";
			linkLabel1.Size = new Size(182, 14);
			linkLabel1.TabIndex = 1;
			linkLabel1.TabStop = true;
			linkLabel1.Text = "http://www.vendor.example";
			linkLabel1.LinkClicked += new LinkLabelLinkClickedEventHandler(linkLabel1_LinkClicked);
			// 
			// linkLabel2
			// 
			linkLabel2.AutoSize = true;
			linkLabel2.BackColor = Color.Transparent;
			linkLabel2.Font = new Font("Tahoma", 9F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(204)));
			linkLabel2.LinkColor = Color.Blue;
			linkLabel2.Location = new Point(221, 220);
			linkLabel2.Name = "linkLabel2";
			linkLabel2.Size = new Size(87, 14);
			linkLabel2.TabIndex = 2;
			linkLabel2.TabStop = true;
			linkLabel2.Text = "Order on-line";
			linkLabel2.LinkClicked += new LinkLabelLinkClickedEventHandler(linkLabel2_LinkClicked);
			// 
			// button1
			// 
			button1.BackColor = Color.Transparent;
			button1.Enabled = false;
			button1.Font = new Font("Verdana", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
			button1.ForeColor = Color.Black;
			button1.Location = new Point(176, 298);
			button1.Name = "button1";
			button1.Size = new Size(179, 26);
			button1.TabIndex = 3;
			button1.Text = "Wait for a sec...";
			button1.UseVisualStyleBackColor = false;
			button1.Click += new EventHandler(button1_Click);
			// 
			// label2
			// 
			label2.AutoSize = true;
			label2.BackColor = Color.Transparent;
			label2.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
			label2.ForeColor = Color.MidnightBlue;
			label2.Location = new Point(220, 175);
			label2.Name = "label2";
			label2.Size = new Size(88, 16);
			label2.TabIndex = 4;
			label2.Text = "Version 1.000";
			// 
			// label3
			// 
			label3.AutoSize = true;
			label3.BackColor = Color.Transparent;
			label3.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
			label3.ForeColor = Color.MidnightBlue;
			label3.Location = new Point(212, 191);
			label3.Name = "label3";
			label3.Size = new Size(104, 16);
			label3.TabIndex = 5;
			label3.Text = "Free 15-day trial";
			label3.Visible = false;
			// 
			// SplashScreen
			// 
			AutoScaleDimensions = new SizeF(6F, 13F);
			AutoScaleMode = AutoScaleMode.Font;
			BackgroundImage = global::IxvoZa.Properties.Resources.Splash;
			BackgroundImageLayout = ImageLayout.Stretch;
			ClientSize = new Size(528, 337);
			ControlBox = false;
			Controls.Add(label3);
			Controls.Add(label2);
			Controls.Add(button1);
			Controls.Add(linkLabel2);
			Controls.Add(linkLabel1);
			Controls.Add(label1);
			FormBorderStyle = FormBorderStyle.None;
			MaximizeBox = false;
			MinimizeBox = false;
			Name = "SplashScreen";
			ShowIcon = false;
			SizeGripStyle = SizeGripStyle.Hide;
			StartPosition = FormStartPosition.CenterScreen;
			Text = "SplashScreen";
			TopMost = true;
			Load += new EventHandler(SplashScreen_Load);
			ResumeLayout(false);
			PerformLayout();

		}


	}
}
