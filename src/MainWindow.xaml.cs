/*
 * Main window code-behind: it lists record rows in a grid and runs each long operation behind a
 * loading panel whose visibility and two messages are bound to this window's own properties.
 * Startup, querying, sending, remote query and delete share one pattern: hide the panel's close
 * button, set the messages, show the panel, do the work on a pool thread, then continue on the UI
 * synchronization context to update the grid and close or keep the panel. `CompanyInfoList` is the
 * single collection the grid shows; it is cleared and refilled, never replaced. Send, remote query
 * and delete refresh the grid through `Query` when they succeed.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SelraBex.Lib;
using SelraBex.Lib.Core;
using SelraBex.Lib.DataModel;
using SelraBex.Lib.Enums;
using MahApps.Metro.Controls.Dialogs;

namespace SelraBex
{
    public partial class MainWindow: INotifyPropertyChanged
    {
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Public field bound to the grid in the constructor; it is only cleared and refilled, so
		/// that binding stays valid. Every change happens in continuations scheduled on the UI
		/// context, because WPF needs collection changes on the dispatcher thread.
		/// </summary>
		public ObservableCollection<CompanyInfoDto> CompanyInfoList = new ObservableCollection<CompanyInfoDto>();

        private bool _panelLoading;
        /// <summary>
        /// Drives the loading panel's visibility through the binding set up by `DataContext =
        /// this`; the setter raises the change event even when the value is unchanged.
        /// </summary>
        public bool PanelLoading
        {
            get => _panelLoading;
	        set
	        {
				_panelLoading = value;
				RaisePropertyChanged("PanelLoading");
	        }
        }

		private string _panelMainMessage = "Main Loading Message";
	    public string PanelMainMessage
	    {
		    get => _panelMainMessage;
		    set
		    {
				_panelMainMessage = value;
				RaisePropertyChanged("PanelMainMessage");
		    }
	    }

	    private string _panelSubMessage = "Sub Loading Message";
	    public string PanelSubMessage
	    {
		    get => _panelSubMessage;
		    set
		    {
				_panelSubMessage = value;
				RaisePropertyChanged("PanelSubMessage");
		    }
	    }

	    /// <summary>
	    /// Each command is an expression-bodied property, so every access builds a new
	    /// `DelegateCommand`. This one and `HidePanelCommand` both just clear `PanelLoading`.
	    /// </summary>
	    public ICommand PanelCloseCommand =>
		    new DelegateCommand(parameter =>
		    {
				PanelLoading = false;
		    });

	    public ICommand ShowPanelCommand =>
		    new DelegateCommand(parameter =>
		    {
			    PanelLoading = true;
		    });

	    public ICommand HidePanelCommand =>
		    new DelegateCommand(parameter =>
		    {
				PanelLoading = false;
		    });

	    /// <summary>
	    /// Adds the "Bilgi: " prefix to the parameter. It is run from inside the background tasks
	    /// through `ExecuteChangeSubMessageCommand`, so the sub-message follows each step while the
	    /// work runs.
	    /// </summary>
	    public ICommand ChangeSubMessageCommand =>
		    new DelegateCommand(newSubMessage =>
		    {
			    PanelSubMessage = $"Bilgi: {newSubMessage}";
		    });

	    /// <summary>
	    /// Unlike `ChangeSubMessageCommand`, this one adds no prefix and uses the parameter's
	    /// `ToString()` text as the whole sub-message.
	    /// </summary>
	    public ICommand ShowErrorSubMessageCommand =>
		    new DelegateCommand(newSubMessage =>
		    {
			    PanelSubMessage = newSubMessage.ToString();
		    });

		/// <summary>
		/// Does nothing when no one has subscribed to `PropertyChanged`.
		/// </summary>
		protected void RaisePropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		/// <summary>
		/// `ItemsSource` points at `CompanyInfoList` once. The settings check waits for
		/// `ContentRendered`, so the window is already drawn when the loading panel appears over
		/// it.
		/// </summary>
		public MainWindow()
        {
            InitializeComponent();

			MetroDataGrid.ItemsSource = CompanyInfoList;

			this.ContentRendered += MainWindow_ContentRendered;

			DataContext = this;
        }

		/// <summary>
		/// Startup check. Three validator steps run one after another on a pool thread. Each is
		/// preceded by a sub-message and a one-second pause. The validator's `ErrMessages` text
		/// becomes the task result, which the continuation shows only when `BesParams.HasErrors` is
		/// set.
		/// </summary>
		private void MainWindow_ContentRendered(object sender, EventArgs e)
		{
			PanelMainMessage = "Ayarlar Kontrol Ediliyor";
			PanelSubMessage = "Lütfen Bekleyiniz...";
			// The close button is hidden so the panel can't be dismissed while the checks run. It
			// comes back only on the error path below.
			PnlLoading.btnClose.Visibility = Visibility.Hidden;

			if (ShowPanelCommand.CanExecute(null))
				ShowPanelCommand.Execute(null);

			Task<string>.Factory.StartNew(() =>
			{
				ExecuteChangeSubMessageCommand("Veritabanı bağlantısı kontrol ediliyor...");

				var validator = new BesParamsValidator();

				System.Threading.Thread.Sleep(1000);

				validator.ValidateDbConnection();

				ExecuteChangeSubMessageCommand("İnternet bağlantısı kontrol ediliyor...");

				System.Threading.Thread.Sleep(1000);

				validator.ValidateInternetConnection();

				ExecuteChangeSubMessageCommand("BES ayarları kontrol ediliyor...");

				System.Threading.Thread.Sleep(1000);

				validator.ValidateServiceParameters();

				return validator.ErrMessages;

			}).ContinueWith(t =>
					{
						// This runs even when the checks failed. It returns on its own when there
						// is no database connection. A load that throws is shown, and the panel then
						// goes on as below.
						try
						{
							InitializeDataList();
						}
						catch (Exception ex)
						{
							ShowUnhandledException(ex.Message);
						}

						// On errors the progress bar is hidden and the close button shown, so the
						// panel stays up with the collected messages until the user closes it.
						// Otherwise it closes by itself.
						if (BesParams.HasErrors)
						{
							if (ShowErrorSubMessageCommand.CanExecute(null))
								ShowErrorSubMessageCommand.Execute($"{Environment.NewLine}{Environment.NewLine}{t.Result}{Environment.NewLine}Kapat butonuna bastıktan sonra ayarlarınızı kontrol ediniz");

							PnlLoading.progressBar.Visibility = Visibility.Hidden;

							PnlLoading.btnClose.Visibility = Visibility.Visible;
						}
						else
						{
							ExecutePanelCloseCommand();
						}

					}, TaskScheduler.FromCurrentSynchronizationContext());
		}

		/// <summary>
		/// Fills the period combo and loads the first period's records into the grid. It returns at
		/// once, leaving the grid as it was, when `BesParams.CanConnectToDb` is false.
		/// </summary>
		public void InitializeDataList()
		{
			if (!BesParams.CanConnectToDb) return;

			CompanyInfoList.Clear();

			var periods = BesManager.GetDistinctPeriods();

			// With no stored periods, the current month and year are added, so the combo always
			// has at least one real entry.
			if (!periods.Any())
			{
				periods.Add(new PeriodDto
				{
					Month = BesParams.CurrentMonth,
					Year = BesParams.CurrentYear
				});
			}

			// Taken before the placeholder is inserted at index 0, so this is the first real
			// period. `SelectedIndex = 1` below selects the same entry. Example: periods [Month 5]
			// become [Month 0 placeholder, Month 5]; index 1 is Month 5, and its records are
			// loaded.
			var firstPeriod = periods.First();

			CmbPeriods.ItemsSource = periods;
			CmbPeriods.DisplayMemberPath = "PerStr";
			CmbPeriods.SelectedValuePath = "PerStr";

			periods.Insert(0, new PeriodDto() { Month = 0, Year = 0 });

			CmbPeriods.SelectedIndex = 1;

			// Arguments go year first, then month.
			var dbRecords = BesManager.GetAllInPeriod(firstPeriod.Year, firstPeriod.Month);

			// A null or empty result leaves the grid empty, since it was cleared above.
			if (dbRecords == null || !dbRecords.Any()) return;

			foreach (var row in dbRecords)
			{
				CompanyInfoList.Add(row);
			}
			
		}

		/// <summary>
		/// The clicked button's `DataContext` is its grid row. The modal dialog gets that row's
		/// `Id` and a filter built from the current form values.
		/// </summary>
		private void ShowUsers_OnClick(object sender, RoutedEventArgs e)
        {
            var btn = sender as Button;

			var dc = btn?.DataContext as CompanyInfoDto;

			if (dc == null) return;

	        var filter = CreateFilter();

	        var usersDialog = new UsersDialog(dc.Id, filter)
	        {
		        Owner = this,
		        WindowStartupLocation = WindowStartupLocation.CenterOwner
	        };

	        usersDialog.ShowDialog();
        }

		private void BtnQuery_OnClick(object sender, RoutedEventArgs e)
        {
	        Query();
        }

	    public void ShowUnhandledException(string exMsg)
	    {
		    this.ShowModalMessageExternal("Beklenmeyen bir hata oluştu!", exMsg);
	    }

	    /// <summary>
	    /// Runs the current form filter and replaces the grid contents. The filter is built on the
	    /// UI thread before the task starts, because it reads WPF controls, which belong to that
	    /// thread. If the task faults, the panel closes, the base exception message is shown, and
	    /// the grid keeps its old rows.
	    /// </summary>
	    private void Query()
	    {
		    if (!BesParams.CanConnectToDb) return;
		    PnlLoading.btnClose.Visibility = Visibility.Hidden;
			PanelMainMessage = "Lütfen Bekleyiniz...";
		    PanelSubMessage = "";

		    if (ShowPanelCommand.CanExecute(null))
			    ShowPanelCommand.Execute(null);

		    var filter = CreateFilter();

		    Task<List<CompanyInfoDto>>.Factory.StartNew(() => FilterData(filter))
			    .ContinueWith(dbRecords =>
		    {
			    if (dbRecords.IsFaulted)
			    {
				    ExecutePanelCloseCommand();
				    ShowUnhandledException(dbRecords.Exception.GetBaseException().Message);
				    return;
			    }

			    CompanyInfoList.Clear();

			    foreach (var row in dbRecords.Result)
			    {
				    CompanyInfoList.Add(row);
			    }

				if (PanelCloseCommand.CanExecute(null))
					PanelCloseCommand.Execute(null);

			}, TaskScheduler.FromCurrentSynchronizationContext());
		}

	    /// <summary>
	    /// Forces a full garbage collection and waits for finalizers before every query. The
	    /// serializer settings depend on the filter: `DefaultJsonSerializerSettings` when
	    /// `HasDetailFilter` is true, `TahsilatOnlyJsonSerializerSettings` otherwise.
	    /// </summary>
	    private List<CompanyInfoDto> FilterData(DataFilterDto dto)
	    {
		    GC.Collect();
			GC.WaitForPendingFinalizers();

			return BesManager.GetAllBesData(dto, dto.HasDetailFilter ? BesParams.DefaultJsonSerializerSettings : BesParams.TahsilatOnlyJsonSerializerSettings);
	    }
		
	    /// <summary>
	    /// Null or empty text boxes become `string.Empty`, so no filter string is null. `Vkn`
	    /// always comes from `BesParams`, and each `Fill` method below sets one more part from a
	    /// combo box.
	    /// </summary>
	    private DataFilterDto CreateFilter()
	    {
		    var filter = new DataFilterDto
		    {
				Vkn = BesParams.Vkn,
			    FileName = string.IsNullOrEmpty(TxtFileName.Text) ? string.Empty : TxtFileName.Text,
				Firm = string.IsNullOrEmpty(TxtFirms.Text) ? string.Empty : TxtFirms.Text,
				IdentityNumber = string.IsNullOrEmpty(TxtIdentityNumber.Text) ? string.Empty : TxtIdentityNumber.Text,
				NameSurname = string.IsNullOrEmpty(TxtNameSurname.Text) ? string.Empty : TxtNameSurname.Text,
				CollectionFileNumber = string.IsNullOrEmpty(TxtCollFileNumber.Text) ? string.Empty : TxtCollFileNumber.Text
		    };

			FillPeriodFilter(filter);

		    FillDataTypeFilter(filter);

		    FillContTypeFilter(filter);

		    FillFileStatusFilter(filter);

		    FillPolicyStatusFilter(filter);

		    return filter;
	    }

	    private void FillPeriodFilter(DataFilterDto dto)
	    {
		    var period = CmbPeriods.SelectedItem as PeriodDto;

			// Only a missing selection or Month -1 skips this step. Selecting the Month 0
			// placeholder therefore passes Month 0 and Year 0 into the filter.
			if (period == null || period.Month == -1) return;

			dto.Month = period.Month;

		    dto.Year = period.Year;
	    }

	    /// <summary>
	    /// The selected item's `Tag` decides the value. No selection or a tag of -1 gives
	    /// `DataType.None`. Any other tag is parsed by `Enum.TryParse`, which accepts names or
	    /// numbers; a tag of "2" yields the `DataType` with value 2. If parsing fails, the filter
	    /// keeps whatever `DataType` it already had.
	    /// </summary>
	    private void FillDataTypeFilter(DataFilterDto dto)
	    {
		    var filterCmbItem = CmbFileType.SelectedItem as ComboBoxItem;

			if (filterCmbItem != null && Convert.ToInt32(filterCmbItem.Tag) != -1)
			{
				DataType dataType;
			    bool res = Enum.TryParse<DataType>(filterCmbItem.Tag.ToString(), out dataType);

				if (res)
				{
					dto.DataType = dataType;
				}
			}
			else
			{
				dto.DataType = DataType.None;
			}
	    }

	    /// <summary>
	    /// Same tag rules as `FillDataTypeFilter`, applied to `ContType`.
	    /// </summary>
	    private void FillContTypeFilter(DataFilterDto dto)
	    {
		    var filterCmbItem = CmbContType.SelectedItem as ComboBoxItem;

		    if (filterCmbItem != null && Convert.ToInt32(filterCmbItem.Tag) != -1)
		    {
			    ContType contType;
			    bool res = Enum.TryParse<ContType>(filterCmbItem.Tag.ToString(), out contType);

				if (res)
				{
					dto.ContType = contType;
				}
			}
		    else
		    {
				dto.ContType = ContType.None;
			}
	    }

	    /// <summary>
	    /// Same tag rules as `FillDataTypeFilter`, applied to `FileStatus`.
	    /// </summary>
	    private void FillFileStatusFilter(DataFilterDto dto)
	    {
		    var filterCmbItem = CmbWaiting.SelectedItem as ComboBoxItem;

		    if (filterCmbItem != null && Convert.ToInt32(filterCmbItem.Tag) != -1)
		    {
			    FileStatus fileStatus;
			    bool res = Enum.TryParse<FileStatus>(filterCmbItem.Tag.ToString(), out fileStatus);

			    if (res)
			    {
				    dto.FileStatus = fileStatus;
			    }
		    }
			else
			{
				dto.FileStatus = FileStatus.None;
			}
	    }

	    /// <summary>
	    /// Same tag rules as `FillDataTypeFilter`, applied to `PolicyStatus`.
	    /// </summary>
	    private void FillPolicyStatusFilter(DataFilterDto dto)
	    {
		    var filterCmbItem = CmbPolicyStatus.SelectedItem as ComboBoxItem;

		    if (filterCmbItem != null && Convert.ToInt32(filterCmbItem.Tag) != -1)
		    {
			    PolicyStatus policyStatus;
			    bool res = Enum.TryParse<PolicyStatus>(filterCmbItem.Tag.ToString(), out policyStatus);

			    if (res)
			    {
				    dto.PolicyStatus = policyStatus;
			    }
		    }
			else
			{
				dto.PolicyStatus = PolicyStatus.None;
			}
	    }

	    private void BtnClear_OnClick(object sender, RoutedEventArgs e)
	    {
			// Index 1 is the first real period, because index 0 holds the placeholder inserted in
			// `InitializeDataList`.
			CmbPeriods.SelectedIndex = 1;
			TxtFileName.Text = string.Empty;
			TxtNameSurname.Text = string.Empty;
			TxtCollFileNumber.Text = string.Empty;
			TxtFirms.Text = string.Empty;
			TxtIdentityNumber.Text = string.Empty;
		    CmbContType.SelectedIndex = 0;
		    CmbFileType.SelectedIndex = 0;
		    CmbPolicyStatus.SelectedIndex = 0;
		    CmbWaiting.SelectedIndex = 0;

		    Query();
		}

	    /// <summary>
	    /// Uses the grid's selected row, not a button's `DataContext`. It writes the row's stored
	    /// bytes to "&lt;FileName&gt;.json" in the chosen folder, replacing any file with that
	    /// name. A null dialog result counts as cancel, and null bytes write nothing. The work runs
	    /// synchronously on the UI thread.
	    /// </summary>
	    private void DownloadJsonsMenuItem_OnClick(object sender, RoutedEventArgs e)
	    {
		    var dc = MetroDataGrid.SelectedItem as CompanyInfoDto;

		    if (dc == null) return;

		    var fbd = new FolderBrowserDialog {ShowEditBox = false, BrowseShares = false};

		    var result = fbd.ShowDialog();

		    if (!(result ?? false)) return;

		    byte[] file;

			BesManager.GetJsonBytes(dc.Id, out file);

		    if (file != null)
		    {
			    File.WriteAllBytes(Path.Combine(fbd.SelectedPath, $"{dc.FileName}.json"), file);
		    }
		}

	    /// <summary>
	    /// Shows the proxy dialog only when `ConnectionStatus` is `ProxyExists`. Its result is not
	    /// read, so callers continue whether or not it was confirmed.
	    /// </summary>
	    private void CheckProxyAuthentication()
	    {
		    if (BesParams.ConnectionStatus != ConnectionStatus.ProxyExists) return;

		    var proxySettingsDialog = new ProxySettingsDialog
		    {
				Owner = this,
				WindowStartupLocation = WindowStartupLocation.CenterOwner
			};

			proxySettingsDialog.ShowDialog();
		}

	    /// <summary>
	    /// Sends one row in three steps: load its stored bytes, log in, submit. Each failure
	    /// returns a message, and an empty string means success. The continuation always closes the
	    /// panel first, then shows the exception, a success note followed by a refresh, or the
	    /// returned error.
	    /// </summary>
	    private void BtnSend_OnClick(object sender, RoutedEventArgs e)
	    {
		    var btn = sender as Button;

		    var dc = btn?.DataContext as CompanyInfoDto;

			if (!CheckCanSend(dc)) return;

			
		    PnlLoading.btnClose.Visibility = Visibility.Hidden;
		    PanelMainMessage = "Lütfen Bekleyiniz...";
		    PanelSubMessage = "";

		    ExecuteShowPanelCommand();

		    Task<string>.Factory.StartNew(() =>
		    {
			    ExecuteChangeSubMessageCommand("Gönderim verileri alınıyor...");

				System.Threading.Thread.Sleep(1000);

				byte[] file;

			    BesManager.GetJsonBytes(dc.Id, out file);

			    if (file == null)
			    {
				    return "Gönderim verileri bulunamadı. Göndermek istediğiniz kaydın silinmediğinden emin olunuz";
			    }

				ExecuteChangeSubMessageCommand("BES oturumu açılıyor...");

				System.Threading.Thread.Sleep(1000);

				var loginResponse = BesManager.Login();

			    if (!loginResponse.Success)
			    {
				    return $"BES oturum açma işlemi gerçekleştirilemedi{Environment.NewLine}{loginResponse.ErrorDescription}";
			    }

				ExecuteChangeSubMessageCommand("Gönderim yapılıyor...");

				System.Threading.Thread.Sleep(1000);

				var response = BesManager.RequestBulkCustomerInfo(dc.Id, file);

			    if (response.Success)
			    {
				    return string.Empty;
			    }

			    return $"BES gönderim işlemi gerçekleştirilemedi{Environment.NewLine}{response.ErrorDescription}";
			}).ContinueWith(t =>
		    {
			    ExecutePanelCloseCommand();

			    if (t.IsFaulted)
			    {
				    ShowUnhandledException(t.Exception.GetBaseException().Message);
				    return;
			    }

				if (string.IsNullOrEmpty(t.Result))
				{
					this.ShowModalMessageExternal("Bilgi", "Gönderim başarı ile tamamlandı");
					Query();
				}
				else
				{
					this.ShowModalMessageExternal("Hata", t.Result);
				}

			}, TaskScheduler.FromCurrentSynchronizationContext());
	    }

	    /// <summary>
	    /// Checks run in order: a null row, no database, the proxy dialog, then the confirmation.
	    /// Any confirmation result other than `Negative` counts as yes.
	    /// </summary>
	    private bool CheckCanSend(CompanyInfoDto dto)
	    {
		    if (dto == null) return false;

		    if (!BesParams.CanConnectToDb) return false;

			CheckProxyAuthentication();

			var result = this.ShowModalMessageExternal("Uyarı", $"{dto.FileName} dosyası için gönderim yapılacaktır{Environment.NewLine}Devam etmek istiyor musunuz?", MessageDialogStyle.AffirmativeAndNegative);

			return (result != MessageDialogResult.Negative);
	    }

	    /// <summary>
	    /// Unlike send, the proxy check comes before the row null check, so it can appear even when
	    /// no row is found. On success the grid refreshes with no dialog. A failure description is
	    /// shown under an info title.
	    /// </summary>
	    private void BtnQueryBes_OnClick(object sender, RoutedEventArgs e)
	    {
		    if (!BesParams.CanConnectToDb) return;

		    CheckProxyAuthentication();

			var btn = sender as Button;

		    var dc = btn?.DataContext as CompanyInfoDto;

		    if (dc == null) return;

		    PnlLoading.btnClose.Visibility = Visibility.Hidden;
		    PanelMainMessage = "Lütfen Bekleyiniz...";
		    PanelSubMessage = "";

			ExecuteShowPanelCommand();

			Task<string>.Factory.StartNew(() =>
			{
				ExecuteChangeSubMessageCommand("BES oturumu açılıyor...");

				System.Threading.Thread.Sleep(1000);

				var loginResponse = BesManager.Login();

				if (!loginResponse.Success)
				{
					return $"BES oturum açma işlemi gerçekleştirilemedi{Environment.NewLine}{loginResponse.ErrorDescription}";
			    }

				ExecuteChangeSubMessageCommand("Sorgulama yapılıyor...");

				System.Threading.Thread.Sleep(1000);

				var response = BesManager.RespondBulkCustomerRequest(dc.Id);

			    if (response.Success)
			    {
				    return string.Empty;
			    }

			    return $"BES sorgulama sonucu{Environment.NewLine}{response.ErrorDescription}";
			}).ContinueWith(t =>
			{
				ExecutePanelCloseCommand();

				if (t.IsFaulted)
				{
					ShowUnhandledException(t.Exception.GetBaseException().Message);
					return;
				}

				if (string.IsNullOrEmpty(t.Result))
				{
					Query();
				}
				else
				{
					this.ShowModalMessageExternal("Bilgi", t.Result);
				}

			}, TaskScheduler.FromCurrentSynchronizationContext());
	    }

	    /// <summary>
	    /// The confirmation text mentions the operation date when the row has one. If the delete
	    /// succeeds, the grid refreshes. Otherwise the returned error description is shown.
	    /// </summary>
	    private void BtnDelete_OnClick(object sender, RoutedEventArgs e)
	    {
		    if (!BesParams.CanConnectToDb) return;

			var btn = sender as Button;

		    var dc = btn?.DataContext as CompanyInfoDto;

		    if (dc == null) return;

		    string msg = dc.OperationDate.HasValue 
			    ? $"{dc.FileName} dosyası {dc.OperationDate.Value:dd.MM.yyyy} tarihinde BES sistemine gönderilmiştir.{Environment.NewLine}Silme işlemine devam etmek istiyor musunuz?" 
			    : $"{dc.FileName} dosyası silenecektir.{Environment.NewLine}Devam etmek istiyor musunuz?";

			var result = this.ShowModalMessageExternal("Uyarı", msg, MessageDialogStyle.AffirmativeAndNegative);

			if (result == MessageDialogResult.Negative) return;
			
		    PnlLoading.btnClose.Visibility = Visibility.Hidden;
		    PanelMainMessage = "Lütfen Bekleyiniz...";
		    PanelSubMessage = "";

		    ExecuteShowPanelCommand();

		    Task<BaseResponse>.Factory.StartNew(() => BesManager.Delete(dc.Id)).ContinueWith(t =>
		    {
			    ExecutePanelCloseCommand();

			    if (t.Result.Success)
			    {
				    Query();
			    }
			    else
			    {
					this.ShowModalMessageExternal("Hata", $"Kayıt silme işlemi gerçekleştirilemedi{Environment.NewLine}{t.Result.ErrorDescription}");
			    }
		    }, TaskScheduler.FromCurrentSynchronizationContext());
	    }

	    private void ExecuteShowPanelCommand()
	    {
		    if (ShowPanelCommand.CanExecute(null))
			    ShowPanelCommand.Execute(null);
	    }

		private void ExecutePanelCloseCommand()
	    {
		    if (PanelCloseCommand.CanExecute(null))
			    PanelCloseCommand.Execute(null);
		}

	    /// <summary>
	    /// `CanExecute` gets null while `Execute` gets the message, so the prefix is added inside
	    /// the command.
	    /// </summary>
	    private void ExecuteChangeSubMessageCommand(string msg)
	    {
			if (ChangeSubMessageCommand.CanExecute(null))
				ChangeSubMessageCommand.Execute(msg);
	    }
    }
}
