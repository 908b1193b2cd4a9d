/*
 * Lists and filters the customers of a single request loaded by id. The constructor loads the
 * customers into CustomerList and binds the grid to it. It then copies any name, identity number
 * and policy status from the passed DataFilterDto into the controls. Each text or combo change
 * calls Filter, which reads the controls through CollectFilter, And-combines one predicate per
 * active criterion and rebinds the grid to a new list. Clear rebinds the full list and resets the
 * controls.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using SelraBex.Lib.Core;
using SelraBex.Lib.DataModel;
using SelraBex.Lib.Enums;
using SelraBex.Lib.Extensions;
using SelraBex.Lib.Utils;
using MahApps.Metro.Controls;

namespace SelraBex
{
    public partial class UsersDialog : MetroWindow
    {
        /// <summary>
        /// Full, unfiltered set of customers; Filter always queries this rather than the grid's
        /// current rows, so criteria never compound on earlier results.
        /// </summary>
        public ObservableCollection<CustomerInfo> CustomerList = new ObservableCollection<CustomerInfo>();

        private int _id;
        private DataFilterDto _filterDto;

        public UsersDialog(int id, DataFilterDto filterDto)
        {
            _id        = id;
            _filterDto = filterDto;
            InitializeComponent();

            // Loaded before the controls are filled, since setting their values raises change
            // events that run Filter against CustomerList.
            GetUserList();
            
            if (!String.IsNullOrEmpty(filterDto.NameSurname))
            {
                TxtNameSurname.Text = filterDto.NameSurname;
            }

            if (!String.IsNullOrEmpty(filterDto.IdentityNumber))
            {
                TxtIdentityNumber.Text = filterDto.IdentityNumber;
            }

            if (filterDto.PolicyStatus == PolicyStatus.None)
                return;

            // The combo box is indexed by the enum's integer value, so item positions must follow
            // the PolicyStatus numbering; selecting the item raises SelectionChanged and so
            // filters.
            if ((CmbPolicyStatus.Items[(int)filterDto.PolicyStatus] as ComboBoxItem) == null)
                return;

            (CmbPolicyStatus.Items[(int)filterDto.PolicyStatus] as ComboBoxItem).IsSelected = true;
        }


        /// <summary>
        /// Adds to CustomerList without clearing it, so a second call would list the same customers
        /// twice.
        /// </summary>
        public void GetUserList()
        {
            var request = BesManager.GetSingle(_id, BesParams.DefaultJsonSerializerSettings);
            foreach (var customerInfo in request.RequestCompanyInfo.CustomerInfo)
            {
                CustomerList.Add(customerInfo);
            }
            MetroDataGrid.ItemsSource = CustomerList;
        }


        private void TxtNameSurname_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            Filter();
        }


        private void BtnClear_OnClick(object sender, RoutedEventArgs e)
        {
            MetroDataGrid.ItemsSource = CustomerList;
            TxtNameSurname.Text       = String.Empty;
            TxtIdentityNumber.Text    = String.Empty;
            CmbPolicyStatus.SelectedIndex = 0;
            CmbFundChoice.SelectedIndex = 0;
        }


        private void TxtIdentityNumber_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            Filter();
        }


        private void CmbPolicyStatus_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Filter();
        }


        private void CmbFundChoice_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Filter();
        }

        private void Filter()
        {
            // Change events can fire while InitializeComponent is still building the window,
            // before the grid exists.
            if (MetroDataGrid == null)
                return;

            var filter = CollectFilter();

            var predicate = PredicateBuilder.True<CustomerInfo>();
            if (!String.IsNullOrEmpty(filter.NameSurname))
            {
                predicate = predicate.And(t => t.NameSurname.InvariantContains(TxtNameSurname.Text));
            }

            if (!String.IsNullOrEmpty(filter.IdentityNumber))
            {
                predicate = predicate.And(t => t.IdentityNumber.InvariantContains(TxtIdentityNumber.Text));
            }

            if (filter.FundChoice.HasValue)
            {
                predicate = predicate.And(t => t.FundChoice == filter.FundChoice);
            }

            if (filter.PolicyStatus.HasValue)
            {
                predicate = predicate.And(t => t.PolicyStatus == filter.PolicyStatus);
            }

            // The expression is compiled into a delegate on every call and applied in memory; the
            // result is a new list, so CustomerList is untouched.
            var resultList = CustomerList.Where(predicate.Compile()).ToList();

            MetroDataGrid.ItemsSource = resultList;
        }


        private UserDialogFilterDto CollectFilter()
        {
            var result = new UserDialogFilterDto();

            result.NameSurname = TxtNameSurname.Text;

            result.IdentityNumber = TxtIdentityNumber.Text;

            // Index 0 means no fund filter; other items carry their number in Tag, e.g. a Tag of
            // "2" becomes FundChoice 2.
            if (CmbFundChoice != null && CmbFundChoice.SelectedIndex != 0)
            {
                var cmbFundChoice = CmbFundChoice.SelectedItem as ComboBoxItem;
                if (cmbFundChoice != null)
                {
                    result.FundChoice = Convert.ToInt32(cmbFundChoice.Tag);
                }
            }

            // Same rule as the fund combo: the first item leaves PolicyStatus null, so Filter
            // skips that criterion.
            if (CmbPolicyStatus != null && CmbPolicyStatus.SelectedIndex != 0)
            {
                var cmbPolicyStatus = CmbPolicyStatus.SelectedItem as ComboBoxItem;
                if (cmbPolicyStatus != null)
                {
                    result.PolicyStatus = Convert.ToInt32(cmbPolicyStatus.Tag);
                }
            }

            return result;
        }
    }
}
