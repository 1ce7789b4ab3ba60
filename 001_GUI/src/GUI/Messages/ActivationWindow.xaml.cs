/*
 * Activates a license: the typed code is posted with the machine id to up to three endpoints in
 * turn on a background thread, and the server's text reply is turned into a result dialog on the
 * UI thread. State passes through _activationCode and _result: registerUrl writes _result, and
 * DoTheRegister and UpdateUI read it. Only the last fallback attempt may write a debug log of the
 * failure and upload it zipped, at most once per window. The borderless window is dragged by its
 * label through Win32 messages.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using System.Windows.Interop;
using System.Net;
using System.Runtime.InteropServices;
using Configuration;
using Core;
using System.IO;
using System.Diagnostics;
using System.Threading;

namespace GUI.Messages
{
	public partial class ActivationWindow : Window
	{
		#region Dll Import
		/// <summary>
		/// WM_NCLBUTTONDOWN with HT_CAPTION tells Windows the left button went down on the title
		/// bar, which starts a native window drag.
		/// </summary>
		public const int WM_NCLBUTTONDOWN = 0xA1;
		public const int HT_CAPTION = 0x2;

		[DllImport("user32.dll")]
		public static extern int SendMessage(IntPtr hWnd, int Msg, int wParam, int lParam);

		[DllImport("user32.dll")]
		public static extern bool ReleaseCapture();
		#endregion

		/// <summary>
		/// Set when the first failure report is made, so later failures in this window skip logging
		/// and uploading.
		/// </summary>
		bool _sendingException;
		string _result;
		string _activationCode;

		public ActivationWindow()
		{
			InitializeComponent();

			LanguageManager.Instance.SetLanguage(this.Resources);
		}

		private void label1_MouseMove(object sender, MouseEventArgs e)
		{
			// Releasing the mouse capture first lets the window manager take over the drag started
			// by the simulated caption click.
			ReleaseCapture();
			SendMessage(new WindowInteropHelper(this).Handle, WM_NCLBUTTONDOWN, HT_CAPTION, 0);
		}

		private void CloseButton_Click(object sender, RoutedEventArgs e)
		{
			this.Close();
		}

		private void registerUrl(string url, bool sendException)
		{
			// Declared outside the try so the catch block can log what was about to be sent.
			string postData = "";
			try
			{
				postData = "code=" + this._activationCode + "&machine=" + ConfigurationManager.Instance.MachineId;

				HttpWebRequest formData = (HttpWebRequest)WebRequest.Create(url);
				formData.ContentType = "application/x-www-form-urlencoded";
				formData.Method = "POST";
				Byte[] byData = Encoding.UTF8.GetBytes(postData);
				using (Stream stPost = formData.GetRequestStream())
				{ stPost.Write(byData, 0, byData.Length); }

				HttpWebResponse webResponse = (HttpWebResponse)formData.GetResponse();
				Stream receiveStream = webResponse.GetResponseStream();
				Encoding encode = System.Text.Encoding.GetEncoding("utf-8");
				StreamReader streamRead = new StreamReader(receiveStream, encode);

				// The whole response body becomes _result; UpdateUI compares it with "yes",
				// "incorrect", "inuse" and "expired".
				this._result = streamRead.ReadToEnd();
				webResponse.Close();
			}
			catch (Exception exception)
			{
				if (!this._sendingException && sendException)
				{
					this._sendingException = true;

					string myDocs = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\YouTubeByClick\\DebugLog.txt";
					// The activation code is masked before logging; for example
					// code=ABC123&machine=M is written as code=***&machine=M.
					string loggedPostData = string.IsNullOrEmpty(this._activationCode) ? postData : postData.Replace(this._activationCode, "***");
					File.AppendAllText(myDocs, "PostData: " + loggedPostData + "\n");
					File.AppendAllText(myDocs, "User: " + ConfigurationManager.Instance.Core + "\n");
					File.AppendAllText(myDocs, "\n----------------------------------------------------------------\n");
					this.AppendException(exception, myDocs, "");

					WinUtils.CompressFile(myDocs, myDocs + ".zip");

					// Upload failures are swallowed; the zip and the log are deleted in either
					// case.
					try
					{
						WebClient client = new WebClient() { Headers = { { "Content-Type", "binary/octet-stream" } } };

						byte[] result = client.UploadFile("http://logic.service-host.example/ActivationCrash.php?version=" + ConfigurationManager.Instance.Version, "POST", myDocs + ".zip");

						string upload_result = UTF8Encoding.UTF8.GetString(result, 0, result.Length);
					}
					catch { }
					File.Delete(myDocs + ".zip");
					File.Delete(myDocs);
				}
				// "error" is also the marker DoTheRegister checks before trying the next server.
				this._result = "error";
			}
		}

		private void AppendException(Exception exception, string file, string startSpaces)
		{
			if (exception != null)
			{
				File.AppendAllText(file, startSpaces + "Message: " + exception.Message + "\n");
				File.AppendAllText(file, startSpaces + "StackTrace: " + exception.StackTrace + "\n");
				File.AppendAllText(file, startSpaces + "Data: " + exception.Data.ToString() + "\n");

				// Recurses down the InnerException chain, adding another "Inner " prefix at each
				// level, so the second inner exception's lines start with "Inner Inner Message:".
				this.AppendException(exception.InnerException, file, startSpaces + "Inner ");
			}
		}

		private void DoTheRegister()
		{
			// Each attempt overwrites _result, so the next server is tried only while the previous
			// attempt ended in an exception; only the third attempt may send a report.
			this.registerUrl("http://logic.service-host.example/Activate.php", false);

			if (this._result == "error")
				this.registerUrl("http://logic.product-site.example/Activate.php", false);

			if (this._result == "error")
				this.registerUrl("http://" + ConfigurationManager.Instance.ActivationServerIP + "/Activate.php", true);

			// Runs on the worker thread, so UpdateUI is queued to the UI thread with BeginInvoke
			// and not awaited.
			this.TryInvoke(new EmptyDelegate(UpdateUI), false, new object[0]);
		}

		public delegate void EmptyDelegate();

		private void UpdateUI()
		{
			NiceMessageBox messageBox = new NiceMessageBox();

			// The box is cleared and the window re-enabled for every result; a reply other than
			// the five handled strings shows no dialog.
			this.codeTextBox.Text = "";
			this.EnableAll(true);

			if (this._result == "yes")
			{
				// On success the configuration is reloaded and this window is closed before the
				// success dialog is shown.
				GlobalConfiguration.Instance.LoadConfigAsync();
				messageBox.SetRegisteredSuccessfully();
				this.Close();
				messageBox.ShowDialog();
			}
			else if (this._result == "incorrect")
			{
				messageBox.SetRegisterdFailedInvalidLicense();
				messageBox.ShowDialog();
			}
			else if (this._result == "inuse")
			{
				messageBox.SetRegisterdFailedInUse();
				messageBox.ShowDialog();
			}
			else if (this._result == "expired")
			{
				messageBox.SetRegisterdFailedExceeded();
				messageBox.ShowDialog();
			}
			else if (this._result == "error")
			{
				CanDetectMessageBox errorMessage = new CanDetectMessageBox();
				errorMessage.SetMode(CanDetectMessageBox.SheepMessageMode.CantAccessInternet);
				errorMessage.ShowDialog();
			}
		}

		private void EnableAll(bool enable)
		{
			this.IsEnabled = enable;
		}

		/// <summary>
		/// Invokes a delegate asynchronously or synchronously depending on the argument
		/// </summary>
		/// <param name="method">The delegate to invoke</param>
		/// <param name="synchronize">Whether the call should be synchronous</param>
		/// <param name="args">Arguments to the delegate</param>
		/// <returns>If synchronous, the return value of the delegate being called. Otherwise, null is returned</returns>
		public object TryInvoke(Delegate method, bool synchronize, params object[] args)
		{
			try
			{
				// In the asynchronous branch the returned value is the DispatcherOperation from
				// BeginInvoke; an InvalidOperationException from the dispatcher yields null.
				if (synchronize)
					return Dispatcher.Invoke(method, args);
				else
					return Dispatcher.BeginInvoke(method, args);
			}
			catch (InvalidOperationException) { return null; }
		}

		private void DirLabel_Click(object sender, RoutedEventArgs e)
		{
			GuiUtils.SafeStart("https://www.product-site.example/Restore-Activation-Code.php");
			CoreManager.Instance.AddPremium("activation", false, false, true);

			this.Close();
		}

		private void activationButton(object sender, RoutedEventArgs e)
		{
			DoTheActivationButton();
		}

		private void DoTheActivationButton()
		{
			// Codes of five characters or fewer are ignored without any message.
			if (this.codeTextBox.Text.Length > 5)
			{
				this._activationCode = this.codeTextBox.Text;
				// The window stays disabled until UpdateUI runs, which blocks a second submission
				// while a request is in flight.
				this.EnableAll(false);
				Thread t = new Thread(new ThreadStart(DoTheRegister));
				t.Start();
			}
		}

		private void codeTextBox_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Enter)
				DoTheActivationButton();
		}
	}
}
