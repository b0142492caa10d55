/*
 * Drives the form for buying long-term parking. Once a registration number and an AppOffering are
 * chosen, SetupTimeSelector works out the minimum and maximum minutes and builds one TimerModel
 * per allowed duration unit. Plus and minus taps call IncreaseUnit and DecreaseUnit, which add or
 * remove whole units in TotalAddedMinutes within those limits. CreateTicketData packs the choice
 * into TicketData, and SendTicketRequest sends it through ILongTermService. It then turns the
 * response into bound flags or into exceptions whose message is the text to show. Setting
 * SelectedRegistrationLabel reruns SetupTimeSelector with the last offering.
 */
using DorneNor.Shared.Standard;
using Plugin.Settings;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorneNor.Shared
{
    /// <summary>
    /// Lets a view model report that an item's properties changed, which plain ObservableCollection
    /// does not do for edits inside an item.
    /// </summary>
    public class LongParkingObservableCollection : ObservableCollection<TimerModel>
    {
        public void NotifyItemUpdated(object item)
        {
            // Raises Reset instead of a per-item event, so a bound list re-reads every row; the
            // item argument is not used.
            OnCollectionChanged(new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Reset));
        }
    }

    public class LongTimeAddNewViewModel : BaseViewModel
    {
        /// <summary>
        /// The names of the duration units the current offering allows, rebuilt by
        /// SetupTimeSelector.
        /// </summary>
        public List<String> allowedTimeUnits = new List<string>();

        public STATUS statusForPermitExtending;

        public LongParkingObservableCollection UnitsList { get; set; } = new LongParkingObservableCollection();
        /// <summary>
        /// Replaced by the accounts in an APP_COMPANY_ACCOUNTS_RESPONSE; SendTicketRequest clears
        /// it first.
        /// </summary>
        public List<CompanyAccount> companyAccountsList = new List<CompanyAccount>();

        private ILongTermService svc;

        /// <summary>
        /// May be null. SetupTimeSelector reads its ticket list only for offerings with a nonzero
        /// maxFutureSessionMinutes.
        /// </summary>
        private LongTimeMainViewModel ltMainModel;

        /// <summary>
        /// Kept so that changing the registration number can rerun setup for the same offering.
        /// </summary>
        private AppOffering lastSelectedItem;

        public event SpinnerHandler OnSpinnerStart;

        /// <summary>
        /// These names equal the LongTermDurationOptions member names, and IncreaseUnit compares
        /// TimeUnit against the same literals.
        /// </summary>
        private string DAYS = "DAYS";
        private string WEEKS = "WEEKS";
        private string THIRTY_DAYS = "THIRTY_DAYS";
        private string FOUR_MONTHS = "FOUR_MONTHS";
        private string YEAR = "YEAR";
        public event SpinnerHandler OnSpinnerEnd;
        /// <summary>
        /// Starts as the localized prompt; SetupTimeSelector treats that value as meaning no
        /// vehicle is chosen yet.
        /// </summary>
        string selectedRegistrationLabel = Localization.SelectRegistrationNumber;
        string selectedZoneLabel = Localization.selectZoneLabel;
        string createParkingButton = Localization.createParkingButton;
        bool createParkingButtonVisible = true;
        int extraFutureMinutes = 0;
        bool setTime;
        bool setInfoDescription;
        string priceDescriptionText;
        string registerCompleteDescription;
        bool isPaymentRequired;
        bool isTicketBought;
        TimerModel timeModel;
        AppOffering appOffering;
        bool isAccountResponse;
        bool isDeliveryReportSuccess;

        public LongTimeAddNewViewModel(LongTimeMainViewModel ltMainModel = null)
        {
            this.svc = DependencyService.Get<ILongTermService>();
            this.ltMainModel = ltMainModel;
        }

        #region get/set methods
        public string ArrowCode => FontAwesomeIcon.Icon.ChevronRight;
        public string PlusCode => FontAwesomeButton.Icon.Plus;
        public string MinusCode => FontAwesomeButton.Icon.Minus;
        public string SelectedRegistrationLabel
        {
            get { return selectedRegistrationLabel; }
            set
            {
                selectedRegistrationLabel = value;
                OnPropertyChanged("SelectedRegistrationLabel");
                // The limits depend on the chosen vehicle's existing tickets, so they are
                // recomputed on each change.
                SetupTimeSelector(lastSelectedItem);
            }
        }
        public void StartSpinner()
        {
            // Raised with null EventArgs, so handlers must not read e.
            OnSpinnerStart?.Invoke(this, null);
        }
        public void StopSpinner()
        {
            OnSpinnerEnd?.Invoke(this, null);
        }
        public string SelectedZoneLabel
        {
            get { return selectedZoneLabel; }
            set
            {
                selectedZoneLabel = value;
                OnPropertyChanged("SelectedZoneLabel");
            }
        }
        public string CreateParkingButton
        {
            get { return createParkingButton; }
            set
            {
                createParkingButton = value;
                OnPropertyChanged("CreateParkingButton");
            }
        }
        public bool SetTime
        {
            get { return setTime; }
            set
            {
                setTime = value;
                OnPropertyChanged("SetTime");
            }
        }
        public bool SetInfoDescription
        {
            get { return setInfoDescription; }
            set
            {
                setInfoDescription = value;
                OnPropertyChanged("SetInfoDescription");
            }
        }
        public string PriceDescriptionText
        {
            get { return priceDescriptionText; }
            set
            {
                priceDescriptionText = value;
                OnPropertyChanged("PriceDescriptionText");
            }
        }
        public string RegisterCompleteDescription
        {
            get { return registerCompleteDescription; }
            set
            {
                registerCompleteDescription = value;
                OnPropertyChanged("RegisterCompleteDescription");
            }
        }
        public bool IsPaymentRequired
        {
            get { return isPaymentRequired; }
            set
            {
                isPaymentRequired = value;
                OnPropertyChanged("IsPaymentRequired");
            }
        }
        public bool IsTicketBought
        {
            get { return isTicketBought; }
            set
            {
                isTicketBought = value;
                OnPropertyChanged("IsTicketBought");
            }
        }
        public TimerModel TimeModel
        {
            get { return timeModel; }
            set
            {
                timeModel = value;
                OnPropertyChanged("TimeModel");
            }
        }
        public AppOffering AppOffer
        {
            get { return appOffering; }
            set
            {
                appOffering = value;
                OnPropertyChanged("AppOffer");
            }
        }
        /// <summary>
        /// The sum of SelectedUnit × UnitTime over all units, with one cap shared by every unit. It
        /// raises no change notice and is reset to 0 by SetupTimeSelector.
        /// </summary>
        public long TotalAddedMinutes { get; set; }
        public long UnitTime { get; set; }
        /// <summary>
        /// The cap on TotalAddedMinutes. It is 0 when nothing more may be bought ahead, and
        /// MinimumTimeMinutes is then zeroed as well.
        /// </summary>
        public long MaximumTimeMinutes { get; set; }
        public long MinimumTimeMinutes { get; set; }
        public bool IsAccountResponse
        {
            get { return isAccountResponse; }
            set
            {
                isAccountResponse = value;
                OnPropertyChanged("IsAccountResponse");
            }
        }
        public bool IsDeliveryReportSuccess
        {
            get { return isDeliveryReportSuccess; }
            set
            {
                isDeliveryReportSuccess = value;
                OnPropertyChanged("IsDeliveryReportSuccess");
            }
        }
        public bool CreateParkingButtonVisible
        {
            get { return createParkingButtonVisible; }
            set
            {
                createParkingButtonVisible = value;
                OnPropertyChanged("CreateParkingButtonVisible");
            }
        }
        #endregion

        /// <summary>
        /// Recomputes limits, unit rows, price text and button visibility for an offering. Any
        /// earlier selection is discarded, because each unit row is rebuilt with 0 added minutes.
        /// </summary>
        public void SetupTimeSelector(AppOffering item)
        {
            lastSelectedItem = item;
            extraFutureMinutes = 0;
            // With no offering or no chosen vehicle, only lastSelectedItem and extraFutureMinutes
            // change; every other bound value keeps its previous state.
            if (item == null || SelectedRegistrationLabel == Localization.SelectRegistrationNumber)
                return;

            bool hasTicketBeforeThisDate = false;
            // At least one validity period of the offering.
            MinimumTimeMinutes = item.validityTimeInMinutes;
            // For offerings that cap how far ahead one may buy, the code looks for an existing
            // ticket with the same vehicle and ticket code.
            if (item.maxFutureSessionMinutes != 0)
            {
                for (int i = 0; i < ltMainModel.LongTermParkingList.Count; i++)
                {
                    if (ltMainModel.LongTermParkingList[i].PaidPark.RegNumber == SelectedRegistrationLabel)
                    {
                        if (ltMainModel.LongTermParkingList[i].PaidPark.TicketCode == item.ticketCode)
                        {
                            // Now in milliseconds since the Unix epoch, the same scale as
                            // ValidUntil in the subtraction below.
                            TimeSpan t = DateTime.UtcNow - new DateTime(1970, 1, 1);

                            long validUntil = ltMainModel.LongTermParkingList[i].PaidPark.ValidUntil - (long)t.TotalMilliseconds;
                            // Minutes left on the existing ticket. A ticket ending in 3 days gives
                            // 259,200,000 ms, which is 4320 minutes.
                            int min = (int)((validUntil / 1000) / 60);
                            // With min 4320, MinimumTimeMinutes 1440 and maxFutureSessionMinutes
                            // 10080: 5760 < 10080, so extraFutureMinutes = 10080 − 4320 = 5760.
                            // When the test fails, extra stays 0.
                            if ((min + MinimumTimeMinutes) < item.maxFutureSessionMinutes)
                            {
                                extraFutureMinutes = (int)(item.maxFutureSessionMinutes - min);
                            }                           
                            // Set for any matching ticket, even when no extra minutes were
                            // granted.
                            hasTicketBeforeThisDate = true;
                        }
                    }
                }
            }
            // The cap used when the offering's maxSessionMinutes is 0.
            MaximumTimeMinutes = 86400;
            if (item.maxSessionMinutes != 0)
            {
                MaximumTimeMinutes = item.maxSessionMinutes;
            }

            // With a matching ticket the cap drops to the remaining room, 5760 in the example
            // above, or to 0 when none was granted.
            if (MaximumTimeMinutes > extraFutureMinutes && hasTicketBeforeThisDate)
            {
                MaximumTimeMinutes = extraFutureMinutes;
            }
            // A zero maximum also zeroes the minimum; the check further down reads that pair as
            // nothing left to buy.
            if (MaximumTimeMinutes == 0)
            {
                MinimumTimeMinutes = 0;
            }

            // When the offering lists no duration options, the list stays empty, no rows are built
            // and SetTime becomes false.
            allowedTimeUnits.Clear();
            if (item.longTermDurationOptions != null)
                allowedTimeUnits = allowedTimeUnitsList(item);

            UnitsList.Clear();
            //Day, Weeks, thirtydays, Fourmonths, Year, are now String-values -> allowed DAYS, Weeks, THIRTY_DAYS, FOUR_MONTHS, YEAR
            foreach (var longTermDurationOption in allowedTimeUnits)
            {
                // Each pass starts a fresh TimerModel and zeroes TotalAddedMinutes and UnitTime,
                // so the loop ends with nothing added.
                LongTermDurationOptions durationOptions = LongTermDurationOptions.DAYS;
                string unitName = "";
                TotalAddedMinutes = 0;
                UnitTime = 0;
                TimeModel = new TimerModel();
                // A name that matches none of the five branches keeps an empty unitName, and that
                // row is skipped below.
                if (longTermDurationOption.Equals(DAYS))
                {
                    unitName = Localization.DaysLabel;
                    durationOptions = LongTermDurationOptions.DAYS;
                }
                else if (longTermDurationOption.Equals(WEEKS))
                {
                    unitName = Localization.Weeks;
                    durationOptions = LongTermDurationOptions.WEEKS;
                }
                else if (longTermDurationOption.Equals(THIRTY_DAYS))
                {
                    unitName = Localization.labelDays;
                    durationOptions = LongTermDurationOptions.THIRTY_DAYS;
                }
                else if (longTermDurationOption.Equals(FOUR_MONTHS))
                {
                    unitName = Localization.Months4;
                    durationOptions = LongTermDurationOptions.FOUR_MONTHS;
                }
                else if (longTermDurationOption.Equals(YEAR))
                {
                    unitName = Localization.Year;
                    durationOptions = LongTermDurationOptions.YEAR;
                }
                // The unit's length comes from the orderable option of the same duration kind.
                // When several match, the last one wins; when none matches, UnitTime stays 0.
                foreach (var option in item.orderableOptions)
                {
                    if (option.longTermDurationOption.Equals(durationOptions))
                    {
                        UnitTime = option.minutes;
                    }
                }
                TimeModel.UnitLabelText = unitName;
                TimeModel.TotalAddedMinutes = TotalAddedMinutes;
                TimeModel.UnitTime = UnitTime;
                TimeModel.TimeUnit = longTermDurationOption;
                if (TimeModel.UnitLabelText != "")
                {
                    UnitsList.Add(TimeModel);
                }
            }

            // The offering's own priceDescription wins. Otherwise the text is derived from price
            // and validity, and if neither is set the no-info text stays.
            PriceDescriptionText = Localization.noPriceInfoAvailable;
            if (item.priceDescription != null && !item.priceDescription.Equals(string.Empty))
            {
                PriceDescriptionText = item.priceDescription;
            }
            else
            {
                // Derived only when both price and validity are nonzero.
                if (item.validityTimeInMinutes != 0 && item.priceInCents != 0)
                {
                    long oneDayInMinutes = 24 * 60;
                    long oneWeekInMinutes = 10080;
                    long oneMonthInMinutes = 43200;
                    // 4 × 31 days = 178,560 minutes, while the month above is 30 days = 43,200
                    // minutes.
                    long fourMonthInMinutes = 4 * (31 * (24 * 60));
                    long oneYearInMinutes = (365 * oneDayInMinutes);

                    // priceInCents 12500 gives 125.00, written with the current culture's decimal
                    // separator.
                    string s = (item.priceInCents / 100f).ToString("0.00");

                    if (item.validityTimeInMinutes == 60) //HOUR
                    {
                        PriceDescriptionText = s + Localization.perHour;
                    }
                    else if (item.validityTimeInMinutes == oneDayInMinutes)
                    {
                        PriceDescriptionText = s + Localization.perDay;
                    }
                    else if (item.validityTimeInMinutes == oneWeekInMinutes)
                    {
                        PriceDescriptionText = s + Localization.perWeek;
                    }
                    else if (item.validityTimeInMinutes == oneMonthInMinutes)
                    {
                        PriceDescriptionText = s + Localization.forDays;
                    }
                    else if (item.validityTimeInMinutes == fourMonthInMinutes)
                    {
                        PriceDescriptionText = s + Localization.Months4;
                    }
                    else if (item.validityTimeInMinutes == oneYearInMinutes)
                    {
                        PriceDescriptionText = s + Localization.Year;
                    }
                    else
                    {
                        // A validity matching none of the known lengths shows only the amount.
                        PriceDescriptionText = s;
                    }
                }
            }
            // Nothing left to buy ahead replaces any price text and hides the create button.
            if (MaximumTimeMinutes == 0 && MinimumTimeMinutes == 0)
            {
                PriceDescriptionText = Localization.NoMoreFutureSessionMinutes;
                CreateParkingButtonVisible = false;
            }
            else
            {
                CreateParkingButtonVisible = true;
            }

            if (UnitsList.Count > 0)
            {
                SetTime = true;
            }
            else
            {
                SetTime = false;
            }

            SetInfoDescription = true;
        }
        /// <summary>
        /// Maps each duration option to its name in the order given. Duplicates are kept, and a
        /// value outside the known five becomes DAYS.
        /// </summary>
        private List<string> allowedTimeUnitsList(AppOffering item)
        {
            List<string> timeUnits = new List<string>();
            foreach (LongTermDurationOptions longTermDurationOption in item.longTermDurationOptions)
            {
                switch (longTermDurationOption)
                {

                    case LongTermDurationOptions.DAYS:
                        {
                            timeUnits.Add(DAYS);
                            break;
                        }
                    case LongTermDurationOptions.WEEKS:
                        {
                            timeUnits.Add(WEEKS);
                            break;
                        }
                    case LongTermDurationOptions.THIRTY_DAYS:
                        {
                            timeUnits.Add(THIRTY_DAYS);
                            break;
                        }
                    case LongTermDurationOptions.FOUR_MONTHS:
                        {
                            timeUnits.Add(FOUR_MONTHS);
                            break;
                        }
                    case LongTermDurationOptions.YEAR:
                        {
                            timeUnits.Add(YEAR);
                            break;
                        }
                    default:
                        {
                            timeUnits.Add(DAYS);
                            break;
                        }
                }
            }
            return timeUnits;
        }
        /// <summary>
        /// Adds one unit of the item if the shared cap allows it. Each unit kind also has its own
        /// count limit: 7 days, 4 weeks, 12 thirty-day periods, 4 four-month periods or 1 year.
        /// </summary>
        public void IncreaseUnit(TimerModel item)
        {
            if ((TotalAddedMinutes + item.UnitTime) <= MaximumTimeMinutes)
            {
                item.SelectedUnit++;
                if (item.TimeUnit.Equals("DAYS") && item.SelectedUnit <= 7 ||
                            (item.TimeUnit.Equals("WEEKS") && item.SelectedUnit <= 4) ||
                            (item.TimeUnit.Equals("THIRTY_DAYS") && item.SelectedUnit <= 12) ||
                            (item.TimeUnit.Equals("FOUR_MONTHS") && item.SelectedUnit <= 4) ||
                            (item.TimeUnit.Equals("YEAR") && item.SelectedUnit <= 1))
                {
                    TotalAddedMinutes += item.UnitTime;
                    item.MinusBtnEnable = true;
                    // Example with UnitTime 1440 and Max 5760: from Total 2880 one tap gives 4320,
                    // and the next gives 5760. Then 5760 + 1440 > 5760, so plus is disabled.
                    if ((TotalAddedMinutes + item.UnitTime) > MaximumTimeMinutes)
                    {
                        item.PlusBtnEnable = false;
                    }
                    else if (item.TimeUnit.Equals("DAYS") && item.SelectedUnit == 7 ||
                            (item.TimeUnit.Equals("WEEKS") && item.SelectedUnit == 4) ||
                            (item.TimeUnit.Equals("THIRTY_DAYS") && item.SelectedUnit == 12) ||
                            (item.TimeUnit.Equals("FOUR_MONTHS") && item.SelectedUnit == 4) ||
                            (item.TimeUnit.Equals("YEAR") && item.SelectedUnit == 1))
                    {
                        item.PlusBtnEnable = false;
                    }
                }
            }
            // Triggers a full redraw so the row's count and button states update.
            UnitsList.NotifyItemUpdated(item);
        }
        public void DecreaseUnit(TimerModel item)
        {
            // Removing a unit always frees room, so plus is re-enabled before the count is
            // checked.
            item.PlusBtnEnable = true;
            if (item.SelectedUnit > 0)
            {
                item.SelectedUnit--;
                TotalAddedMinutes -= item.UnitTime;
                if (item.SelectedUnit == 0)
                {
                    item.MinusBtnEnable = false;
                }
            }
            UnitsList.NotifyItemUpdated(item);
        }
        /// <summary>
        /// A register request carries the order code and the app's company code. A purchase carries
        /// the vehicle, the offering's division code (so AppOffer must be set) and the minutes as
        /// text, e.g. 4320 becomes "4320m".
        /// </summary>
        public TicketData CreateTicketData(bool isRegisterRequest, string orderCode, CompanyAccount companyAccount)
        {
            TicketData ticketData = new TicketData();
            if (isRegisterRequest)
            {
                ticketData.orderCode = orderCode;
                ticketData.companyCode = RequestSender.COMPANY_CODE;
            }
            else
            {
                ticketData.registrationNumber = SelectedRegistrationLabel;
                ticketData.companyCode = AppOffer.companyDivisionCode;
                ticketData.parkingTime = TotalAddedMinutes.ToString() + "m";
            }
            ticketData.session = AppTicketRequest.Session.NO;
            ticketData.orderCode = orderCode;
            ticketData.companyAccount = companyAccount;
            return ticketData;
        }
        public String GetSelectedTime()
        {
            // TotalAddedMinutes / 60 is integer division before conversion. For example, 4320
            // gives 72 hours, which is 3 days and the plural label, and 1440 gives 1 and the
            // singular label.
            double selectedHours = TotalAddedMinutes / 60;
            double selectedDays = selectedHours / 24;
            if (selectedDays == 1)
            {
                return Convert.ToString(System.Math.Round(selectedDays)) + Localization.day;
            }
            else
            {
                return Convert.ToString(System.Math.Round(selectedDays)) + Localization.days;
            }
        }
        /// <summary>
        /// Returns response.success unless an outcome below throws. A non-empty messageType is
        /// handled in the first branch; otherwise status and MsgType decide. Callers show the
        /// exception message to the user.
        /// </summary>
        public async Task<bool> SendTicketRequest(TicketData ticketData, bool isRegisterRequest = false)
        {
            AppTicketResponse response = await svc.SendTicketRequest(ticketData, isRegisterRequest);

            if (!string.IsNullOrEmpty(response.messageType))
            {
                if (response.messageType.Equals("REGISTRATION_COMPLETE_APP")) //Could not reserve ticket, but registration ok
                {
                    // Registration succeeded without a reserved ticket; the server's text is
                    // exposed for display and no exception is thrown.
                    RegisterCompleteDescription = response.infoText;
                }
                else if (response.messageType.Equals("RESERVE_FAILED_MUST_USE_CARD"))
                {
                    throw new Exception(response.infoText);
                }
                else if (response.messageType.Equals("RESERVE_FAILED_MONTHLY_LIMIT"))
                {
                    throw new Exception(response.infoText);
                }
                else if (response.messageType.Equals(MessageType.APP_TICKET_RESPONSE.ToString()))
                {
                    throw new Exception(response.infoText);
                }
                else if (InternalResultCode.RESERVE_FAILED_PERSONAL_IDENTITY_NUMBER_REQUIRED.Equals(response.messageType)
                 || InternalResultCode.RESERVE_FAILED_CARD_DENIED.Equals(response.messageType))
                {
                    // Without a valid payment method the page is told to ask for one, and nothing
                    // is thrown. With one, the server's text is raised as an error.
                    if (!Settings.customerHasValidPaymentMethod)
                    {
                        IsPaymentRequired = true;
                    }
                    else
                    {
                        IsPaymentRequired = false;
                        throw new Exception(response.infoText);
                    }
                }
                else if (InternalResultCode.RESERVE_FAILED.Equals(response.messageType))
                {
                    throw new Exception(response.infoText);
                }
                else if (response.messageType.Equals(InternalResultCode.REGISTRATION_NUMBER_NOT_ALLOWED_FOR_BUSINESS_CUSTOMER))
                {
                    throw new Exception(Localization.errorRegistrationNumberNotAllowed);
                }
                else if (response.messageType.Equals(InternalResultCode.VALID_UTILITY_PERMIT_MISSING))
                {
                    throw new Exception(Localization.errorValidUtilityPermitMissing);
                }
                else if (response.messageType.Equals(InternalResultCode.NO_UTILITY_PERMITS_AVAILABLE_FOR_USE))
                {
                    throw new Exception(Localization.errorNoUtilityPermitsAvailable);
                }
                else if (response.messageType.Equals(InternalResultCode.CUSTOMER_NOT_MEMBER_OF_BUSINESS_CUSTOMER))
                {
                    throw new Exception(Localization.errorCustomerNotMemberOfBusiness);
                }
                else
                {
                    // Any other non-empty messageType gets the generic retry text.
                    throw new Exception(Localization.errorTryAgain);
                }
            }
            else
            {
                // Checked first, so an existing user is reported even if MsgType is set.
                if (!string.IsNullOrEmpty(response.status) && response.status.Equals("REGISTRATION_FAILED_USER_EXISTS"))
                {
                    throw new Exception(Localization.AlreadyRegistered);
                }

                else if (response.MsgType.Equals(MessageType.APP_COMPANY_ACCOUNTS_RESPONSE))
                {
                    // Flags the page to show account choices; the list is replaced, not appended
                    // to.
                    IsAccountResponse = true;
                    companyAccountsList.Clear();
                    foreach (var item in response.companyAccounts)
                    {
                        companyAccountsList.Add(item);
                    }
                }
                else if (response.MsgType.Equals(MessageType.APP_DELIVERY_REPORT_RESPONSE))
                {
                    IsDeliveryReportSuccess = true;
                }
                else if (!string.IsNullOrEmpty(response.status))
                {
                    // Any other non-empty status ends here and returns success without setting a
                    // flag. The ticket check below runs only when status is empty.
                    if (response.status.Equals("INVALID_REGISTRATION_BAD_SSN_CHECKSUM"))
                    {
                        throw new Exception(response.message);
                    }
                }
                else if (response.MsgType.Equals(MessageType.APP_TICKET_RESPONSE))
                {
                    IsTicketBought = true;
                }
                else
                {
                    // An empty status with an unrecognized MsgType is treated as failure.
                    throw new Exception(Localization.errorTryAgain);
                }
            }
            return response.success;
        }
        public async Task<AppResidentialParkingApplicationResponse> SendPermitApplicationRequest()
        {
            // Uses the chosen vehicle and the offering's division code, so AppOffer must be set.
            return await svc.SendPermitApplicationRequest(SelectedRegistrationLabel,AppOffer.companyDivisionCode);
        }
        public async Task SendPermitApplicationRequestWithDivCode(string regNumber,string companyDivisionCode)
        {
            // Awaits the call and drops its response.
            await svc.SendPermitApplicationRequest(regNumber, companyDivisionCode);
        }
        /// <summary>
        /// True when any entry has the chosen registration number; other fields such as the zone
        /// are not compared.
        /// </summary>
        public bool CheckIfPermitExists(List<PaidParking> registrationNumberPermitInformations)
        {
            foreach (var item in registrationNumberPermitInformations)
            {
                if (item.RegNumber.Equals(SelectedRegistrationLabel))
                {
                    return true;
                }
            }
            return false;
        }

        #region delegates
        /// <summary>
        /// The signature for OnSpinnerStart and OnSpinnerEnd, which StartSpinner and StopSpinner
        /// raise.
        /// </summary>
        public delegate void SpinnerHandler(object sender, EventArgs e);

        #endregion
    }
}
