/*
 * Runs a modal feedback window that collects an email address and message text, checks them as the
 * user types, and sends them with an optional log file attached. The window is its own data
 * context, so each bound property raises PropertyChanged to drive the XAML's error messages, the
 * submit button and the animation positions. MetroWindow_Loaded looks up the storyboards and the
 * result templates that the submit handler later swaps into root_template. Sending runs on a
 * worker task and then returns to the UI thread to show the success or failure template.
 */
using FileReportWrapper;
using iAnyGo.Helper;
using iAnyGo.Manager;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using Peldabex.UI.Command;
using Peldabex.UI.Controls;
using Peldabex.Util;
using Peldabex.Util.NetUtils;
using WebLogWrapper;

namespace iAnyGo.Dialog
{
	/// <summary>
	/// FeedbackDialog.xaml 的交互逻辑
	/// </summary>
	public partial class FeedbackDialog : MetroWindow, INotifyPropertyChanged
	{
		/// <summary>
		/// Holds the dialog that is currently shown; ShowFeedbackDialog closes and replaces any
		/// earlier one.
		/// </summary>
		public static FeedbackDialog Instance;


		/// <summary>
		/// Filled in MetroWindow_Loaded with TryFindResource, which leaves a field null if its key
		/// is not found.
		/// </summary>
		private Storyboard msgStartstoryboard = null;
		private Storyboard msgEndstoryboard = null;

		/// <summary>
		/// Swapped into root_template to show the submitting, succeeded and failed states.
		/// </summary>
		private DataTemplate submittingTemplate = null;
		private DataTemplate submitSucceedTemplate = null;
		private DataTemplate submitFailedTemplate = null;

		/// <summary>
		/// Raw values read in the TextChanged handlers and used for validation; ContentText is
		/// trimmed.
		/// </summary>
		private string EmailText = string.Empty;
		private string ContentText = string.Empty;
		/// <summary>
		/// Lets tb_email_Loaded give the email box focus only the first time it loads.
		/// </summary>
		private bool firstLoaded = false;
		private string emailTextBinding = string.Empty;

		public string EmailTextBinding
		{
			get { return emailTextBinding; }
			set
			{
				emailTextBinding = value;
				RaisePropertyChanged("EmailTextBinding");
			}
		}

		private string contentTextBinding = string.Empty;

		public string ContentTextBinding
		{
			get { return contentTextBinding; }
			set
			{
				contentTextBinding = value;
				RaisePropertyChanged("ContentTextBinding");
			}
		}



		private Visibility verifyEmailVisibility = Visibility.Collapsed;

		public Visibility VerifyEmailVisibility
		{
			get { return verifyEmailVisibility; }
			set
			{
				verifyEmailVisibility = value;
				RaisePropertyChanged("VerifyEmailVisibility");
			}
		}

		private string verifyEmailText = string.Empty;

		public string VerifyEmailText
		{
			get { return verifyEmailText; }
			set
			{
				verifyEmailText = value;
				RaisePropertyChanged("VerifyEmailText");
			}
		}

		private Visibility verifyContentVisibility = Visibility.Collapsed;

		public Visibility VerifyContentVisibility
		{
			get { return verifyContentVisibility; }
			set
			{
				verifyContentVisibility = value;
				RaisePropertyChanged("VerifyContentVisibility");
			}
		}

		private string verifyContentText = string.Empty;

		public string VerifyContentText
		{
			get { return verifyContentText; }
			set
			{
				verifyContentText = value;
				RaisePropertyChanged("VerifyContentText");
			}
		}



		/// <summary>
		/// Recomputed on every text change and true only when the content is non-empty and the
		/// email passes Verify.IsEmail.
		/// </summary>
		private bool buttonSubmitIsEnable = false;

		public bool ButtonSubmitIsEnable
		{
			get { return buttonSubmitIsEnable; }
			set
			{
				buttonSubmitIsEnable = value;
				RaisePropertyChanged("ButtonSubmitIsEnable");
			}
		}


		/// <summary>
		/// Defaults to true, so the log file is attached unless the user clears the checkbox.
		/// </summary>
		private bool cbLogIsChecked = true;

		public bool CbLogIsChecked
		{
			get { return cbLogIsChecked; }
			set
			{
				cbLogIsChecked = value;
				RaisePropertyChanged("CbLogIsChecked");
			}
		}

		private double topPosBeforeAnimation;

		public double TopPosBeforeAnimation
		{
			get { return topPosBeforeAnimation; }
			set
			{
				topPosBeforeAnimation = value;
				RaisePropertyChanged("TopPosBeforeAnimation");
			}
		}

		/// <summary>
		/// Set just before the start storyboard runs. For example, with an owner Top of 100, owner
		/// Height of 600 and dialog Height of 400, it is 100 + (600 - 400) / 2 + 100 = 300.
		/// </summary>
		private double topPosAfterAnimation;

		public double TopPosAfterAnimation
		{
			get { return topPosAfterAnimation; }
			set
			{
				topPosAfterAnimation = value;
				RaisePropertyChanged("TopPosAfterAnimation");
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;
		/// <summary>
		/// Raises only when a handler is attached; the setters call it even when the value has not
		/// changed.
		/// </summary>
		public void RaisePropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		public RelayCommand OKCommand
		{
			get
			{
				// Builds a new command on each read, and running it closes the window.
				return new RelayCommand(p => this.Close(), null);
			}
		}

		public FeedbackDialog()
		{
			this.InitializeComponent();

			// Makes this window the binding source for its own XAML properties.
			this.DataContext = this;
		}

		private void MetroWindow_Loaded(object sender, RoutedEventArgs e)
		{
			msgStartstoryboard = (Storyboard)TryFindResource("BeginStoryboard");
			msgEndstoryboard = (Storyboard)TryFindResource("EndStoryboard");

			submittingTemplate = (DataTemplate)this.FindResource("SubmittingTemplate");
			submitSucceedTemplate = (DataTemplate)this.FindResource("SucceedTemplate");
			submitFailedTemplate = (DataTemplate)this.FindResource("FailedTemplate");

			// Stores the window's starting Top for the animations.
			TopPosBeforeAnimation = this.Top;
		}

		public static void ShowFeedbackDialog()
		{
			if (Instance != null)
			{
				Instance.Close();
				Instance = null;
			}
			Instance = new FeedbackDialog();
			Instance.Owner = Application.Current.MainWindow;
			Instance.WindowStartupLocation = WindowStartupLocation.CenterOwner;
			// ShowDialog blocks the caller until the dialog closes.
			Instance.ShowDialog();
		}

		private void tb_email_TextChanged(object sender, TextChangedEventArgs e)
		{
			this.EmailText = (sender as TextBox).Text;
			// Hides the email error once the text becomes a valid address or is cleared; it never
			// shows the error, which is left to LostFocus so a half-typed address is not flagged.
			if (VerifyEmailVisibility == Visibility.Visible && (Verify.IsEmail(EmailText) || EmailText == string.Empty))
			{
				VerifyEmailVisibility = Visibility.Collapsed;
			}
			if (!string.IsNullOrEmpty(this.ContentText) && Verify.IsEmail(this.EmailText))
				this.ButtonSubmitIsEnable = true;
			else
				this.ButtonSubmitIsEnable = false;
		}

		private void tb_email_LostFocus(object sender, RoutedEventArgs e)
		{
			// An empty email shows no message; only non-empty text that fails Verify.IsEmail does.
			if (!string.IsNullOrEmpty(this.EmailText) && !Verify.IsEmail(this.EmailText))
			{
				VerifyEmailVisibility = Visibility.Visible;
				VerifyEmailText = LanguageHelper.GetInstance().GetString("FeedBack_InvalidEmail");
			}
		}

		private void cb_attach_Click(object sender, RoutedEventArgs e)
		{
		}

		private void tb_content_TextChanged(object sender, TextChangedEventArgs e)
		{
			// Reads the whole rich text document as plain text; trimming makes whitespace-only
			// input count as empty.
			TextRange textRange = new TextRange((sender as RichTextBox).Document.ContentStart, (sender as RichTextBox).Document.ContentEnd);
			this.ContentText = textRange.Text.Trim();
			// ContentTextBinding is the text that is sent when the form is submitted.
			this.ContentTextBinding = this.ContentText;
			if (!string.IsNullOrEmpty(this.ContentText) && Verify.IsEmail(this.EmailText))
				this.ButtonSubmitIsEnable = true;
			else
				this.ButtonSubmitIsEnable = false;

		}

		private void tb_content_LostFocus(object sender, RoutedEventArgs e)
		{
			if (string.IsNullOrEmpty(this.ContentText))
			{
				VerifyContentVisibility = Visibility.Visible;
				VerifyContentText = LanguageHelper.GetInstance().GetString("FeedBack_EmptyContent");
			}
			else
				VerifyContentVisibility = Visibility.Collapsed;
		}

		private void btn_close_Click(object sender, RoutedEventArgs e)
		{
			this.Close();
		}

		private void btn_retry_Click(object sender, RoutedEventArgs e)
		{
			// Plays the end storyboard and returns to NormalTemplate, which is looked up again on
			// each retry.
			msgEndstoryboard.Begin();

			root_template.ContentTemplate = (DataTemplate)this.FindResource("NormalTemplate");
		}

		private void ButtonSubmit_Click(object sender, RoutedEventArgs e)
		{
			int ret;
			FileReportWrapper.FileReportWrapper reportInfo = null;
			// The log attachment is built only when the checkbox is set; otherwise reportInfo
			// stays null and is passed to AddReport as null.
			if(this.CbLogIsChecked)
			{
				string guid = WebLogWrapper.CWebLogWrapper.getInstance().GetUserGuid();
				// Uses a new random GUID when the logger has no user GUID, so the uploaded file
				// name still has a unique prefix.
				if (string.IsNullOrEmpty(guid))
				{
					guid = System.Guid.NewGuid().ToString();
				}
				reportInfo = new FileReportWrapper.FileReportWrapper();
				reportInfo.FilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "restore.log");
				reportInfo.FileDesc = string.Empty;
				reportInfo.FileMD5 = string.Empty;
				reportInfo.FileName = guid + "_restore.log";
				reportInfo.LangCode = string.Empty;
				// Reads the version from the executable by a relative file name.
				FileVersionInfo fileInfo = FileVersionInfo.GetVersionInfo("iAnyGo.exe");
				reportInfo.Version = fileInfo.FileVersion;
				reportInfo.ReportType = "102";
			}
			// When offline, shows the failure template at once and starts no task.
			if (!NetworkStatus.IsAvailable)
			{
				this.TopPosAfterAnimation = Owner.Top + (Owner.Height - this.Height) / 2 + 100;
				msgStartstoryboard.Begin();
				root_template.ContentTemplate = submitFailedTemplate;
				return;
			}

			if (msgStartstoryboard != null)
			{
				this.TopPosAfterAnimation = Owner.Top + (Owner.Height - this.Height) / 2 + 100;
				msgStartstoryboard.Begin();
				root_template.ContentTemplate = submittingTemplate;
			}
			// ret is assigned on the worker thread and read only inside the UI callback that the
			// same task queues afterwards.
			ret = -1;
			Task.Factory.StartNew(() =>
			{
				ret = CWebLogWrapper.getInstance().AddReport(VersionManager.GetInstance().CurrentVersion.ProductID, EmailTextBinding, ContentTextBinding, reportInfo);

				DispatcherHelper.CheckBeginInvokeOnUI(() =>
				{
					// A return value of 0 means the report was accepted.
					if (ret == 0)
					{
						WebLogHelper.WriteWebLog(UserOperations.FEEDBACK_SUCCESSFULLY, null);
						root_template.ContentTemplate = submitSucceedTemplate;
					}
					else
					{
						// With the network gone the failure is logged and shown. Otherwise the
						// success template is shown and up to three more attempts run in the
						// background, stopping at the first 0; their result never reaches the
						// user.
						if (!NetworkStatus.IsAvailable)
						{
							WebLogHelper.WriteWebLog(UserOperations.FEEDBACK_UNSUCCESSFULLY, null);
							root_template.ContentTemplate = submitFailedTemplate;
						}
						else
						{
							root_template.ContentTemplate = submitSucceedTemplate;
							Task.Factory.StartNew(() =>
								{
									for (int i = 0; i < 3; i++)
									{
										int res = CWebLogWrapper.getInstance().AddReport(VersionManager.GetInstance().CurrentVersion.ProductID, EmailTextBinding, ContentTextBinding, reportInfo);
										if (res == 0)
										{
											return;
										}
									}
								});
						}
					}
				});
			});

		}

		private void tb_email_Loaded(object sender, RoutedEventArgs e)
		{
			TextBox tb = sender as TextBox;
			// Gives the email box focus on its first load only.
			if (tb != null && !firstLoaded)
			{
				tb.Focus();
			}
			firstLoaded = true;
		}
	}
}
