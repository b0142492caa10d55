/*
 * Defines the data shapes for the customer update and user id exchanges. Json.NET serializes and
 * reads them under their camel-case property names, which must match the JSON keys.
 */
using System;

namespace DorneNor.Shared
{
    public class AppUpdateCustomerDetailResponse
    {
        public AppUpdateCustomerDetailResponse()
        {
        }

        public String customerId { get; set; }

        public string userName { get; set; }

        public String firstName { get; set; }

        public String lastName { get; set; }

        public string personalIdentityNumber { get; set; }

        public CustomerInvoiceInfo invoiceInfo { get; set; }

        public string msisdn { get; set; }

        public String emailAddress { get; set; }

        public PaymentInfo paymentInfo { get; set; }

        public bool isLockedOut { get; set; }

        public bool isActive { get; set; }

        public UpdateCustomerDetailsStatus error { get; set; }

        public string organisationNumber { get; set; }

        public String country { get; set; }

        public double maximumCreditAmount { get; set; }

        public bool passedCreditCheck { get; set; }

        public InvoiceFeeConfiguration invoiceFeeConfiguration { get; set; }

        public string confirmationCode { get; set; }

        public string userId { get; set; }

        public bool customerHasValidPaymentMethod { get; set; }

        /// <summary>
        /// RestServiceBase fills this after decoding, to report success or the error taken from the
        /// reply.
        /// </summary>
        public InternalResultCode internalResultCode { get; set; }
    }

    /// <summary>
    /// The device, user and requestId fields come from AppRequest, and RestServiceBase fills them
    /// before sending. It also replaces any isActive, isLockedOut and passedCreditCheck set by the
    /// caller with the values cached in Settings.
    /// </summary>
    public class AppUpdateCustomerDetailRequest : AppRequest
    {
        public AppUpdateCustomerDetailRequest() { }


        public string userName { get; set; }

        public String firstName { get; set; }

        public String lastName { get; set; }

        public string personalIdentityNumber { get; set; }

        public CustomerInvoiceInfo invoiceInfo { get; set; }

        public bool isActive { get; set; }

        public bool isLockedOut { get; set; }

        public String emailAddress { get; set; }

        public String country { get; set; }

        public double maximumCreditAmount { get; set; }

        public bool passedCreditCheck { get; set; }
    }

    /// <summary>
    /// Postal address sent as the invoiceInfo object of the update request.
    /// </summary>
    public class CustomerInvoiceInfo
    {

        public string address { get; set; }

        public string postalCode { get; set; }

        public string city { get; set; }


    }

    public class AppUserIdResponse
    {
        public AppUserIdResponse() { }

        /// <summary>
        /// Only OK makes RestServiceBase store userId in Settings; its error paths set LOG_OUT.
        /// </summary>
        public UserIdResponseStatus status { get; set; }

        public string userId { get; set; }

        public InternalResultCode internalResultCode { get; set; }

    }
}
