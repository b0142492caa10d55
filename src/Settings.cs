/*
 * Keeps the app's preferences as separate key/value entries in the Plugin.Settings store, with one
 * static property per entry. Each getter calls GetValueOrDefault with a private key constant and a
 * default, so an entry that was never written reads back as its default and nothing is stored by
 * reading. Each setter calls AddOrUpdateValue and writes straight through; this class keeps no
 * cache. All access goes through the AppSettings property at the end, so every caller reads and
 * writes the same persisted values. No setter touches any other entry, so related values must be
 * kept in step by the callers.
 */
using Plugin.Settings.Abstractions;
using Plugin.Settings;
using System;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Akavache;

namespace DorneNor.Shared
{
  /// <summary>
  /// Every entry follows the same three-part pattern: a key constant, a default, and a property
  /// that reads and writes through AppSettings. The key's string text is what the store files the
  /// value under. Changing that text, even to correct its spelling, leaves saved values
  /// unreachable, and the property then falls back to its default. The C# names of the constants
  /// and properties can be renamed without that effect.
  /// </summary>
  public static class Settings
  {
    /// <summary>
    /// Key text under which GeneralSettings is stored. Like every key here, it must stay
    /// byte-for-byte the same so that values already on the device can still be found.
    /// </summary>
    private const string SettingsKey = "settings_key";

    private static readonly string SettingsDefault = string.Empty;

    #region Properties

    /// <summary>
    /// Reads as an empty string until something is written. Because empty is also a valid stored
    /// value, an empty result does not show whether the entry was ever set.
    /// </summary>
    public static string GeneralSettings
    {
      get => AppSettings.GetValueOrDefault(SettingsKey, SettingsDefault);
      set => AppSettings.AddOrUpdateValue(SettingsKey, value);
    }

    #endregion

    #region Setting Constants

    private const string MsisdnKey = "msisdn_key";
    private static readonly string MsisdnDefault = string.Empty;
    /// <summary>
    /// Kept under its own key, separate from LastUsedPhoneNumber and UserName. Writing one of them
    /// never updates the others.
    /// </summary>
    public static string Msisdn
    {
      get => AppSettings.GetValueOrDefault(MsisdnKey, MsisdnDefault);
      set => AppSettings.AddOrUpdateValue(MsisdnKey, value);
    }

    private const string DeviceIdKey = "device_id_key";
    private static readonly string DeviceIdDefault = string.Empty;
    public static string DeviceId
    {
      get => AppSettings.GetValueOrDefault(DeviceIdKey, DeviceIdDefault);
      set => AppSettings.AddOrUpdateValue(DeviceIdKey, value);
    }

    private const string RegisterStatusKey = "register_status_key";
    private static readonly bool RegisterStatusDefault = false;
    /// <summary>
    /// Reads false on a fresh install and stays false until a caller writes true. Nothing in this
    /// class ties it to Msisdn, DeviceId or ConfirmationCode being filled in.
    /// </summary>
    public static bool RegisterStatus
    {
      get => AppSettings.GetValueOrDefault(RegisterStatusKey, RegisterStatusDefault);
      set => AppSettings.AddOrUpdateValue(RegisterStatusKey, value);
    }

    private const string ConfirmationCodeKey = "confirmation_code_key";
    private static readonly string ConfirmationCodeDefault = string.Empty;
    /// <summary>
    /// A plain string entry that defaults to empty. The class does not check its length or format,
    /// so whatever the caller passes is what later reads return.
    /// </summary>
    public static string ConfirmationCode
    {
      get => AppSettings.GetValueOrDefault(ConfirmationCodeKey, ConfirmationCodeDefault);
      set => AppSettings.AddOrUpdateValue(ConfirmationCodeKey, value);
    }

    private const string RegistrationNbrKey = "registration_nbr_key";
    private static readonly string RegistrationNbrDefault = string.Empty;
    public static string RegistrationNbr
    {
      get => AppSettings.GetValueOrDefault(RegistrationNbrKey, RegistrationNbrDefault);
      // The setter rewrites one input before storing it, so a read can return something other than
      // what was assigned.
      set
      {
        // Equals(string) compares ordinally and case-sensitively, so only the exact text CHARGE is
        // swapped. For example, "CHARGE" is stored as "...", while "charge" or " CHARGE" is stored
        // unchanged. Equals is called on value itself, so callers must pass a non-null string.
        if (value.Equals("CHARGE"))
          value = "...";
        AppSettings.AddOrUpdateValue(RegistrationNbrKey, value);
      }
    }

    private const string RegistrationNbrLongKey = "registration_nbr_long_key";
    private static readonly string RegistrationNbrLongDefault = string.Empty;
    public static string RegistrationNbrLong
    {
      get => AppSettings.GetValueOrDefault(RegistrationNbrLongKey, RegistrationNbrLongDefault);
      // Applies the same CHARGE-to-"..." rewrite as RegistrationNbr under its own key. The two
      // entries are written independently, so setting one leaves the other as it was.
      set
      {
        if (value.Equals("CHARGE"))
          value = "...";
        AppSettings.AddOrUpdateValue(RegistrationNbrLongKey, value);
      }
    }

    private const string ZoneKey = "zone_key";
    private static readonly string ZoneDefault = string.Empty;
    /// <summary>
    /// Zone and ZoneText are separate entries, and storing one does not change the other. Callers
    /// that show the text for a zone must write both.
    /// </summary>
    public static string Zone
    {
      get => AppSettings.GetValueOrDefault(ZoneKey, ZoneDefault);
      set => AppSettings.AddOrUpdateValue(ZoneKey, value);
    }

    private const string ZoneTextKey = "zone_text_key";
    private static readonly string ZoneTextDefault = string.Empty;
    public static string ZoneText
    {
      get => AppSettings.GetValueOrDefault(ZoneTextKey, ZoneTextDefault);
      set => AppSettings.AddOrUpdateValue(ZoneTextKey, value);
    }

    /// <summary>
    /// The E-prefixed properties, here and below, mirror many unprefixed ones under their own keys.
    /// The two sets therefore hold independent values, and clearing one set leaves the other
    /// intact.
    /// </summary>
    private const string EZoneTextKey = "e_zone_text_key";
    private static readonly string EZoneTextDefault = string.Empty;
    public static string EZoneText
    {
      get => AppSettings.GetValueOrDefault(EZoneTextKey, EZoneTextDefault);
      set => AppSettings.AddOrUpdateValue(EZoneTextKey, value);
    }

    private const string ManualZoneKey = "manual_zone_key";
    private static readonly bool ManualZoneDefault = false;
    /// <summary>
    /// Defaults to false. It is stored apart from Zone, so changing the zone does not reset this
    /// flag.
    /// </summary>
    public static bool ManualZone
    {
      get => AppSettings.GetValueOrDefault(ManualZoneKey, ManualZoneDefault);
      set => AppSettings.AddOrUpdateValue(ManualZoneKey, value);
    }

    private const string SessionStartedKey = "session_started_key";
    private static readonly bool SessionStartedDefault = false;
    /// <summary>
    /// The started flag and SessionStartedTime are separate entries. Setting the flag back to false
    /// does not clear the stored time, and a caller that needs both reset has to write both.
    /// </summary>
    public static bool SessionStarted
    {
      get => AppSettings.GetValueOrDefault(SessionStartedKey, SessionStartedDefault);
      set => AppSettings.AddOrUpdateValue(SessionStartedKey, value);
    }

    private const string ESessionStartedKey = "e_session_started_key";
    private static readonly bool ESessionStartedDefault = false;
    /// <summary>
    /// The E-prefixed session set behaves the same way, with its flag, ESessionId and
    /// ESessionStartedTime kept under three unrelated keys. None of them resets the others.
    /// </summary>
    public static bool ESessionStarted
    {
      get => AppSettings.GetValueOrDefault(ESessionStartedKey, ESessionStartedDefault);
      set => AppSettings.AddOrUpdateValue(ESessionStartedKey, value);
    }

    private const string ESessionIdKey = "e_session_id_key";
    private static readonly string ESessionIdDefault = string.Empty;
    public static string ESessionId
    {
      get => AppSettings.GetValueOrDefault(ESessionIdKey, ESessionIdDefault);
      set => AppSettings.AddOrUpdateValue(ESessionIdKey, value);
    }

    private const string RememberNoteAndResidentialParkingKey = "remember_note_and_residential_parking_key";
    private static readonly bool RememberNoteAndResidentialParkingDefault = false;
    /// <summary>
    /// Defaults to false. Its single key covers both things named in the property, so they cannot
    /// be stored separately.
    /// </summary>
    public static bool RememberNoteAndResidentialParking
    {
      get => AppSettings.GetValueOrDefault(RememberNoteAndResidentialParkingKey, RememberNoteAndResidentialParkingDefault);
      set => AppSettings.AddOrUpdateValue(RememberNoteAndResidentialParkingKey, value);
    }

    private const string SessionStartedTimeKey = "session_started_time_key";
    private static readonly long SessionStartedTimeDefault = 0;
    /// <summary>
    /// Reads 0 when nothing is stored, so callers cannot tell an unset value from a stored 0. The
    /// class attaches no unit to the number; it returns whatever long was written.
    /// </summary>
    public static long SessionStartedTime
    {
      get => AppSettings.GetValueOrDefault(SessionStartedTimeKey, SessionStartedTimeDefault);
      set => AppSettings.AddOrUpdateValue(SessionStartedTimeKey, value);
    }

    private const string ESessionStartedTimeKey = "e_session_started_time_key";
    private static readonly long ESessionStartedTimeDefault = 0;
    public static long ESessionStartedTime
    {
      get => AppSettings.GetValueOrDefault(ESessionStartedTimeKey, ESessionStartedTimeDefault);
      set => AppSettings.AddOrUpdateValue(ESessionStartedTimeKey, value);
    }

    private const string CarsKey = "cars_key";
    private static readonly string CarsDefault = string.Empty;
    /// <summary>
    /// Stores whatever text the caller passes, without parsing it. Any structure inside the string
    /// is the callers' to build and to read back.
    /// </summary>
    public static string Cars
    {
      get => AppSettings.GetValueOrDefault(CarsKey, CarsDefault);
      set => AppSettings.AddOrUpdateValue(CarsKey, value);
    }

    private const string GarageJSONStringKey = "garage_json_string_key";
    private static readonly string GarageJSONStringDefault = string.Empty;
    /// <summary>
    /// Like Cars, this is an opaque string that the class never checks or parses. An empty default
    /// means a reader must cope with an empty string before any value has been saved.
    /// </summary>
    public static string GarageJSONString
    {
      get => AppSettings.GetValueOrDefault(GarageJSONStringKey, GarageJSONStringDefault);
      set => AppSettings.AddOrUpdateValue(GarageJSONStringKey, value);
    }

    private const string ReminderMinutesKey = "reminder_minutes_key";
    private static readonly double ReminderMinutesDefault = 15;
    /// <summary>
    /// Defaults to 15 when unset. ParkingReminderMinutes below has the same default but its own
    /// key, so changing one reminder value leaves the other unchanged.
    /// </summary>
    public static double ReminderMinutes
    {
      get => AppSettings.GetValueOrDefault(ReminderMinutesKey, ReminderMinutesDefault);
      set => AppSettings.AddOrUpdateValue(ReminderMinutesKey, value);
    }

    private const string ParkingReminderMinutesKey = "parking_reminder_minutes_key";
    private static readonly double ParkingReminderMinutesDefault = 15;
    public static double ParkingReminderMinutes
    {
      get => AppSettings.GetValueOrDefault(ParkingReminderMinutesKey, ParkingReminderMinutesDefault);
      set => AppSettings.AddOrUpdateValue(ParkingReminderMinutesKey, value);
    }

    private const string ZoneCompanyCodeKey = "zone_company_code_key";
    private static readonly string ZoneCompanyCodeDefault = string.Empty;
    /// <summary>
    /// The company code, company description and price description are three unrelated entries. A
    /// zone change that should refresh all three has to set each one, or stale text from the
    /// previous zone remains.
    /// </summary>
    public static string ZoneCompanyCode
    {
      get => AppSettings.GetValueOrDefault(ZoneCompanyCodeKey, ZoneCompanyCodeDefault);
      set => AppSettings.AddOrUpdateValue(ZoneCompanyCodeKey, value);
    }

    private const string ZoneCompanyDescriptionKey = "zone_company_description_key";
    private static readonly string ZoneCompanyDescriptionDefault = string.Empty;
    public static string ZoneCompanyDescription
    {
      get => AppSettings.GetValueOrDefault(ZoneCompanyDescriptionKey, ZoneCompanyDescriptionDefault);
      set => AppSettings.AddOrUpdateValue(ZoneCompanyDescriptionKey, value);
    }

    private const string ZonePriceDescriptionKey = "zone_price_description_key";
    private static readonly string ZonePriceDescriptionDefault = string.Empty;
    public static string ZonePriceDescription
    {
      get => AppSettings.GetValueOrDefault(ZonePriceDescriptionKey, ZonePriceDescriptionDefault);
      set => AppSettings.AddOrUpdateValue(ZonePriceDescriptionKey, value);
    }

    private const string EZoneCompanyCodeKey = "e_zone_company_code_key";
    private static readonly string EZoneCompanyCodeDefault = string.Empty;
    public static string EZoneCompanyCode
    {
      get => AppSettings.GetValueOrDefault(EZoneCompanyCodeKey, EZoneCompanyCodeDefault);
      set => AppSettings.AddOrUpdateValue(EZoneCompanyCodeKey, value);
    }

    private const string EZoneCompanyDescriptionKey = "e_zone_company_description_key";
    private static readonly string EZoneCompanyDescriptionDefault = string.Empty;
    public static string EZoneCompanyDescription
    {
      get => AppSettings.GetValueOrDefault(EZoneCompanyDescriptionKey, EZoneCompanyDescriptionDefault);
      set => AppSettings.AddOrUpdateValue(EZoneCompanyDescriptionKey, value);
    }

    private const string EZonePriceDescriptionKey = "e_zone_price_description_key";
    private static readonly string EZonePriceDescriptionDefault = string.Empty;
    public static string EZonePriceDescription
    {
      get => AppSettings.GetValueOrDefault(EZonePriceDescriptionKey, EZonePriceDescriptionDefault);
      set => AppSettings.AddOrUpdateValue(EZonePriceDescriptionKey, value);
    }

    private const string EZoneShortPriceDescriptionKey = "e_zone_short_price_description_key";
    private static readonly string EZoneShortPriceDescriptionDefault = string.Empty;
    /// <summary>
    /// The short and long price descriptions are stored separately, so updating one does not
    /// refresh the other.
    /// </summary>
    public static string EZoneShortPriceDescription
    {
      get => AppSettings.GetValueOrDefault(EZoneShortPriceDescriptionKey, EZoneShortPriceDescriptionDefault);
      set => AppSettings.AddOrUpdateValue(EZoneShortPriceDescriptionKey, value);
    }

    private const string ZoneSelectedMinutesKey = "zone_selected_minutes_key";
    private static readonly long ZoneSelectedMinutesDefault = 360;
    /// <summary>
    /// Defaults to 360 when unset. ZoneSelectedMinutesTemp and zoneDefaultParkingMinutes have the
    /// same default under different keys, and copying a value between them is left to callers.
    /// </summary>
    public static long ZoneSelectedMinutes
    {
      get => AppSettings.GetValueOrDefault(ZoneSelectedMinutesKey, ZoneSelectedMinutesDefault);
      set => AppSettings.AddOrUpdateValue(ZoneSelectedMinutesKey, value);
    }

    private const string ZoneSelectedMinutesTempKey = "zone_selected_minutes_temp_key";
    private static readonly long ZoneSelectedMinutesTempDefault = 360;
    public static long ZoneSelectedMinutesTemp
    {
      get => AppSettings.GetValueOrDefault(ZoneSelectedMinutesTempKey, ZoneSelectedMinutesTempDefault);
      set => AppSettings.AddOrUpdateValue(ZoneSelectedMinutesTempKey, value);
    }

    private const string ZoneMaxMinutesKey = "zone_max_minutes_key";
    private static readonly long ZoneMaxMinutesDefault = 60;
    /// <summary>
    /// Defaults to 60. Nothing here clamps the selected minutes against it, so with nothing stored
    /// ZoneSelectedMinutes (360) reads larger than ZoneMaxMinutes (60).
    /// </summary>
    public static long ZoneMaxMinutes
    {
      get => AppSettings.GetValueOrDefault(ZoneMaxMinutesKey, ZoneMaxMinutesDefault);
      set => AppSettings.AddOrUpdateValue(ZoneMaxMinutesKey, value);
    }

    private const string ZoneMinMinutesTempKey = "zone_min_minutes_temp_key";
    private static readonly long ZoneMinMinutesTempDefault = 0;
    /// <summary>
    /// Defaults to 0. Together with ZoneMaxMinutes it gives a range only by convention; no setter
    /// checks one value against the other.
    /// </summary>
    public static long ZoneMinMinutesTemp
    {
      get => AppSettings.GetValueOrDefault(ZoneMinMinutesTempKey, ZoneMinMinutesTempDefault);
      set => AppSettings.AddOrUpdateValue(ZoneMinMinutesTempKey, value);
    }

    private const string PreliminaryPriceInCentsKey = "preliminary_price_in_cents_key";
    private static readonly long PreliminaryPriceInCentsDefault = 0;
    /// <summary>
    /// Price and tax are separate long entries, and both read 0 until written. The string
    /// PreliminaryPrice further down is another, unrelated entry, and neither is worked out from
    /// the other.
    /// </summary>
    public static long PreliminaryPriceInCents
    {
      get => AppSettings.GetValueOrDefault(PreliminaryPriceInCentsKey, PreliminaryPriceInCentsDefault);
      set => AppSettings.AddOrUpdateValue(PreliminaryPriceInCentsKey, value);
    }

    private const string PreliminaryTaxInCentsKey = "preliminary_tax_in_cents_key";
    private static readonly long PreliminaryTaxInCentsDefault = 0;
    public static long PreliminaryTaxInCents
    {
      get => AppSettings.GetValueOrDefault(PreliminaryTaxInCentsKey, PreliminaryTaxInCentsDefault);
      set => AppSettings.AddOrUpdateValue(PreliminaryTaxInCentsKey, value);
    }

    private const string PreliminaryValidFromKey = "preliminary_valid_from_key";
    private static readonly long PreliminaryValidFromDefault = 0;
    /// <summary>
    /// ValidFrom and ValidUntil both default to 0, and neither setter compares them. A reader that
    /// needs From to come before Until must check that itself.
    /// </summary>
    public static long PreliminaryValidFrom
    {
      get => AppSettings.GetValueOrDefault(PreliminaryValidFromKey, PreliminaryValidFromDefault);
      set => AppSettings.AddOrUpdateValue(PreliminaryValidFromKey, value);
    }

    private const string PreliminaryValidUntilKey = "preliminary_valid_until_key";
    private static readonly long PreliminaryValidUntilDefault = 0;
    public static long PreliminaryValidUntil
    {
      get => AppSettings.GetValueOrDefault(PreliminaryValidUntilKey, PreliminaryValidUntilDefault);
      set => AppSettings.AddOrUpdateValue(PreliminaryValidUntilKey, value);
    }

    private const string PreliminaryMcodeNumberKey = "preliminary_mcode_number_key";
    private static readonly string PreliminaryMcodeNumberDefault = string.Empty;
    /// <summary>
    /// A string entry that defaults to empty. It is not linked to the price entries above, so
    /// updating a price does not refresh it.
    /// </summary>
    public static string PreliminaryMcodeNumber
    {
      get => AppSettings.GetValueOrDefault(PreliminaryMcodeNumberKey, PreliminaryMcodeNumberDefault);
      set => AppSettings.AddOrUpdateValue(PreliminaryMcodeNumberKey, value);
    }

    private const string SelectedCompanyLongTimeKey = "selected_company_long_time_key";
    private static readonly string SelectedCompanyLongTimeDefault = string.Empty;
    public static string SelectedCompanyLongTime
    {
      get => AppSettings.GetValueOrDefault(SelectedCompanyLongTimeKey, SelectedCompanyLongTimeDefault);
      set => AppSettings.AddOrUpdateValue(SelectedCompanyLongTimeKey, value);
    }

    private const string OffsetMillisecondsKey = "offset_milliseconds_key";
    private static readonly long OffsetMillisecondsDefault = 0;
    /// <summary>
    /// A long entry that defaults to 0. EOffsetMilliseconds holds its own value under a separate
    /// key, so each offset must be set on its own.
    /// </summary>
    public static long OffsetMilliseconds
    {
      get => AppSettings.GetValueOrDefault(OffsetMillisecondsKey, OffsetMillisecondsDefault);
      set => AppSettings.AddOrUpdateValue(OffsetMillisecondsKey, value);
    }

    private const string EOffsetMillisecondsKey = "e_offset_milliseconds_key";
    private static readonly long EOffsetMillisecondsDefault = 0;
    public static long EOffsetMilliseconds
    {
      get => AppSettings.GetValueOrDefault(EOffsetMillisecondsKey, EOffsetMillisecondsDefault);
      set => AppSettings.AddOrUpdateValue(EOffsetMillisecondsKey, value);
    }

    private const string CompanyAccountNameKey = "company_account_name_key";
    private static readonly string CompanyAccountNameDefault = string.Empty;
    public static string CompanyAccountName
    {
      get => AppSettings.GetValueOrDefault(CompanyAccountNameKey, CompanyAccountNameDefault);
      set => AppSettings.AddOrUpdateValue(CompanyAccountNameKey, value);
    }

    private const string ValueForNoteOnPurchaseKey = "value_for_note_on_purchase_key";
    private static readonly string ValueForNoteOnPurchaseDefault = string.Empty;
    public static string ValueForNoteOnPurchase
    {
      get => AppSettings.GetValueOrDefault(ValueForNoteOnPurchaseKey, ValueForNoteOnPurchaseDefault);
      set => AppSettings.AddOrUpdateValue(ValueForNoteOnPurchaseKey, value);
    }

    private const string CustomerNumberKey = "customer_number_key";
    private static readonly string CustomerNumberDefault = string.Empty;
    public static string CustomerNumber
    {
      get => AppSettings.GetValueOrDefault(CustomerNumberKey, CustomerNumberDefault);
      set => AppSettings.AddOrUpdateValue(CustomerNumberKey, value);
    }

    private const string UserIdKey = "user_id_key";
    private static readonly string UserIdDefault = string.Empty;
    public static string UserId
    {
      get => AppSettings.GetValueOrDefault(UserIdKey, UserIdDefault);
      set => AppSettings.AddOrUpdateValue(UserIdKey, value);
    }

    private const string HasPersonnummerKey = "has_personnummer_key";
    private static readonly bool HasPersonnummerDefault = false;
    /// <summary>
    /// The property name starts with a lower-case letter, but its key text is has_personnummer_key.
    /// Renaming the property is harmless; editing that key text would lose stored values.
    /// </summary>
    public static bool hasPersonnummer
    {
      get => AppSettings.GetValueOrDefault(HasPersonnummerKey, HasPersonnummerDefault);
      set => AppSettings.AddOrUpdateValue(HasPersonnummerKey, value);
    }

    private const string HaveEverMadePaymentKey = "have_ever_made_payment_key";
    private static readonly bool HaveEverMadePaymentDefault = false;
    /// <summary>
    /// Defaults to false and only changes when a caller writes it. Nothing in this class sets it
    /// back.
    /// </summary>
    public static bool HaveEverMadePayment
    {
      get => AppSettings.GetValueOrDefault(HaveEverMadePaymentKey, HaveEverMadePaymentDefault);
      set => AppSettings.AddOrUpdateValue(HaveEverMadePaymentKey, value);
    }

    /// <summary>
    /// This key text does not match the property name, but existing confirmation choices are stored
    /// under exactly this text. It has to stay as it is for them to keep reading back.
    /// </summary>
    private const string StartParkingConfirmationKey = "prompt_visibility_key";
    /// <summary>
    /// Defaults to true, so the confirmation counts as on until a caller stores false.
    /// </summary>
    private static readonly bool StartParkingConfirmationDefault = true;
    public static bool StartParkingConfirmation
    {
      get => AppSettings.GetValueOrDefault(StartParkingConfirmationKey, StartParkingConfirmationDefault);
      set => AppSettings.AddOrUpdateValue(StartParkingConfirmationKey, value);
    }

    /// <summary>
    /// Unlike the other key texts, this one has no _key suffix. It still has to stay exactly as
    /// written so that stored choices are found.
    /// </summary>
    private const string DontShowAgainKey = "dont_show_again";
    private static readonly bool DontShowAgainDefault = false;
    public static bool DontShowAgain
    {
      get => AppSettings.GetValueOrDefault(DontShowAgainKey, DontShowAgainDefault);
      set => AppSettings.AddOrUpdateValue(DontShowAgainKey, value);
    }

    /// <summary>
    /// The constant and property names are spelled differently from the key text, which reads
    /// first_time_register_functionality_key. Only the key text decides where the value lives.
    /// </summary>
    private const string FirstTimeRegisterFunctionalityKey = "first_time_register_functionality_key";
    /// <summary>
    /// Defaults to true, so the first-time state holds until a caller stores false.
    /// </summary>
    private static readonly bool FirstTimeRegisterFunctionalityDefault = true;
    public static bool firstTimeRegisterFunctionality
    {
      get => AppSettings.GetValueOrDefault(FirstTimeRegisterFunctionalityKey, FirstTimeRegisterFunctionalityDefault);
      set => AppSettings.AddOrUpdateValue(FirstTimeRegisterFunctionalityKey, value);
    }

    private const string OngoingNotificationEnabledKey = "ongoing_notification_enabled_key";
    private static readonly bool OngoingNotificationEnabledDefault = true;
    /// <summary>
    /// OngoingNotificationEnabled and ReminderNotificationEnabled both default to true under
    /// separate keys. Turning one off does not turn off the other.
    /// </summary>
    public static bool OngoingNotificationEnabled
    {
      get => AppSettings.GetValueOrDefault(OngoingNotificationEnabledKey, OngoingNotificationEnabledDefault);
      set => AppSettings.AddOrUpdateValue(OngoingNotificationEnabledKey, value);
    }

    private const string ShouldShowUserKey = "should_show_user_key";
    private static readonly bool ShouldShowUserDefault = false;
    public static bool ShouldShowUser
    {
      get => AppSettings.GetValueOrDefault(ShouldShowUserKey, ShouldShowUserDefault);
      set => AppSettings.AddOrUpdateValue(ShouldShowUserKey, value);
    }

    private const string ReminderNotificationEnabledKey = "reminder_notification_enabled_key";
    private static readonly bool ReminderNotificationEnabledDefault = true;
    public static bool ReminderNotificationEnabled
    {
      get => AppSettings.GetValueOrDefault(ReminderNotificationEnabledKey, ReminderNotificationEnabledDefault);
      set => AppSettings.AddOrUpdateValue(ReminderNotificationEnabledKey, value);
    }

    private const string LastUsedPhoneNumberKey = "last_used_phone_number_key";
    private static readonly string LastUsedPhoneNumberDefault = string.Empty;
    public static string LastUsedPhoneNumber
    {
      get => AppSettings.GetValueOrDefault(LastUsedPhoneNumberKey, LastUsedPhoneNumberDefault);
      set => AppSettings.AddOrUpdateValue(LastUsedPhoneNumberKey, value);
    }

    private const string UserNameKey = "user_name_key";
    private static readonly string UserNameDefault = string.Empty;
    public static string UserName
    {
      get => AppSettings.GetValueOrDefault(UserNameKey, UserNameDefault);
      set => AppSettings.AddOrUpdateValue(UserNameKey, value);
    }

    private const string VerificationCodeCounterKey = "verification_code_counter_key";
    private static readonly int VerificationCodeCounterDefault = 0;
    /// <summary>
    /// Stored as an int that defaults to 0. The class neither increments nor resets it, so counting
    /// and reset rules live with the callers.
    /// </summary>
    public static int VerificationCodeCounter
    {
      get => AppSettings.GetValueOrDefault(VerificationCodeCounterKey, VerificationCodeCounterDefault);
      set => AppSettings.AddOrUpdateValue(VerificationCodeCounterKey, value);
    }

    private const string VerificationCodeTimestampKey = "verification_code_timestamp_key";
    /// <summary>
    /// Evaluated once, when the class's static fields are first initialized, and not on each read.
    /// Within one process run an unset value therefore always reads as that same moment in local
    /// time, while after a restart it reads as a new one. The format gives 18 fixed-width digits
    /// (year 4, month 2, day 2, 24-hour clock 2, minutes 2, seconds 2, ten-thousandths of a second
    /// 4), so two such strings sort in time order.
    /// </summary>
    private static readonly string VerificationCodeTimestampDefault = DateTime.Now.ToString("yyyyMMddHHmmssffff");
    public static string VerificationCodeTimestamp
    {
      // The default is not written back, so an unset entry keeps returning the process-start
      // string until a caller stores a real value.
      get => AppSettings.GetValueOrDefault(VerificationCodeTimestampKey, VerificationCodeTimestampDefault);
      set => AppSettings.AddOrUpdateValue(VerificationCodeTimestampKey, value);
    }

    private const string ESupplierNameKey = "e_supplier_name_key";
    private static readonly string ESupplierNameDefault = string.Empty;
    /// <summary>
    /// The supplier name, email and phone number are three separate string entries, and each
    /// defaults to empty.
    /// </summary>
    public static string ESupplierName
    {
      get => AppSettings.GetValueOrDefault(ESupplierNameKey, ESupplierNameDefault);
      set => AppSettings.AddOrUpdateValue(ESupplierNameKey, value);
    }

    private const string ESupplierEmailKey = "e_supplier_email_key";
    private static readonly string ESupplierEmailDefault = string.Empty;
    public static string ESupplierEmail
    {
      get => AppSettings.GetValueOrDefault(ESupplierEmailKey, ESupplierEmailDefault);
      set => AppSettings.AddOrUpdateValue(ESupplierEmailKey, value);
    }

    private const string ESupplierPhoneNumberKey = "e_supplier_phone_key";
    private static readonly string ESupplierPhoneNumberDefault = string.Empty;
    public static string ESupplierPhoneNumber
    {
      get => AppSettings.GetValueOrDefault(ESupplierPhoneNumberKey, ESupplierPhoneNumberDefault);
      set => AppSettings.AddOrUpdateValue(ESupplierPhoneNumberKey, value);
    }

    private const string EStationNameKey = "e_station_name_key";
    /// <summary>
    /// Unlike most strings here, this one defaults to fixed Swedish text instead of an empty
    /// string. That text is what shows before any station name is stored, and a stored copy of the
    /// same text looks the same.
    /// </summary>
    private static readonly string EStationNameDefault = "Inte tillgängligt";
    public static string EStationName
    {
      get => AppSettings.GetValueOrDefault(EStationNameKey, EStationNameDefault);
      set => AppSettings.AddOrUpdateValue(EStationNameKey, value);
    }

    private const string EZoneKey = "e_zone_key";
    private static readonly string EZoneDefault = string.Empty;
    /// <summary>
    /// EZone is a separate entry from Zone and from EZoneText, so each has to be written on its
    /// own.
    /// </summary>
    public static string EZone
    {
      get => AppSettings.GetValueOrDefault(EZoneKey, EZoneDefault);
      set => AppSettings.AddOrUpdateValue(EZoneKey, value);
    }

    private const string EProviderKey = "e_provider_key";
    private static readonly string EProviderDefault = string.Empty;
    public static string EProvider
    {
      get => AppSettings.GetValueOrDefault(EProviderKey, EProviderDefault);
      set => AppSettings.AddOrUpdateValue(EProviderKey, value);
    }

    private const string EMerchantCodeKey = "e_merchant_code_key";
    private static readonly string EMerchantCodeDefault = string.Empty;
    public static string EMerchantCode
    {
      get => AppSettings.GetValueOrDefault(EMerchantCodeKey, EMerchantCodeDefault);
      set => AppSettings.AddOrUpdateValue(EMerchantCodeKey, value);
    }

    private const string ESiteIdKey = "e_site_id_key";
    private static readonly string ESiteIdDefault = string.Empty;
    public static string ESiteId
    {
      get => AppSettings.GetValueOrDefault(ESiteIdKey, ESiteIdDefault);
      set => AppSettings.AddOrUpdateValue(ESiteIdKey, value);
    }

    private const string EPlatsKey = "e_plats_key";
    private static readonly string EPlatsDefault = string.Empty;
    public static string EPlats
    {
      get => AppSettings.GetValueOrDefault(EPlatsKey, EPlatsDefault);
      set => AppSettings.AddOrUpdateValue(EPlatsKey, value);
    }

    private const string EPriceInCentsKey = "e_price_in_cents_key";
    private static readonly int EPriceInCentsDefault = 0;
    /// <summary>
    /// Stored as an int, while PreliminaryPriceInCents is a long. The largest value it holds is
    /// 2,147,483,647 cents.
    /// </summary>
    public static int EPriceInCents
    {
      get => AppSettings.GetValueOrDefault(EPriceInCentsKey, EPriceInCentsDefault);
      set => AppSettings.AddOrUpdateValue(EPriceInCentsKey, value);
    }

    private const string EPreliminaryValidFromKey = "e_preliminary_valid_from_key";
    private static readonly long EPreliminaryValidFromDefault = 0;
    /// <summary>
    /// Both E-prefixed validity bounds default to 0, and like the unprefixed pair, neither setter
    /// checks their order.
    /// </summary>
    public static long EPreliminaryValidFrom
    {
      get => AppSettings.GetValueOrDefault(EPreliminaryValidFromKey, EPreliminaryValidFromDefault);
      set => AppSettings.AddOrUpdateValue(EPreliminaryValidFromKey, value);
    }

    private const string EPreliminaryValidUntilKey = "e_preliminary_valid_until_key";
    private static readonly long EPreliminaryValidUntilDefault = 0;
    public static long EPreliminaryValidUntil
    {
      get => AppSettings.GetValueOrDefault(EPreliminaryValidUntilKey, EPreliminaryValidUntilDefault);
      set => AppSettings.AddOrUpdateValue(EPreliminaryValidUntilKey, value);
    }

    private const string EChargerIdKey = "e_charger_id_key";
    private static readonly string EChargerIdDefault = string.Empty;
    /// <summary>
    /// The charger id, public id and number are three unrelated string entries, and each reads
    /// empty until it is set.
    /// </summary>
    public static string EChargerId
    {
      get => AppSettings.GetValueOrDefault(EChargerIdKey, EChargerIdDefault);
      set => AppSettings.AddOrUpdateValue(EChargerIdKey, value);
    }

    private const string EChargerPublicIdKey = "e_charger_public_id_key";
    private static readonly string EChargerPublicIdDefault = string.Empty;
    public static string EChargerPublicId
    {
      get => AppSettings.GetValueOrDefault(EChargerPublicIdKey, EChargerPublicIdDefault);
      set => AppSettings.AddOrUpdateValue(EChargerPublicIdKey, value);
    }

    private const string EChargerNumberKey = "e_charger_number_key";
    private static readonly string EChargerNumberDefault = string.Empty;
    public static string EChargerNumber
    {
      get => AppSettings.GetValueOrDefault(EChargerNumberKey, EChargerNumberDefault);
      set => AppSettings.AddOrUpdateValue(EChargerNumberKey, value);
    }

    private const string PreliminaryPriceKey = "preliminary_price_key";
    private static readonly string PreliminaryPriceDefault = string.Empty;
    /// <summary>
    /// PreliminaryPrice and PreliminaryPriceTemp are independent strings. Copying the Temp value
    /// into the main one, or the reverse, is up to callers.
    /// </summary>
    public static string PreliminaryPrice
    {
      get => AppSettings.GetValueOrDefault(PreliminaryPriceKey, PreliminaryPriceDefault);
      set => AppSettings.AddOrUpdateValue(PreliminaryPriceKey, value);
    }

    private const string PreliminaryPriceTempKey = "preliminary_price_temp_key";
    private static readonly string PreliminaryPriceTempDefault = string.Empty;
    public static string PreliminaryPriceTemp
    {
      get => AppSettings.GetValueOrDefault(PreliminaryPriceTempKey, PreliminaryPriceTempDefault);
      set => AppSettings.AddOrUpdateValue(PreliminaryPriceTempKey, value);
    }

    private const string ServiceFeeAmountKey = "service_fee_amount_key";
    private static readonly long ServiceFeeAmountDefault = 0;
    /// <summary>
    /// A long entry that defaults to 0. It is not combined with any price stored here.
    /// </summary>
    public static long ServiceFeeAmount
    {
      get => AppSettings.GetValueOrDefault(ServiceFeeAmountKey, ServiceFeeAmountDefault);
      set => AppSettings.AddOrUpdateValue(ServiceFeeAmountKey, value);
    }

    private const string ReviewCounterErrorsKey = "review_counter_errors_key";
    private static readonly int ReviewCounterErrorsDefault = 0;
    /// <summary>
    /// The three int review counters and ReviewCounterStartedApp, which is a long, all start at 0.
    /// The class only stores them, so increment steps and thresholds belong to callers.
    /// </summary>
    public static int ReviewCounterErrors
    {
      get => AppSettings.GetValueOrDefault(ReviewCounterErrorsKey, ReviewCounterErrorsDefault);
      set => AppSettings.AddOrUpdateValue(ReviewCounterErrorsKey, value);
    }

    private const string ReviewCounterAskedForReviewKey = "review_counter_asked_for_review_key";
    private static readonly int ReviewCounterAskedForReviewDefault = 0;
    public static int ReviewCounterAskedForReview
    {
      get => AppSettings.GetValueOrDefault(ReviewCounterAskedForReviewKey, ReviewCounterAskedForReviewDefault);
      set => AppSettings.AddOrUpdateValue(ReviewCounterAskedForReviewKey, value);
    }

    private const string ReviewCounterSuccessKey = "review_counter_success_key";
    private static readonly int ReviewCounterSuccessDefault = 0;
    public static int ReviewCounterSuccess
    {
      get => AppSettings.GetValueOrDefault(ReviewCounterSuccessKey, ReviewCounterSuccessDefault);
      set => AppSettings.AddOrUpdateValue(ReviewCounterSuccessKey, value);
    }

    private const string ReviewCounterStartedAppKey = "review_counter_started_app_key";
    private static readonly long ReviewCounterStartedAppDefault = 0;
    public static long ReviewCounterStartedApp
    {
      get => AppSettings.GetValueOrDefault(ReviewCounterStartedAppKey, ReviewCounterStartedAppDefault);
      set => AppSettings.AddOrUpdateValue(ReviewCounterStartedAppKey, value);
    }

    private const string ReviewIsDoneKey = "review_is_done_key";
    private static readonly bool ReviewIsDoneDefault = false;
    /// <summary>
    /// Defaults to false. It is not tied to the counters above, so setting it true does not reset
    /// them.
    /// </summary>
    public static bool ReviewIsDone
    {
      get => AppSettings.GetValueOrDefault(ReviewIsDoneKey, ReviewIsDoneDefault);
      set => AppSettings.AddOrUpdateValue(ReviewIsDoneKey, value);
    }

    private const string ShouldStartTimerKey = "should_start_timer_key";
    private static readonly bool ShouldStartTimerDefault = true;
    /// <summary>
    /// One of the few flags that defaults to true, so a fresh install reads true before anything
    /// has been saved.
    /// </summary>
    public static bool shouldStartTimer
    {
      get => AppSettings.GetValueOrDefault(ShouldStartTimerKey, ShouldStartTimerDefault);
      set => AppSettings.AddOrUpdateValue(ShouldStartTimerKey, value);
    }

    private const string InvoiceFeePaperKey = "invoice_fees_paper_key";
    private static readonly double InvoiceFeePaperDefault = 100.1;
    /// <summary>
    /// Defaults to 100.1 when unset and is stored as a double. The electronic fee below has the
    /// same default under its own key.
    /// </summary>
    public static double invoiceFeePaper
    {
      get => AppSettings.GetValueOrDefault(InvoiceFeePaperKey, InvoiceFeePaperDefault);
      set => AppSettings.AddOrUpdateValue(InvoiceFeePaperKey, value);
    }

    private const string InvoiceTimeframeInDaysPaperKey = "invoice_timeframe_days_paper_key";
    private static readonly long InvoiceTimeframeInDaysPaperDefault = 3;
    /// <summary>
    /// The paper and electronic timeframes both default to 3. They are stored as longs, unlike the
    /// double fees they sit beside.
    /// </summary>
    public static long invoiceTimeframeDaysPaper
    {
      get => AppSettings.GetValueOrDefault(InvoiceTimeframeInDaysPaperKey, InvoiceTimeframeInDaysPaperDefault);
      set => AppSettings.AddOrUpdateValue(InvoiceTimeframeInDaysPaperKey, value);
    }

    private const string InvoiceFeeElectronicKey = "invoice_fees_electronics_key";
    private static readonly double InvoiceFeeElectronicDefault = 100.1;
    public static double invoiceFeeElectronic
    {
      get => AppSettings.GetValueOrDefault(InvoiceFeeElectronicKey, InvoiceFeeElectronicDefault);
      set => AppSettings.AddOrUpdateValue(InvoiceFeeElectronicKey, value);
    }

    private const string InvoiceTimeframeInDaysElectronicKey = "invoice_timeframe_days_electronic_key";
    private static readonly long InvoiceTimeframeInDaysElectronicDefault = 3;
    public static long invoiceTimeframeElectronic
    {
      get => AppSettings.GetValueOrDefault(InvoiceTimeframeInDaysElectronicKey, InvoiceTimeframeInDaysElectronicDefault);
      set => AppSettings.AddOrUpdateValue(InvoiceTimeframeInDaysElectronicKey, value);
    }

    private const string comesFromPickerKey = "comes_from_picker_key";
    private static readonly bool comesFromPickerDefault = false;
    /// <summary>
    /// Defaults to false. comesFromRegister further down is a separate flag with the same default,
    /// so each is set and cleared on its own.
    /// </summary>
    public static bool comesFromPicker
    {
      get => AppSettings.GetValueOrDefault(comesFromPickerKey, comesFromPickerDefault);
      set => AppSettings.AddOrUpdateValue(comesFromPickerKey, value);
    }

    private const string ticketIdKey = "ticket_id_key";
    /// <summary>
    /// Defaults to the literal text TicketID rather than an empty string. An unset entry therefore
    /// cannot be told apart from one that stores that same text.
    /// </summary>
    private static readonly string ticketIdDefault = "TicketID";
    public static string ticketIdSettings
    {
      get => AppSettings.GetValueOrDefault(ticketIdKey, ticketIdDefault);
      set => AppSettings.AddOrUpdateValue(ticketIdKey, value);
    }

    private const string AllowUpdateStopTimeKey = "allow_update_stop_time_key";
    private static readonly bool AllowUpdateStopTimeDefault = false;
    /// <summary>
    /// Defaults to false. It is stored apart from every zone and session entry.
    /// </summary>
    public static bool AllowUpdateStopTime
    {
      get => AppSettings.GetValueOrDefault(AllowUpdateStopTimeKey, AllowUpdateStopTimeDefault);
      set => AppSettings.AddOrUpdateValue(AllowUpdateStopTimeKey, value);
    }

    private const string zoneDefaultMinutesKey = "zone_default_minutes_key";
    private static readonly long zoneDefaultMinutesDefault = 360;
    /// <summary>
    /// Defaults to 360, like ZoneSelectedMinutes, but under its own key. Writing either one leaves
    /// the other unchanged.
    /// </summary>
    public static long zoneDefaultParkingMinutes
    {
      get => AppSettings.GetValueOrDefault(zoneDefaultMinutesKey, zoneDefaultMinutesDefault);
      set => AppSettings.AddOrUpdateValue(zoneDefaultMinutesKey, value);
    }

    private const string comesFromRegisterKey = "comes_from_register_key";
    private static readonly bool comesFromRegisterDefault = false;
    public static bool comesFromRegister
    {
      get => AppSettings.GetValueOrDefault(comesFromRegisterKey, comesFromRegisterDefault);
      set => AppSettings.AddOrUpdateValue(comesFromRegisterKey, value);
    }

    private const string userEmailKey = "user_email_key";
    private static readonly string userEmailDefault = string.Empty;
    /// <summary>
    /// A string entry that defaults to empty. The class does not check its format.
    /// </summary>
    public static string userEmail
    {
      get => AppSettings.GetValueOrDefault(userEmailKey, userEmailDefault);
      set => AppSettings.AddOrUpdateValue(userEmailKey, value);
    }

    private const string isConfirmDevicePresentedKey = "is_confirm_device_presented_key";
    private static readonly bool isConfirmDevicePresentedDefault = false;
    public static bool isConfirmDevicePresented
    {
      get => AppSettings.GetValueOrDefault(isConfirmDevicePresentedKey, isConfirmDevicePresentedDefault);
      set => AppSettings.AddOrUpdateValue(isConfirmDevicePresentedKey, value);
    }

    private const string hasPaymentInfoKey = "has_payment_info_key";
    private static readonly bool hasPaymentInfoDefault = false;
    /// <summary>
    /// The key text is has_payment_info_key even though the property name differs. Stored values
    /// follow the key text, not the property name.
    /// </summary>
    public static bool customerHasValidPaymentMethod
    {
      get => AppSettings.GetValueOrDefault(hasPaymentInfoKey, hasPaymentInfoDefault);
      set => AppSettings.AddOrUpdateValue(hasPaymentInfoKey, value);
    }

    private const string isLockedOutKey = "is_locked_out_key";
    private static readonly bool isLockedOutDefault = false;
    /// <summary>
    /// The lockout, active and credit-check flags all default to false. A fresh install therefore
    /// reads as not locked out, not active and not credit-checked until a caller stores otherwise.
    /// </summary>
    public static bool customerIsLockedOut
    {
      get => AppSettings.GetValueOrDefault(isLockedOutKey, isLockedOutDefault);
      set => AppSettings.AddOrUpdateValue(isLockedOutKey, value);
    }

    private const string isActiveKey = "is_active_key";
    private static readonly bool isActiveDefault = false;
    public static bool customerIsActive
    {
      get => AppSettings.GetValueOrDefault(isActiveKey, isActiveDefault);
      set => AppSettings.AddOrUpdateValue(isActiveKey, value);
    }

    private const string passedCreditCheckKey = "passed_credit_check_key";
    private static readonly bool passedCreditCheckDefault = false;
    public static bool customerPassedCreditCheck
    {
      get => AppSettings.GetValueOrDefault(passedCreditCheckKey, passedCreditCheckDefault);
      set => AppSettings.AddOrUpdateValue(passedCreditCheckKey, value);
    }

    /// <summary>
    /// The key text ends in _key_key. Existing stored values sit under exactly that text, so it
    /// must not be shortened.
    /// </summary>
    private const string preserveDataVersionKey = "preserve_data_version_key_key";
    /// <summary>
    /// A double that defaults to 0. The class only stores the number, and comparing it with
    /// anything is done by callers.
    /// </summary>
    private static readonly double preserveDataVersionDefault = 0;
    public static double preserveDataVersion
    {
      get => AppSettings.GetValueOrDefault(preserveDataVersionKey, preserveDataVersionDefault);
      set => AppSettings.AddOrUpdateValue(preserveDataVersionKey, value);
    }

    private const string isWorkRelatedParkingKey = "is_work_related_parking_key";
    private static readonly bool isWorkRelatedParkingDefault = false;
    /// <summary>
    /// Defaults to false. It is stored apart from CompanyAccountName and ValueForNoteOnPurchase, so
    /// setting it changes neither of them.
    /// </summary>
    public static bool isWorkRelatedParking
    {
      get => AppSettings.GetValueOrDefault(isWorkRelatedParkingKey, isWorkRelatedParkingDefault);
      set => AppSettings.AddOrUpdateValue(isWorkRelatedParkingKey, value);
    }

    private const string zonesUpdatedValueKey = "zones_updated_value_key";
    private static readonly long zonesUpdatedValueDefault = 0;
    /// <summary>
    /// The server's timestamp of its last zone update, as last seen by the app. Zero until the
    /// first one is written. A different timestamp means the cached zone information is stale.
    /// </summary>
    public static long zonesUpdatedValue
    {
      get => AppSettings.GetValueOrDefault(zonesUpdatedValueKey, zonesUpdatedValueDefault);
      set => AppSettings.AddOrUpdateValue(zonesUpdatedValueKey, value);
    }

    #endregion

    /// <summary>
    /// The zone information kept in the cache between runs (parking and charging offerings and
    /// their polygons), cleared when zonesUpdatedValue changes so that it is fetched anew.
    /// </summary>
    public static readonly ZonesCache zonesInformationUpdated = new ZonesCache();

    public class ZonesCache
    {
      private static readonly string[] keys = { "ticketOfferings", "eticketOfferings", "featureList", "eFeatureList" };

      /// <summary>
      /// Drops the cached zone entries. T is the type of their keys (string).
      /// </summary>
      public async Task ClearCache<T>()
      {
        foreach (var key in keys)
        {
          await BlobCache.UserAccount.Invalidate(key);
        }
      }
    }

    /// <summary>
    /// Every getter and setter above goes through this property. It fetches CrossSettings.Current
    /// on each access instead of holding it in a field, so all entries live in whatever store the
    /// plugin provides at that moment.
    /// </summary>
    private static ISettings AppSettings
    {
      get { return CrossSettings.Current; }
    }
  }
}
